/*
 * Draws one frame of a sprite-bundle animation as a 20-vertex mesh. The mesh has an inner cropped
 * rectangle and an eight-quad border around it, so the cropped-away edges can fade on their own.
 * Start applies the start values, Configure looks up the frame, builds or refreshes the mesh and
 * acquires the atlas material, and EnsureRenderers then attaches the MeshFilter and MeshRenderer.
 * After Start, the scale, crop and opacity setters rewrite only the vertex, UV or color arrays
 * they affect. OnDisable destroys the mesh and releases the material, and OnEnable rebuilds both.
 */
using UnityEngine;
using System;

namespace RalteNex
{
	[AddComponentMenu("PP Graphics/Cropped Sprite (new)")]
	[ExecuteInEditMode]
	public class CroppedSprite : MonoBehaviour, IPPOpacityControllable
	{
		/// <summary>
		/// Every instance shares this normals array, and all 20 normals face Vector3.forward.
		/// CreateMesh builds the array again whenever the weak target has been collected.
		/// </summary>
		private static WeakReference _normals = new WeakReference(null);

		public PPSpriteBundle spriteBundle;
		[PPSpriteProperty("@spriteBundle")]
		public string startSprite;
		public int startFrame;
		public Vector2 startScale = Vector2.one;
		public float startOpacity = 1;
		/// <summary>
		/// This alpha multiplier applies to border vertices 4 to 19 on top of the effective
		/// opacity. The default of zero hides the cropped-away area.
		/// </summary>
		public float startCropOpacity = 0;
		public PPOpacityController opacityController;

		/// <summary>
		/// These are fractions of the sprite trimmed from each side. A left value of 0.25 on an
		/// area spanning 0 to 100 puts the inner left edge at 25.
		/// </summary>
		[SerializeField]
		private Padding _cropFactors;
		/// <summary>
		/// Each changed flag makes its getter return the matching start value until the setter has
		/// run once.
		/// </summary>
		private bool _scaleChanged;
		private Vector2 _scale;
		private bool _opacityChanged;
		private float _opacity = 1;
		private bool _cropOpacityChanged;
		private float _cropOpacity = 1;
		private float _parentOpacity = 1;
		private float _effectiveOpacity = 1;
		private float _effectiveCropOpacity = 1;

		private bool _started;
		private PPMaterial _material;
		private PPSpriteAtlas _spriteAtlas;
		private PPSpriteInfo _spriteInfo;
		private MeshFilter _meshFilter;
		private Renderer _meshRenderer;
		private Mesh _mesh;
		private Color32[] _colors;
		private Vector3[] _vertices;
		private Vector2[] _uvs;
		private Rect _spriteArea;
		private Rect _uvArea;

		public Vector2 scale
		{
			get { return _scaleChanged ? _scale : startScale; }
			set
			{
				if (_scale == value) return;
				_scaleChanged = true;
				_scale = value;

				// Before Start only the value is stored, and Configure later builds the vertices
				// with it.
				if (_started && _mesh)
				{
					AdjustVertices(_vertices);
					_mesh.vertices = _vertices;
					_mesh.RecalculateBounds();
				}
			}
		}
		public float opacity
		{
			get { return _opacityChanged ? _opacity : startOpacity; }
			set
			{
				_opacityChanged = true;
				// The value is clamped to 0..1. The changed flag is set even when the value is
				// equal, so the getter stops falling back to startOpacity.
				value = Mathf.Clamp01(value);
				if (Mathf.Abs(_opacity - value) < Mathf.Epsilon) return;
				_opacity = value;
				// Before Start there is no mesh or renderer yet; CreateMesh reads _opacity when it
				// first builds the colors.
				if (!_started) return;
				RecalculateOpacity();
			}
		}
		public float cropOpacity
		{
			get { return _cropOpacityChanged ? _cropOpacity : startCropOpacity; }
			set
			{
				_cropOpacityChanged = true;
				value = Mathf.Clamp01(value);
				if (Mathf.Abs(_cropOpacity - value) < Mathf.Epsilon) return;
				_cropOpacity = value;
				if (!_started) return;
				RecalculateOpacity();
			}
		}
		public Padding cropFactors { get { return _cropFactors; } }

