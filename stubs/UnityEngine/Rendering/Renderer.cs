// Stand-in for UnityEngine.Renderer: keeps its enabled flag, materials and shadow settings, and answers world bounds; nothing is drawn.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3,
	}
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		internal bool m_Enabled = true;
		internal Material[] m_Materials = new Material[0];
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

		/// <summary>A Renderer is a Component with its own enabled flag (not a Behaviour), as in Unity.</summary>
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0) m_Materials = new Material[1];
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		/// <summary>The first material, made this renderer's own copy on first access (named "... (Instance)"), as Unity does.</summary>
		public Material material
		{
			get { return Instance(0); }
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_Materials.Length; i++) Instance(i);
				return (Material[])m_Materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		Material Instance(int index)
		{
			if (index >= m_Materials.Length) return null;
			var m = m_Materials[index];
			if (!m) return null;
			if (!ReferenceEquals(m.m_Owner, this))
			{
				m = new Material(m) { name = m.name + " (Instance)" };
				m.m_Owner = this;
				m_Materials[index] = m;
			}
			return m;
		}

		/// <summary>World bounds: those of the mesh in a MeshFilter on the same object, else of a TextMesh's estimated text block; empty at the object's position otherwise.</summary>
		public Bounds bounds
		{
			get
			{
				var t = transform;
				if (t == null) return new Bounds();
				Bounds local;
				var filter = GetComponent<MeshFilter>();
				var textMesh = GetComponent<TextMesh>();
				if (filter != null && filter.sharedMesh)
					local = filter.sharedMesh.bounds;
				else if (textMesh != null)
					local = textMesh.EstimateLocalBounds();
				else
					return new Bounds(t.position, Vector3.zero);
				var min = local.min;
				var max = local.max;
				var world = new Bounds(t.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					world.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
				return world;
			}
		}
	}
}
