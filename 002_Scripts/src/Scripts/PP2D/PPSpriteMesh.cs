/*
 * Builds and updates a Unity Mesh for one sprite in one of three layouts: split quads taken from
 * atlas areas, a 4x4 nine-slice grid, or a single quad. AdjustSprite rebuilds triangles, normals
 * and colors when the mesh is new or its vertex count changes; otherwise it rewrites only
 * positions and UVs. AdjustSize rewrites positions only, and AdjustColor rewrites colors only.
 * Dispose destroys the mesh. The static loadedMeshes counter goes up when a mesh is created and
 * down when one is destroyed.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class PPSpriteMesh : IDisposable
{
	public static int loadedMeshes
	{
		get;
		private set;
	}
	public Mesh mesh
	{
		get;
		private set;
	}
	/// <summary>
	/// Scratch grid stops shared by all instances: AdjustNineGridSize fills them with positions,
	/// and AdjustSprite then reuses them for UV stops.
	/// </summary>
	private static float[] _utility4X = new float[4];
	private static float[] _utility4Y = new float[4];
	/// <summary>
	/// Single-quad arrays, reused while the topology is unchanged; _smallColors lets AdjustColor
	/// skip reading colors back from the mesh.
	/// </summary>
	private Vector3[] _smallVertices;
	private Vector2[] _smallUVs;
	private Color32[] _smallColors;

	public PPSpriteMesh(PPSpriteInfo sprite, PPSpriteAtlas atlas, Vector2 scale, Vector2 shift, Color color)
	{
		this.AdjustSprite(sprite, atlas, scale, shift, color);
	}

	public static Rect CalculateSpriteArea(PPSpriteInfo sprite, PPSpriteAtlas atlas, Vector2 scale, Vector2 shift)
	{
		Rect spriteArea = sprite.spriteArea;
		if (scale != Vector2.one)
		{
			// Nine-slice scale is adjusted so the trim margin stays unscaled: width 10, trim total
			// 2 and scale 2 give ((10 + 2) * 2 - 2) / 10 = 2.2.
			if (sprite.splitCount == 0 && sprite.nineSlice > 0)
			{
				Vector2 total = atlas.spriteNineSlice[sprite.nineSlice - 1].trim.total;
				scale.Set(((spriteArea.width + total.x) * scale.x - total.x) / spriteArea.width, ((spriteArea.height + total.y) * scale.y - total.y) / spriteArea.height);
			}
			// A negative scale mirrors the rect but keeps its width positive: x 2, width 4 and
			// scale -1 give x -6, covering -6..-2.
			spriteArea.x = scale.x * ((scale.x > 0f) ? spriteArea.x : spriteArea.x + spriteArea.width);
			spriteArea.y = scale.y * ((scale.y > 0f) ? spriteArea.y : spriteArea.y + spriteArea.height);
			spriteArea.width *= Mathf.Abs(scale.x);
			spriteArea.height *= Mathf.Abs(scale.y);
		}
		Vector2 vector = shift;
		spriteArea.x += vector.x;
		spriteArea.y += vector.y;
		return spriteArea;
	}

	public void AdjustSprite(PPSpriteInfo sprite, PPSpriteAtlas atlas, Vector2 scale, Vector2 shift, Color color)
	{
		Mesh mesh = this.mesh;
		bool flag = false;
		if (mesh)
		{
			// 16 when nineSlice > 0, otherwise 4 per split with at least one quad; a different
			// count forces a rebuild.
			int num = sprite.nineSlice > 0 ? 16 : Mathf.Max(1, sprite.splitCount) * 4;
			if (mesh.vertexCount != num)
			{
				// Clearing drops the old triangles, so assigning a vertex array of another length
				// leaves no index past its end.
				mesh.Clear();
                _smallVertices = null;
                _smallUVs = null;
                _smallColors = null;
                flag = true;
			}
		}
		else
		{
			this.mesh = mesh = new Mesh();
			// loadedMeshes counts live meshes; Dispose decrements it.
			mesh.hideFlags = HideFlags.HideAndDontSave;
			mesh.MarkDynamic();
			loadedMeshes++;
			flag = true;
		}
		Vector3[] vertices;
		Vector2[] array = null;
		int[] triangles = null;
		if (sprite.splitCount > 0)
		{
			vertices = new Vector3[sprite.splitCount * 4];
			array = new Vector2[sprite.splitCount * 4];
			for (int i = 0; i < sprite.splitCount; i++)
			{
				int num2 = i * 4;
				Rect meshArea = atlas.spriteAreas[sprite.splitStart + i].meshArea;
				// Corners go bottom-left, top-left, top-right, bottom-right, matching the UV order
				// and the 0,1,2 / 0,2,3 triangles.
				vertices[num2].Set(scale.x * meshArea.xMin + shift.x, scale.y * meshArea.yMin + shift.y, 0f);
				vertices[num2 + 1].Set(scale.x * meshArea.xMin + shift.x, scale.y * meshArea.yMax + shift.y, 0f);
				vertices[num2 + 2].Set(scale.x * meshArea.xMax + shift.x, scale.y * meshArea.yMax + shift.y, 0f);
				vertices[num2 + 3].Set(scale.x * meshArea.xMax + shift.x, scale.y * meshArea.yMin + shift.y, 0f);
				Rect uvArea = atlas.spriteAreas[sprite.splitStart + i].uvArea;
				array[num2].Set(uvArea.xMin, uvArea.yMin);
				array[num2 + 1].Set(uvArea.xMin, uvArea.yMax);
				array[num2 + 2].Set(uvArea.xMax, uvArea.yMax);
				array[num2 + 3].Set(uvArea.xMax, uvArea.yMin);
			}
			if (flag)
			{
				triangles = new int[sprite.splitCount * 6];
				for (int j = 0; j < sprite.splitCount; j++)
				{
					// Quad j uses vertices 4j..4j+3 and indices 6j..6j+5, so j 1 gives
					// 4,5,6,4,6,7.
					int num3 = j * 4;
					int num4 = j * 6;
					triangles[num4] = num3;
					triangles[num4 + 1] = num3 + 1;
					triangles[num4 + 2] = num3 + 2;
					triangles[num4 + 3] = num3;
					triangles[num4 + 4] = num3 + 2;
					triangles[num4 + 5] = num3 + 3;
				}
			}
		}
		else if (sprite.nineSlice > 0)
		{
			// Positions are copied out before the scratch stops are overwritten with UVs below.
			vertices = this.AdjustNineGridSize(sprite, atlas, scale, shift);
			Rect spriteArea = sprite.spriteArea;
			RalteNex.Padding padding = atlas.spriteNineSlice[sprite.nineSlice - 1].padding;
			Vector2 vector = new Vector2(padding.horizontalTotal, padding.verticalTotal);
			Vector2 vector2 = new Vector2(spriteArea.width - vector.x, spriteArea.height - vector.y);
			array = new Vector2[16];
			Rect uvArea2 = sprite.uvArea;
			// UV stops split the atlas rect in proportion to border and center pixels: width 30,
			// 10-pixel borders and a UV width of 0.3 starting at 0 give 0, 0.1, 0.2, 0.3.
			PPSpriteMesh._utility4X[0] = uvArea2.xMin;
			PPSpriteMesh._utility4X[1] = PPSpriteMesh._utility4X[0] + uvArea2.width * (padding.left / spriteArea.width);
			PPSpriteMesh._utility4X[2] = PPSpriteMesh._utility4X[1] + uvArea2.width * (vector2.x / spriteArea.width);
			PPSpriteMesh._utility4X[3] = PPSpriteMesh._utility4X[2] + uvArea2.width * (padding.right / spriteArea.width);
			PPSpriteMesh._utility4Y[0] = uvArea2.yMin;
			PPSpriteMesh._utility4Y[1] = PPSpriteMesh._utility4Y[0] + uvArea2.height * (padding.bottom / spriteArea.height);
			PPSpriteMesh._utility4Y[2] = PPSpriteMesh._utility4Y[1] + uvArea2.height * (vector2.y / spriteArea.height);
			PPSpriteMesh._utility4Y[3] = PPSpriteMesh._utility4Y[2] + uvArea2.height * (padding.top / spriteArea.height);
			int num5 = 0;
			for (int k = 0; k < 4; k++)
			{
				for (int l = 0; l < 4; l++)
				{
					// Vertex index is row * 4 + column, the same order AdjustNineGridSize uses.
					array[num5].Set(PPSpriteMesh._utility4X[l], PPSpriteMesh._utility4Y[k]);
					num5++;
				}
			}
			if (flag)
			{
				triangles = new int[54];
				int num6 = 0;
				for (int m = 0; m < 3; m++)
				{
					for (int n = 0; n < 3; n++)
					{
						// Cell (m, n) pairs its corner m * 4 + n with +4, +5 and +1, so cell (1,
						// 2) gives 6,10,11,6,11,7; nine cells make 54 indices.
						int num7 = m * 4 + n;
						triangles[num6] = num7;
						triangles[num6 + 1] = num7 + 4;
						triangles[num6 + 2] = num7 + 5;
						triangles[num6 + 3] = num7;
						triangles[num6 + 4] = num7 + 5;
						triangles[num6 + 5] = num7 + 1;
						num6 += 6;
					}
				}
			}
		}
		else
		{
			// The cached quad arrays are reused unless the topology is being rebuilt.
			vertices = (this._smallVertices = ((!flag && this._smallVertices != null) ? this._smallVertices : new Vector3[4]));
			array = (this._smallUVs = ((!flag && this._smallUVs != null) ? this._smallUVs : new Vector2[4]));
			Rect spriteArea2 = sprite.spriteArea;
			vertices[0].Set(scale.x * spriteArea2.xMin + shift.x, scale.y * spriteArea2.yMin + shift.y, 0f);
			vertices[1].Set(scale.x * spriteArea2.xMin + shift.x, scale.y * spriteArea2.yMax + shift.y, 0f);
			vertices[2].Set(scale.x * spriteArea2.xMax + shift.x, scale.y * spriteArea2.yMax + shift.y, 0f);
			vertices[3].Set(scale.x * spriteArea2.xMax + shift.x, scale.y * spriteArea2.yMin + shift.y, 0f);
			Rect uvArea3 = sprite.uvArea;
			array[0].Set(uvArea3.xMin, uvArea3.yMin);
			array[1].Set(uvArea3.xMin, uvArea3.yMax);
			array[2].Set(uvArea3.xMax, uvArea3.yMax);
			array[3].Set(uvArea3.xMax, uvArea3.yMin);
			if (flag)
			{
				triangles = new int[]
				{
					0,
					1,
					2,
					0,
					2,
					3
				};
			}
		}
		mesh.vertices = vertices;
		if (array != null)
		{
			mesh.uv = array;
		}
		// Normals and colors are written only on rebuild, so otherwise the color argument has no
		// effect and AdjustColor must be used.
		if (flag)
		{
			Vector3[] array2 = new Vector3[vertices.Length];
            PPArray.Fill(array2, Vector3.forward);
            Color32[] array3 = new Color32[vertices.Length];
            PPArray.Fill<Color32>(array3, color);
            mesh.normals = array2;
			mesh.colors32 = array3;
			if (sprite.nineSlice <= 0 && sprite.splitCount == 0)
			{
				_smallColors = array3;
			}
		}
		if (flag)
		{
			// Triangles are assigned after the vertices, so every index is valid, and Unity
			// recomputes bounds on that assignment; a positions-only update needs
			// RecalculateBounds.
			mesh.triangles = triangles;
		}
		else
		{
			mesh.RecalculateBounds();
		}
	}

	/// <summary>
	/// Uses the same position math as AdjustSprite. It needs the constructor's mesh and the same
	/// layout as the last AdjustSprite, so that the vertex count still matches the triangles.
	/// </summary>
	public void AdjustSize(PPSpriteInfo sprite, PPSpriteAtlas atlas, Vector2 scale, Vector2 shift)
	{
		Vector3[] vertices;
		if (sprite.splitCount > 0)
		{
			vertices = new Vector3[sprite.splitCount * 4];
			for (int i = 0; i < sprite.splitCount; i++)
			{
				int num = i * 4;
				Rect meshArea = atlas.spriteAreas[sprite.splitStart + i].meshArea;
				vertices[num].Set(scale.x * meshArea.xMin + shift.x, scale.y * meshArea.yMin + shift.y, 0f);
				vertices[num + 1].Set(scale.x * meshArea.xMin + shift.x, scale.y * meshArea.yMax + shift.y, 0f);
				vertices[num + 2].Set(scale.x * meshArea.xMax + shift.x, scale.y * meshArea.yMax + shift.y, 0f);
				vertices[num + 3].Set(scale.x * meshArea.xMax + shift.x, scale.y * meshArea.yMin + shift.y, 0f);
			}
		}
		else if (sprite.nineSlice > 0)
		{
			vertices = this.AdjustNineGridSize(sprite, atlas, scale, shift);
		}
		else
		{
			vertices = new Vector3[4];
			Rect spriteArea = sprite.spriteArea;
			vertices[0].Set(scale.x * spriteArea.xMin + shift.x, scale.y * spriteArea.yMin + shift.y, 0f);
			vertices[1].Set(scale.x * spriteArea.xMin + shift.x, scale.y * spriteArea.yMax + shift.y, 0f);
			vertices[2].Set(scale.x * spriteArea.xMax + shift.x, scale.y * spriteArea.yMax + shift.y, 0f);
			vertices[3].Set(scale.x * spriteArea.xMax + shift.x, scale.y * spriteArea.yMin + shift.y, 0f);
		}
		this.mesh.vertices = vertices;
		this.mesh.RecalculateBounds();
	}

	public void AdjustColor(PPSpriteInfo sprite, PPSpriteAtlas atlas, Color color)
	{
        // Layouts other than the single quad read colors32 back from the mesh, refill them and
        // write them back.
        Color32[] colors = _smallColors;

        if (colors == null)
		{
			colors = this.mesh.colors32;
		}
        PPArray.Fill<Color32>(colors, color);
        this.mesh.colors32 = colors;
	}

	public void Dispose()
	{
		// mesh is nulled after it is destroyed, so repeated calls decrement loadedMeshes once.
		if (this.mesh)
		{
			loadedMeshes--;
			UnityEngine.Object.DestroyImmediate(this.mesh);
			this.mesh = null;
		}
	}

	private Vector3[] AdjustNineGridSize(PPSpriteInfo sprite, PPSpriteAtlas atlas, Vector2 scale, Vector2 shift)
	{
		Vector3[] array = new Vector3[16];
		Rect spriteArea = sprite.spriteArea;
		RalteNex.Padding padding = atlas.spriteNineSlice[sprite.nineSlice - 1].padding;
		RalteNex.Padding padding2 = atlas.spriteNineSlice[sprite.nineSlice - 1].trim;
		Vector2 total = padding2.total;
		Vector2 vector = new Vector2(padding.horizontalTotal, padding.verticalTotal);
		Vector2 vector2 = new Vector2(spriteArea.width - vector.x, spriteArea.height - vector.y);
		// The target size keeps the trim margin unscaled, and the origin scales about the trim's
		// left and bottom edges.
		Vector2 vector3 = new Vector2((spriteArea.width + total.x) * scale.x - total.x, (spriteArea.height + total.y) * scale.y - total.y);
		Vector2 vector4 = new Vector2((spriteArea.xMin - padding2.left) * scale.x + padding2.left, (spriteArea.yMin - padding2.bottom) * scale.y + padding2.bottom);
		scale.Set(vector3.x / spriteArea.width, vector3.y / spriteArea.height);
		Vector2 vector5;
		Vector2 vector6;
		// With no border or no center, the grid stretches uniformly. If the target is smaller than
		// the borders, the center collapses and the borders shrink: a target of 15 for borders 10
		// + 10 gives factor 0.75 and stops 0, 7.5, 7.5, 15. Otherwise the borders stay native:
		// width 30 and target 60 give a center factor of (60 - 20) / 10 = 4 and stops 0, 10, 50,
		// 60.
		if (Mathf.Approximately(vector.x, 0f) || Mathf.Approximately(vector2.x, 0f))
		{
			vector5.x = 1f;
			vector6.x = scale.x;
		}
		else if (Mathf.Abs(vector3.x) < vector.x)
		{
			vector5.x = 0f;
			vector6.x = vector3.x / vector.x;
		}
		else
		{
			vector5.x = (vector3.x - vector.x) / vector2.x;
			vector6.x = 1f;
		}
		if (Mathf.Approximately(vector.y, 0f) || Mathf.Approximately(vector2.y, 0f))
		{
			vector5.y = 1f;
			vector6.y = scale.y;
		}
		else if (Mathf.Abs(vector3.y) < vector.y)
		{
			vector5.y = 0f;
			vector6.y = vector3.y / vector.y;
		}
		else
		{
			vector5.y = (vector3.y - vector.y) / vector2.y;
			vector6.y = 1f;
		}
		PPSpriteMesh._utility4X[0] = vector4.x + shift.x;
		// The outer and far-inner stops snap to multiples of sprite.scale; the stops after them
		// are offsets, so the borders keep their computed size.
		PPSpriteMesh._utility4X[0] = Mathf.Round(PPSpriteMesh._utility4X[0] / sprite.scale) * sprite.scale;
		PPSpriteMesh._utility4X[1] = PPSpriteMesh._utility4X[0] + vector6.x * padding.left;
		PPSpriteMesh._utility4X[2] = PPSpriteMesh._utility4X[1] + vector6.x * vector5.x * vector2.x;
		PPSpriteMesh._utility4X[2] = Mathf.Round(PPSpriteMesh._utility4X[2] / sprite.scale) * sprite.scale;
		PPSpriteMesh._utility4X[3] = PPSpriteMesh._utility4X[2] + vector6.x * padding.right;
		PPSpriteMesh._utility4Y[0] = vector4.y + shift.y;
		PPSpriteMesh._utility4Y[0] = Mathf.Round(PPSpriteMesh._utility4Y[0] / sprite.scale) * sprite.scale;
		PPSpriteMesh._utility4Y[1] = PPSpriteMesh._utility4Y[0] + vector6.y * padding.bottom;
		PPSpriteMesh._utility4Y[2] = PPSpriteMesh._utility4Y[1] + vector6.y * vector5.y * vector2.y;
		PPSpriteMesh._utility4Y[2] = Mathf.Round(PPSpriteMesh._utility4Y[2] / sprite.scale) * sprite.scale;
		PPSpriteMesh._utility4Y[3] = PPSpriteMesh._utility4Y[2] + vector6.y * padding.top;
		int num = 0;
		for (int i = 0; i < 4; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				array[num].Set(PPSpriteMesh._utility4X[j], PPSpriteMesh._utility4Y[i], 0f);
				num++;
			}
		}
		return array;
	}
}