		/// <summary>
		/// Scales the raw sprite area, and a negative scale mirrors it. For example, x -10 and
		/// width 20 at scale.x -2 give x -20 and width 40, spanning -20 to 20.
		/// </summary>
		Rect GetGizmoSpriteArea ()
		{
			if (_spriteInfo != null)
			{
				Rect ret = _spriteInfo.spriteArea;
				Vector2 scale = this.scale;
				if (scale != Vector2.one)
				{
					ret.x = scale.x * (scale.x > 0 ? ret.x : ret.x + ret.width);
					ret.y = scale.y * (scale.y > 0 ? ret.y : ret.y + ret.height);
					ret.width *= Mathf.Abs(scale.x);
					ret.height *= Mathf.Abs(scale.y);
				}
				return ret;
			}
			return new Rect();
		}

		/// <summary>
		/// Before Start the frame is resolved straight from the bundle, with startFrame clamped as
		/// in Configure. Neither path applies the CorrectSpriteArea adjustment that Configure makes
		/// to _spriteArea.
		/// </summary>
		public Rect GetSpriteArea ()
		{
			if (!_started)
			{
				PPSpriteAnimation animation;
				if (spriteBundle == null || !spriteBundle.FindAnimation(startSprite, out animation))
					return new Rect();
				var spriteInfo = animation.atlas.sprites[animation.startIndex + Mathf.Clamp(startFrame, 0, animation.frameCount-1)];
				if (spriteInfo != null)
					return spriteInfo.spriteArea;
				return new Rect();
			}
			if (_spriteInfo != null)
				return _spriteInfo.spriteArea;
			return new Rect();
		}

		public void SetCropFactors(Padding crop)
		{
			// A crop change moves the vertices and their UVs together and leaves the colors
			// untouched.
			if (_cropFactors == crop) return;
			_cropFactors = crop;

			if (_started && _mesh)
			{
				AdjustVertices(_vertices);
				_mesh.vertices = _vertices;
				AdjustUVs(_uvs);
				_mesh.uv = _uvs;
			}
		}
		public void Preload()
		{
			if (spriteBundle != null && !string.IsNullOrEmpty(startSprite))
			{
				spriteBundle.PreloadAnimation(startSprite);
			}
		}

		/// <summary>
		/// The start values pass through the setters while _started is still false, so they are
		/// only stored. Configure then builds the mesh from them, and EnsureRenderers must follow
		/// it so the new mesh and material can be assigned.
		/// </summary>
		void Start()
		{
			if (!_started)
			{
				if (!_opacityChanged)
					opacity = Mathf.Clamp01(startOpacity);
				if (!_cropOpacityChanged)
					cropOpacity = Mathf.Clamp01(startCropOpacity);
				if (opacityController != null)
					opacityController.Register(this);
				if (!_scaleChanged)
					scale = startScale;

				_started = true;
				Configure();
				EnsureRenderers();
			}
		}
		/// <summary>
		/// Acts only after Start: it re-creates the mesh and material that OnDisable destroyed and
		/// attaches them again.
		/// </summary>
		void OnEnable()
		{
			if (!_started) return;
			Configure();
			if (_meshFilter)
				_meshFilter.sharedMesh = _mesh ? _mesh : null;
			if (_meshRenderer)
				_meshRenderer.sharedMaterial = _material != null ? _material.material : null;
		}
		void OnDisable()
		{
			if (_mesh)
			{
				if (_meshFilter)
					_meshFilter.sharedMesh = null;
				DestroyImmediate(_mesh);
				_mesh = null;
			}
			if (_material != null)
			{
				_material.Release();
				_material = null;
				if (_meshRenderer)
					_meshRenderer.sharedMaterial = null;
			}
		}
		void OnDestroy()
		{
			_vertices = null;
			_uvs = null;
			_colors = null;
			if (opacityController != null)
				opacityController.Unregister(this);
		}

