/*
 * Builds a text mesh from bitmap font glyph data. Each visible character becomes a textured quad,
 * quads are grouped into one submesh per font texture page, and the renderer gets one page
 * material per submesh. Text, color, scale and offset come from the start* fields until they are
 * set through their properties, and after Start each change rebuilds the whole mesh. Opacity is
 * the parent controller's value combined with the label's own and written into every vertex alpha;
 * a zero result disables the renderer instead.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;

using Cyotek.Drawing.BitmapFont;

[AddComponentMenu("PP Graphics/Bitmap Text Label")]
[ExecuteInEditMode]
public class PPTextLabel : MonoBehaviour, IPPOpacityControllable, IPPOpaque {
	public PPBitmapFont font;
	public string startText;
	public TextAlignment alignment = TextAlignment.Center;
	public Color startColor = Color.white;
	public float startOpacity = 1.0f;
	public Vector2 startScale = Vector2.one;
	public Vector2 startOffset = Vector2.zero;
	public PPOpacityController opacityController;
	public bool isLocalized = false;

	/// <summary>
	/// Each backing value is used only once its *Changed flag is set; until then the getter returns
	/// the matching start* field. Start copies every start* value in and sets all the flags.
	/// </summary>
	private string _text;
	Color _color;
	float _opacity;
	Vector2 _scale;
	Vector2 _offset;

	bool _textChanged;
	bool _colorChanged;
	bool _opacityChanged;
	bool _scaleChanged;
	bool _offsetChanged;
	/// <summary>
	/// Before Start, setters only store the value, and Start then does the first opacity pass and
	/// rebuild itself.
	/// </summary>
	bool _started;

	MeshFilter _filter;
	MeshRenderer _renderer;
	Mesh _mesh;

	float _parentOpacity = 1.0f;
	float _effectiveOpacity = 1.0f;

	public string text
	{
		get {
			String text;
			if(_textChanged)
				text = _text;
			else {
				// Until Start or an assignment, the text is resolved from startText on every read,
				// through the localization lookup when isLocalized is set; a null result becomes
				// empty.
				text = isLocalized ? RalteNex.Localization.GetMessage(startText) : startText;
				if(text == null)
					text = string.Empty;
			}
			return text;
		}
		set {
			if(value == null)
				value = string.Empty;
			// Null is stored as empty, so assigning null and then empty does not rebuild twice.
			if(_text == value)
				return;
			_textChanged = true;
			_text = value;
			if(!_started)
				return;
			RebuildText();
		}
	}
		
	public Color color
	{
		get { return _colorChanged ? _color : startColor; }
		set {
			if(_color == value)
				return;
			_colorChanged = true;
			_color = value;
			if(!_started)
				return;
			RebuildText();
		}
	}

	public float opacity
	{
		get { return _opacityChanged ? _opacity : startOpacity; }
		set {
			// Before a first assignment _opacity holds the default 0, so the shortcut is skipped
			// then and a first 0 still marks the value as changed.
			if(_opacityChanged && _opacity == value)
				return;
			_opacityChanged = true;
			_opacity = value;
			if(!_started)
				return;
			RecalculateOpacity();
		}
	}

	public Vector2 scale
	{
		get { return _scaleChanged ? _scale : startScale; }
		set {
			if(_scale == value)
				return;
			_scaleChanged = true;
			_scale = value;
			if(!_started)
				return;
			RebuildText();
		}
	}

	public Vector2 offset
	{
		get { return _offsetChanged ? _offset : startOffset; }
		set {
			if(_offset == value)
				return;
			_offsetChanged = true;
			_offset = value;
			if(!_started)
				return;
			RebuildText();
		}
	}
		
	void Start()
	{
		if(_started)
			return;

		if(!_textChanged) {
			_textChanged = true;
			_text = isLocalized ? RalteNex.Localization.GetMessage(startText) : startText;
		}

		if(!_colorChanged) {
			_colorChanged = true;
			_color = startColor;
		}

		if(!_opacityChanged) {
			_opacityChanged = true;
			_opacity = startOpacity;
		}
		// Registration happens before the renderer exists, and ControllerOpacityChanged only
		// stores its value until _started is true.
		if(opacityController != null)
			opacityController.Register(this);

		if(!_scaleChanged) {
			_scaleChanged = true;
			_scale = startScale;
		}

		if(!_offsetChanged) {
			_offsetChanged = true;
			_offset = startOffset;
		}

		// A missing MeshFilter or MeshRenderer is added, so the label works on a bare GameObject.
		_filter = GetComponent<MeshFilter>();
		if(!_filter)
			_filter = gameObject.AddComponent<MeshFilter>();

		_renderer = GetComponent<MeshRenderer>();
		if(!_renderer)
			_renderer = gameObject.AddComponent<MeshRenderer>();

		_renderer.shadowCastingMode = ShadowCastingMode.Off;
		_renderer.receiveShadows = false;

		// Opacity is computed before the rebuild because RebuildText bakes _effectiveOpacity into
		// the vertex alpha it creates.
		RecalculateOpacity();
		RebuildText();

		_started = true;
	}

	void OnDestroy()
	{
		if(opacityController != null)
			opacityController.Unregister(this);
		// The mesh is created with HideAndDontSave, so it is destroyed explicitly here.
		if(_mesh) {
			UnityEngine.Object.Destroy(_mesh);
			_mesh = null;
		}
	}

	void RecalculateOpacity()
	{
		// Zero disables the renderer and leaves the vertex colors as they are; the next nonzero
		// value re-enables it and rewrites alpha. Alpha is floor(256 × opacity) clamped to 0..255:
		// 0.5 gives 128, and 1.0 gives 256, clamped to 255.
		_effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
		if(_effectiveOpacity == 0.0f) {
			_renderer.enabled = false;
			return;
		}
		_renderer.enabled = true;
		if(_mesh != null) {
			Color32[] colors = _mesh.colors32;
			for(int i = colors.Length - 1; i >= 0; i--)
				colors[i].a = (byte)Mathf.Clamp(Mathf.FloorToInt(256.0f * _effectiveOpacity), 0, 255);
			_mesh.colors32 = colors;
		}
	}

	static readonly Material[] zeroMaterial = new Material[0];

	void RebuildText()
	{
		string text = this.text;
		// No font or no text clears the mesh and materials and destroys any existing mesh.
		if(!font || string.IsNullOrEmpty(text)) {
			_filter.sharedMesh = null;
			_renderer.sharedMaterials = zeroMaterial;
			_renderer.sharedMaterial = null;
			if(_mesh)
				UnityEngine.Object.Destroy(_mesh);
			_mesh = null;
			return;
		}

		// First pass counts visible glyphs per texture page so every array is sized exactly.
		// Characters missing from the font are skipped, and whitespace only advances the pen.
		BitmapFont fontData = font.GetFontData();
		int[] totalSpriteCounts = new int[fontData.Pages.Length];
		Vector2 o = offset;
		for(int i = 0; i < text.Length; i++) {
			char c = text[i];
			Character charDesc;
			if(!fontData.Characters.TryGetValue(c, out charDesc))
				continue;
			if(!char.IsWhiteSpace(c))
				totalSpriteCounts[charDesc.TexturePage]++;
		}
		int totalCharCount = 0;
		for(int i = 0; i < totalSpriteCounts.Length; i++)
			totalCharCount += totalSpriteCounts[i];
		// Text made only of whitespace or unknown characters produces no quads, and an existing
		// mesh is dropped.
		if(totalCharCount == 0) {
			if(_mesh != null) {
				_filter.sharedMesh = null;
				_renderer.sharedMaterial = null;
				_renderer.sharedMaterials = zeroMaterial;
				UnityEngine.Object.Destroy(_mesh);
				_mesh = null;
			}
			return;
		}
			
		Vector3[] vertices = new Vector3[4 * totalCharCount];
		Vector2[] uvs = new Vector2[4 * totalCharCount];
		// Pages with no glyphs keep a null triangle array and get no submesh. The counts are reset
		// so they can serve as per-page write positions for AppendSprite.
		int[][] triangles = new int[fontData.Pages.Length][];
		int subMeshCount = 0;
		for(int i = 0; i < fontData.Pages.Length; i++) {
			if(totalSpriteCounts[i] == 0)
				continue;
			triangles[i] = new int[6 * totalSpriteCounts[i]];
			totalSpriteCounts[i] = 0;
			subMeshCount++;
		}
		float xAdvance = 0.0f;
		float yAdvance = 0.0f;
		int vi = 0;
		float xMax = float.MinValue;
		float xMin = float.MaxValue;
		for(int i = 0; i < text.Length; i++) {
			char c = text[i];
			Character charDesc;
			if(!fontData.Characters.TryGetValue(c, out charDesc))
				continue;
			// Kerning uses the previous character of the string and is applied before the current
			// glyph, whitespace included.
			if(i > 0)
				xAdvance += fontData.GetKerning(text[i - 1], c) * scale.x;
			if(!char.IsWhiteSpace(c))
				AppendSprite(xAdvance + o.x, yAdvance + o.y, charDesc, fontData, vertices, uvs, triangles[charDesc.TexturePage], ref vi, ref totalSpriteCounts[charDesc.TexturePage], ref xMin, ref xMax);
			xAdvance += charDesc.XAdvance * scale.x; 
		}
		// If xMax is still float.MinValue, no quad was appended. Otherwise every vertex shifts so
		// the left edge, right edge or midpoint of the glyph extents lands at x = 0; for example,
		// extents 2..10 with Center subtract 6.
		if(xMax != float.MinValue) {
			float o1 = 0.0f;
			switch(alignment) {
				case TextAlignment.Left:
					o1 = xMin;
					break;
				case TextAlignment.Right:
					o1 = xMax;
					break;
				case TextAlignment.Center:
					o1 = 0.5f * (xMax + xMin);
					break;
			}
			for(int i = 0; i < vi; i++)
				vertices[i].x -= o1;
		}
			
		// The mesh object is reused across rebuilds, and Clear drops the old data before arrays of
		// a different size are assigned.
		if(_mesh == null) {
			_mesh = new Mesh();
			_mesh.hideFlags = HideFlags.HideAndDontSave;
		}
		else
			_mesh.Clear();
		_mesh.vertices = vertices;
		_mesh.uv = uvs;
		Color32[] colors32 = new Color32[vertices.Length];
		Vector3[] normals = new Vector3[vertices.Length];
		Color32 col32 = _color;
		col32.a = (byte)Mathf.Clamp(Mathf.FloorToInt(256.0f * _effectiveOpacity), 0, 255);
		for(int i = colors32.Length - 1; i >= 0; i--) {
			colors32[i] = col32;
			normals[i] = Vector3.forward;
		}
		_mesh.colors32 = colors32;
		_mesh.normals = normals;
		_mesh.subMeshCount = subMeshCount;
		int j1 = 0;
		// Submesh k holds the k-th non-empty page in ascending page order, the same order used for
		// the materials below.
		for(int i = 0; i < triangles.Length; i++) {
			if(triangles[i] == null)
				continue;
			_mesh.SetTriangles(triangles[i], j1);
			j1++;
		}

		_mesh.RecalculateBounds();

		_filter.sharedMesh = _mesh;
		// A single submesh uses sharedMaterial, while several get a materials array in submesh
		// order.
		if(subMeshCount == 1) {
			_renderer.sharedMaterials = zeroMaterial;
			for(int i = 0; i < triangles.Length; i++) {
				if(triangles[i] == null)
					continue;
				_renderer.sharedMaterial = font.GetPageMaterial(i);
				break;
			}
		}
		else {
			_renderer.sharedMaterial = null;
			Material[] materials = new Material[subMeshCount];
			j1 = 0;
			for(int i = 0; i < triangles.Length; i++) {
				if(triangles[i] == null)
					continue;
				materials[j1] = font.GetPageMaterial(i);
				j1++;
			}
			_renderer.sharedMaterials = materials;
		}
	}

	/// <summary>
	/// Writes one glyph quad at pen position (x, y) into the vertex and uv arrays at vi and into
	/// the page's triangle array at ti. It advances both indices and widens the horizontal extents.
	/// </summary>
	void AppendSprite(float x, float y, Character c, BitmapFont f, Vector3[] vertices, Vector2[] uvs, int[] triangles, ref int vi, ref int ti, ref float xMin, ref float xMax)
	{
		x += c.Offset.x * scale.x;
		// Glyph offsets grow downward, so y is flipped: the quad's bottom edge sits at the scaled
		// -(offset.y + height).
		y += -(c.Offset.y + c.Height) * scale.y;

		vertices[vi].Set(x, y, 0.0f);
		vertices[vi+1].Set(x + c.Width * scale.x, y, 0.0f);
		vertices[vi+2].Set(x + c.Width * scale.x, y + c.Height * scale.y, 0.0f);
		vertices[vi+3].Set(x, y + c.Height * scale.y, 0.0f);

		// Only the bottom corners are checked, because the top corners share their x values.
		if(vertices[vi].x > xMax)
			xMax = vertices[vi].x;
		if(vertices[vi].x < xMin)
			xMin = vertices[vi].x;
		if(vertices[vi+1].x > xMax)
			xMax = vertices[vi+1].x;
		if(vertices[vi+1].x < xMin)
			xMin = vertices[vi+1].x;

		float tx0 = (float)c.Bounds.x / (float)f.TextureSize.x;
		// Texture rows count from the top while UV v counts from the bottom, so v is flipped. For
		// a 256-pixel texture, a glyph at y 0 with height 16 gets v from 0.9375 to 1.
		float ty0 = 1.0f - (float)(c.Bounds.y + c.Bounds.height) / (float)f.TextureSize.y;
		float tw = (float)c.Bounds.width / (float)f.TextureSize.x;
		float th = (float)c.Bounds.height / (float)f.TextureSize.y;
		uvs[vi].Set(tx0, ty0);
		uvs[vi+1].Set(tx0 + tw, ty0);
		uvs[vi+2].Set(tx0 + tw, ty0 + th);
		uvs[vi+3].Set(tx0, ty0 + th);

		// Each quad is two triangles, corners (0,2,1) and (2,0,3).
		triangles[ti+0] = vi;
		triangles[ti+1] = vi+2;
		triangles[ti+2] = vi+1;
		triangles[ti+3] = vi+2;
		triangles[ti+4] = vi;
		triangles[ti+5] = vi+3;

		vi += 4;
		ti += 6;
	}

	void IPPOpacityControllable.ControllerOpacityChanged(float value)
	{
		// Before Start there is no renderer, so the value is only stored and Start's own opacity
		// pass uses it.
		_parentOpacity = value;
		if(_started)
			RecalculateOpacity();
	}
}
