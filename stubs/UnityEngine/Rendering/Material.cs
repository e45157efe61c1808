// Stand-in for UnityEngine.Material: keeps its shader and the textures, texture offsets/scales and floats set on it; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		internal Shader m_Shader;
		internal Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		internal Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		internal Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
		internal Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		/// <summary>The renderer whose Renderer.material made this instance (it is not copied again for that renderer).</summary>
		internal Object m_Owner;

		public Material(Shader shader)
		{
			m_Shader = shader;
		}

		public Material(Material source)
		{
			if (ReferenceEquals(source, null)) throw new ArgumentNullException("source");
			m_Shader = source.m_Shader;
			CopyProperties(source);
			name = source.name;
		}

		void CopyProperties(Material source)
		{
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
			m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
		}

		internal override Object CloneObject()
		{
			var copy = (Material)base.CloneObject();
			copy.CopyProperties(this);
			copy.m_Owner = null;
			return copy;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		/// <summary>True for the properties set on or copied into this material, those its shader declares, and _MainTex/_Color.</summary>
		public bool HasProperty(string propertyName)
		{
			if (propertyName == null) return false;
			// _MainTex and _Color count as present whatever the shader, whereas Unity answers from
			// the shader, where one without _Color gives false.
			if (propertyName == "_MainTex" || propertyName == "_Color") return true;
			if (m_Shader != null && m_Shader.Declares(propertyName)) return true;
			return m_Textures.ContainsKey(propertyName) || m_Offsets.ContainsKey(propertyName) || m_Scales.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName);
		}

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public Texture GetTexture(string name)
		{
			Texture t;
			return name != null && m_Textures.TryGetValue(name, out t) ? t : null;
		}

		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }

		public Vector2 GetTextureOffset(string name)
		{
			Vector2 v;
			return name != null && m_Offsets.TryGetValue(name, out v) ? v : Vector2.zero;
		}

		public void SetTextureOffset(string name, Vector2 value) { m_Offsets[name] = value; }

		public Vector2 GetTextureScale(string name)
		{
			Vector2 v;
			return name != null && m_Scales.TryGetValue(name, out v) ? v : Vector2.one;
		}

		public void SetTextureScale(string name, Vector2 value) { m_Scales[name] = value; }

		public float GetFloat(string name)
		{
			float f;
			return name != null && m_Floats.TryGetValue(name, out f) ? f : 0f;
		}

		public void SetFloat(string name, float value) { m_Floats[name] = value; }
	}
}