		/// <summary>
		/// Either resolves the start frame and builds or refreshes the mesh and material, or, when
		/// there is no bundle, name or matching animation, drops both and clears the cached sprite
		/// data.
		/// </summary>
		void Configure()
		{
			PPSpriteAnimation animation;
			if (spriteBundle && !string.IsNullOrEmpty(startSprite) && spriteBundle.FindAnimation(startSprite, out animation))
			{
				int frame = Mathf.Clamp(startFrame, 0, animation.frameCount - 1);
				_spriteAtlas = animation.atlas;
				_spriteInfo = animation.atlas.sprites[animation.startIndex + frame];
				_spriteArea = _spriteInfo.spriteArea;
				// The graphics core corrects the vertex area, while the UV area stays as the
				// sprite info stores it.
				AutoSingletonBehaviour<PPGraphicsCore>.current.CorrectSpriteArea(ref _spriteArea);
				_uvArea = _spriteInfo.uvArea;
				if (!_mesh)
				{
					CreateMesh();
				}
				else
				{
					AdjustVertices(_vertices);
					_mesh.vertices = _vertices;
					AdjustUVs(_uvs);
					_mesh.uv = _uvs;
					RecalculateOpacity();
				}
				// The old material is released before the atlas hands out a new one, so every
				// acquire stays paired with a release.
				if (_material != null)
					_material.Release();
				_material = _spriteAtlas.AcquireMaterial();
			}
			else
			{
				if (_mesh)
				{
					DestroyImmediate(_mesh);
					_mesh = null;
				}
				if (_material != null)
				{
					_material.Release();
					_material = null;
				}
				_spriteAtlas = null;
				_spriteInfo = null;
				_uvArea = _spriteArea = new Rect();
			}
		}
		/// <summary>
		/// Reuses any existing MeshFilter and MeshRenderer. Shadow settings change only on a
		/// renderer that this method adds itself.
		/// </summary>
		void EnsureRenderers()
		{
			_meshFilter = GetComponent<MeshFilter>();
			if (_meshFilter == null)
				_meshFilter = gameObject.AddComponent<MeshFilter>();
			if (_mesh)
				_meshFilter.mesh = _mesh;

			_meshRenderer = GetComponent<MeshRenderer>();
			if (_meshRenderer == null)
			{
				_meshRenderer = gameObject.AddComponent<MeshRenderer>();
				_meshRenderer.receiveShadows = false;
				_meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			}
			if (_material != null)
				_meshRenderer.sharedMaterial = _material.material;
		}
		/// <summary>
		/// Multiplies parent and own opacity, then applies crop opacity on top of that. At zero
		/// effective opacity the renderer is disabled and no colors are written. This needs
		/// _meshRenderer, which EnsureRenderers sets.
		/// </summary>
		void RecalculateOpacity()
		{
			_effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
			_effectiveCropOpacity = PPUtilities.Mul01(_effectiveOpacity, _cropOpacity);

			if (_effectiveOpacity == 0)
			{
				_meshRenderer.enabled = false;
			}
			else
			{
				_meshRenderer.enabled = true;
				if (_mesh)
				{
					// Alpha is floor(256 × opacity) clamped to 255, so 1.0 gives 255 and 0.5 gives
					// 128. Vertices 0 to 3 are the inner quad.
					byte value = (byte)Mathf.Clamp(Mathf.FloorToInt(256 * _effectiveOpacity), 0, 255);
					for (int i = 3; i >= 0; --i)
						_colors[i].a = value;

					value = (byte)Mathf.Clamp(Mathf.FloorToInt(256 * _effectiveCropOpacity), 0, 255);
					for (int i = _colors.Length - 1; i >= 4; --i)
						_colors[i].a = value;

					_mesh.colors32 = _colors;
				}
			}
		}

