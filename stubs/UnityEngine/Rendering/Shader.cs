// Stand-in for UnityEngine.Shader: a name and the properties it declares; Find answers one shader per name, as shaders are not files here; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		internal HashSet<string> m_Properties;

		/// <summary>The shader of that name (made on first request): it declares _MainTex and _Color, and _AlphaTex when it is a split-alpha ("Alpha") shader.</summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (s_Shaders.TryGetValue(name, out s) && s) return s;
			s = new Shader { name = name };
			s.m_Properties = new HashSet<string> { "_MainTex", "_Color" };
			if (name.Contains("Alpha")) s.m_Properties.Add("_AlphaTex");
			s_Shaders[name] = s;
			return s;
		}

		internal bool Declares(string property) { return m_Properties != null && m_Properties.Contains(property); }
	}
}
