// Stand-in for UnityEngine.MeshFilter: keeps the mesh it shows; reading mesh makes this filter its own copy first, as Unity does; nothing is drawn.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		internal Mesh m_Mesh;

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		/// <summary>The filter's own mesh: a new empty one if none is set, a copy of a mesh that another filter or an asset owns.</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_Mesh)
				{
					m_Mesh = new Mesh();
					m_Mesh.m_Owner = this;
				}
				else if (!ReferenceEquals(m_Mesh.m_Owner, this))
				{
					var copy = (Mesh)m_Mesh.CloneObject();
					copy.name = m_Mesh.name + " Instance";
					copy.m_Owner = this;
					m_Mesh = copy;
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				if (value && ReferenceEquals(value.m_Owner, null)) value.m_Owner = this;
			}
		}
	}
}
