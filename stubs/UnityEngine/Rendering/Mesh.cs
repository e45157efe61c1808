// Stand-in for UnityEngine.Mesh: keeps vertex channels, sub-mesh triangles and bounds (arrays copied in and out, checked as Unity checks them); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		internal Vector3[] m_Vertices = new Vector3[0];
		internal Vector3[] m_Normals = new Vector3[0];
		internal Vector2[] m_UV = new Vector2[0];
		internal Vector2[] m_UV2 = new Vector2[0];
		internal Color[] m_Colors = new Color[0];
		internal Color32[] m_Colors32 = new Color32[0];
		internal List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
		internal Bounds m_Bounds;
		internal bool m_Dynamic;
		/// <summary>The MeshFilter whose MeshFilter.mesh made or took this mesh (it is not copied again for that filter).</summary>
		internal Object m_Owner;

		public Mesh() { }

		internal override Object CloneObject()
		{
			var copy = (Mesh)base.CloneObject();
			copy.m_Vertices = (Vector3[])m_Vertices.Clone();
			copy.m_Normals = (Vector3[])m_Normals.Clone();
			copy.m_UV = (Vector2[])m_UV.Clone();
			copy.m_UV2 = (Vector2[])m_UV2.Clone();
			copy.m_Colors = (Color[])m_Colors.Clone();
			copy.m_Colors32 = (Color32[])m_Colors32.Clone();
			copy.m_SubMeshes = new List<int[]>();
			foreach (var t in m_SubMeshes) copy.m_SubMeshes.Add((int[])t.Clone());
			copy.m_Owner = null;
			return copy;
		}

		public int vertexCount { get { return m_Vertices.Length; } }

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set
			{
				var v = value ?? new Vector3[0];
				foreach (var t in m_SubMeshes)
					foreach (var i in t)
						if (i >= v.Length)
						{
							Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
							return;
						}
				if (v.Length != m_Vertices.Length)
				{
					Resize(ref m_Normals, v.Length);
					Resize(ref m_UV, v.Length);
					Resize(ref m_UV2, v.Length);
					Resize(ref m_Colors, v.Length);
					Resize(ref m_Colors32, v.Length);
				}
				m_Vertices = (Vector3[])v.Clone();
			}
		}

		static void Resize<T>(ref T[] channel, int length)
		{
			if (channel.Length > 0) Array.Resize(ref channel, length);
		}

		T[] Channel<T>(T[] value, string name)
		{
			if (value == null || value.Length == 0) return new T[0];
			if (value.Length != m_Vertices.Length)
			{
				Debug.LogError("Mesh." + name + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
				return null;
			}
			return (T[])value.Clone();
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { var c = Channel(value, "normals"); if (c != null) m_Normals = c; }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { var c = Channel(value, "uv"); if (c != null) m_UV = c; }
		}

		public Vector2[] uv2
		{
			get { return (Vector2[])m_UV2.Clone(); }
			set { var c = Channel(value, "uv2"); if (c != null) m_UV2 = c; }
		}

		/// <summary>Colors and colors32 are one channel, kept in the form last set.</summary>
		public Color[] colors
		{
			get
			{
				if (m_Colors.Length > 0 || m_Colors32.Length == 0) return (Color[])m_Colors.Clone();
				var r = new Color[m_Colors32.Length];
				for (int i = 0; i < r.Length; i++) r[i] = m_Colors32[i];
				return r;
			}
			set
			{
				var c = Channel(value, "colors");
				if (c == null) return;
				m_Colors = c;
				m_Colors32 = new Color32[0];
			}
		}

		public Color32[] colors32
		{
			get
			{
				if (m_Colors32.Length > 0 || m_Colors.Length == 0) return (Color32[])m_Colors32.Clone();
				var r = new Color32[m_Colors.Length];
				for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i];
				return r;
			}
			set
			{
				var c = Channel(value, "colors32");
				if (c == null) return;
				m_Colors32 = c;
				m_Colors = new Color[0];
			}
		}

		public int subMeshCount
		{
			get { return m_SubMeshes.Count; }
			set
			{
				if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative."); return; }
				while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
				while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
			}
		}

		/// <summary>The triangles of every sub-mesh, one after another; setting them makes one sub-mesh and recomputes the bounds.</summary>
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (var t in m_SubMeshes) all.AddRange(t);
				return all.ToArray();
			}
			set
			{
				var t = value ?? new int[0];
				if (!CheckTriangles(t)) return;
				m_SubMeshes.Clear();
				m_SubMeshes.Add((int[])t.Clone());
				RecalculateBounds();
			}
		}

		bool CheckTriangles(int[] t)
		{
			if (t.Length % 3 != 0)
			{
				Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
				return false;
			}
			foreach (var i in t)
				if (i < 0 || i >= m_Vertices.Length)
				{
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + t.Length + ", VertexCount: " + m_Vertices.Length);
					return false;
				}
			return true;
		}

		public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }

		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
		{
			if (submesh < 0 || submesh >= m_SubMeshes.Count)
			{
				Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
				return;
			}
			var t = triangles ?? new int[0];
			if (!CheckTriangles(t)) return;
			m_SubMeshes[submesh] = (int[])t.Clone();
			if (calculateBounds) RecalculateBounds();
		}

		public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			var b = new Bounds(m_Vertices[0], Vector3.zero);
			for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
			m_Bounds = b;
		}

		public void Clear() { Clear(true); }

		/// <summary>
		/// keepVertexLayout is ignored in this stub, so every channel is emptied either way,
		/// whereas in Unity the flag decides whether the vertex attribute layout is kept.
		/// </summary>
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Colors32 = new Color32[0];
			m_SubMeshes = new List<int[]> { new int[0] };
			m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void MarkDynamic() { m_Dynamic = true; }
	}
}
