// Stand-in for UnityEngine.CanvasRenderer: keeps the mesh and materials that a UI element hands it; nothing is drawn.
namespace UnityEngine
{
	public class CanvasRenderer : Component
	{
		internal Mesh m_Mesh;
		internal Material[] m_Materials = new Material[0];

		public void SetMesh(Mesh mesh) { m_Mesh = mesh; }

		public int materialCount
		{
			get { return m_Materials.Length; }
			set { System.Array.Resize(ref m_Materials, value < 0 ? 0 : value); }
		}

		public void SetMaterial(Material material, int index)
		{
			if (index < 0) return;
			if (index >= m_Materials.Length) System.Array.Resize(ref m_Materials, index + 1);
			m_Materials[index] = material;
		}

		public void Clear() { m_Mesh = null; }
	}
}