		/// <summary>
		/// Vertices 0 to 3 are the inner quad: bottom-left, bottom-right, top-right and top-left of
		/// the crop rectangle. Vertices 4 to 7 repeat those corners for the border, and 8 to 19 run
		/// counter-clockwise around the outer rim from the bottom-left corner.
		/// </summary>
		void CreateMesh()
		{
			if (!_mesh)
			{
				_mesh = new Mesh();
				_mesh.MarkDynamic();
			}

			// The arrays outlive the mesh that OnDisable destroys, so a rebuild reuses them.
			if (_vertices == null)
			{
				_vertices = new Vector3[20];
				_uvs = new Vector2[20];
				_colors = new Color32[20];
			}
			AdjustVertices(_vertices);
			_mesh.vertices = _vertices;
			AdjustUVs(_uvs);
			_mesh.uv = _uvs;

			Vector3[] normals = (Vector3[])_normals.Target;
			if (normals == null)
			{
				_normals.Target = normals = new Vector3[20];
				PPArray.Fill(normals, Vector3.forward);
			}
			_mesh.normals = normals;

			float opacity = PPUtilities.Mul01(_parentOpacity, _opacity);
			Color32 color = new Color32(255, 255, 255, (byte)Mathf.Clamp(Mathf.FloorToInt(256 * opacity), 0, 255));
			PPArray.Fill(_colors, color, 0, 4);
			opacity = PPUtilities.Mul01(opacity, _cropOpacity);
			color.a = (byte)Mathf.Clamp(Mathf.FloorToInt(256 * opacity), 0, 255);
			PPArray.Fill(_colors, color, 4, 16);
			_mesh.colors32 = _colors;

			// The first two triangles are the inner quad. The other sixteen form the eight border
			// quads between corners 4 to 7 and the rim.
			_mesh.triangles = new int[]
			{
				0,3,2,0,2,1,
				8,19,4,8,4,9,
				9,4,5,9,5,10,
				10,5,12,10,12,11,
				5,6,13,5,13,12,
				6,15,14,6,14,13,
				7,16,15,7,15,6,
				18,17,16,18,16,7,
				19,18,7,19,7,4
			};
			_mesh.RecalculateBounds();
		}
		/// <summary>
		/// Uses the same layout as AdjustVertices but in texture space. The right and top factors
		/// lerp inward from the max edge.
		/// </summary>
		void AdjustUVs (Vector2[] uvs)
		{
			Rect area = _uvArea;

			uvs[8].x = uvs[19].x = uvs[18].x = uvs[17].x = area.xMin;
			uvs[0].x = uvs[3].x = uvs[9].x = uvs[4].x = uvs[7].x = uvs[16].x = Mathf.Lerp(area.xMin, area.xMax, _cropFactors.left);
			uvs[1].x = uvs[2].x = uvs[10].x = uvs[5].x = uvs[6].x = uvs[15].x = Mathf.Lerp(area.xMax, area.xMin, _cropFactors.right);
			uvs[11].x = uvs[12].x = uvs[13].x = uvs[14].x = area.xMax;

			uvs[8].y = uvs[9].y = uvs[10].y = uvs[11].y = area.yMin;
			uvs[0].y = uvs[1].y = uvs[19].y = uvs[4].y = uvs[5].y = uvs[12].y = Mathf.Lerp(area.yMin, area.yMax, _cropFactors.bottom);
			uvs[3].y = uvs[2].y = uvs[18].y = uvs[7].y = uvs[6].y = uvs[13].y = Mathf.Lerp(area.yMax, area.yMin, _cropFactors.top);
			uvs[17].y = uvs[16].y = uvs[15].y = uvs[14].y = area.yMax;
		}
		/// <summary>
		/// Positions come from the corrected sprite area and are multiplied by scale afterwards, so
		/// scaling happens after cropping and about the local origin.
		/// </summary>
		void AdjustVertices(Vector3[] vertices)
		{
			Rect area = _spriteArea;

			vertices[8].x = vertices[19].x = vertices[18].x = vertices[17].x = area.xMin;
			vertices[0].x = vertices[3].x = vertices[9].x = vertices[4].x = vertices[7].x = vertices[16].x = Mathf.Lerp(area.xMin, area.xMax, _cropFactors.left);
			vertices[1].x = vertices[2].x = vertices[10].x = vertices[5].x = vertices[6].x = vertices[15].x = Mathf.Lerp(area.xMax, area.xMin, _cropFactors.right);
			vertices[11].x = vertices[12].x = vertices[13].x = vertices[14].x = area.xMax;

			vertices[8].y = vertices[9].y = vertices[10].y = vertices[11].y = area.yMin;
			vertices[0].y = vertices[1].y = vertices[19].y = vertices[4].y = vertices[5].y = vertices[12].y = Mathf.Lerp(area.yMin, area.yMax, _cropFactors.bottom);
			vertices[3].y = vertices[2].y = vertices[18].y = vertices[7].y = vertices[6].y = vertices[13].y = Mathf.Lerp(area.yMax, area.yMin, _cropFactors.top);
			vertices[17].y = vertices[16].y = vertices[15].y = vertices[14].y = area.yMax;

			Vector2 scale = this.scale;
			for (int i = vertices.Length - 1; i >= 0; --i)
			{
				vertices[i].x *= scale.x;
				vertices[i].y *= scale.y;
			}
		}

		/// <summary>
		/// Stores the controller's opacity. Before Start, the value is only used once the mesh
		/// colors are first built.
		/// </summary>
		void IPPOpacityControllable.ControllerOpacityChanged(float value)
		{
			_parentOpacity = value;
			if (_started)
				RecalculateOpacity();
		}
	}
}
