/*
 * Wraps one Unity Mesh as a four-vertex quad that is reshaped in place rather than rebuilt. The
 * constructor makes an empty dynamic mesh with white vertex colors and raises a shared counter.
 * Adjust writes positions and UVs, and on its first call also normals, colors and the two
 * triangles. Dispose destroys the mesh and lowers the counter. Callers such as PPBackground edit
 * Colors and then assign them to Mesh.colors32 themselves.
 */
using UnityEngine;

/// <summary>
/// A single textured quad: the sprite area (scaled and shifted) mapped to a UV area, with per-vertex colors.
/// </summary>
public class PPQuadMesh
{
	public static int loadedMeshes { get; private set; }

	public Mesh Mesh { get; private set; }

	public Color32[] Colors { get; private set; }

	private readonly Vector3[] _vertices = new Vector3[4];
	private readonly Vector2[] _uvs = new Vector2[4];

	internal PPQuadMesh()
	{
		Mesh = new Mesh();
		Mesh.hideFlags = HideFlags.HideAndDontSave;
		Mesh.MarkDynamic();
		Colors = new Color32[4];
		PPArray.Fill<Color32>(Colors, new Color32(255, 255, 255, 255));
		loadedMeshes++;
	}

	public void Adjust(Rect spriteArea, Vector2 scale, Vector2 shift, Rect uvArea)
	{
		// Each vertex is scale times a corner plus shift; the corners run bottom-left, top-left,
		// top-right, bottom-right, matching the UV corners below.
		_vertices[0].Set(scale.x * spriteArea.xMin + shift.x, scale.y * spriteArea.yMin + shift.y, 0f);
		_vertices[1].Set(scale.x * spriteArea.xMin + shift.x, scale.y * spriteArea.yMax + shift.y, 0f);
		_vertices[2].Set(scale.x * spriteArea.xMax + shift.x, scale.y * spriteArea.yMax + shift.y, 0f);
		_vertices[3].Set(scale.x * spriteArea.xMax + shift.x, scale.y * spriteArea.yMin + shift.y, 0f);
		_uvs[0].Set(uvArea.xMin, uvArea.yMin);
		_uvs[1].Set(uvArea.xMin, uvArea.yMax);
		_uvs[2].Set(uvArea.xMax, uvArea.yMax);
		_uvs[3].Set(uvArea.xMax, uvArea.yMin);

		// A new mesh has no vertices, so only the first Adjust sets the index buffer. The indices
		// must be assigned after the vertices they refer to.
		bool created = Mesh.vertexCount != 4;
		Mesh.vertices = _vertices;
		Mesh.uv = _uvs;
		if (created)
		{
			var normals = new Vector3[4];
			PPArray.Fill(normals, Vector3.forward);
			Mesh.normals = normals;
			Mesh.colors32 = Colors;
			Mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
		}
		Mesh.RecalculateBounds();
	}

	internal void Dispose()
	{
		if (Mesh)
		{
			loadedMeshes--;
			Object.DestroyImmediate(Mesh);
			Mesh = null;
		}
	}
}
