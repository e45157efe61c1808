// Stand-in for UnityEngine.Font: a blank font of a name, size and glyph coverage, with its material; nothing is drawn.
namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3,
	}

	public sealed class Font : Object
	{
		internal bool m_Dynamic = true;
		internal int m_FontSize = 16;
		internal Material m_Material;

		public Font() { }

		/// <summary>A placeholder font. A name ending in "+NN" (a font baked at NN points, as "Arial+24") is not dynamic and has size NN; any other is dynamic at 16.</summary>
		public Font(string name)
		{
			this.name = name;
			if (name == null) return;
			int plus = name.LastIndexOf('+');
			int size;
			if (plus >= 0 && plus < name.Length - 1 && int.TryParse(name.Substring(plus + 1), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out size) && size > 0)
			{
				m_Dynamic = false;
				m_FontSize = size;
			}
		}

		public bool dynamic { get { return m_Dynamic; } }

		public int fontSize { get { return m_FontSize; } }

		/// <summary>The font's material (made on first access) with the font texture as _MainTex.</summary>
		public Material material
		{
			get
			{
				if (ReferenceEquals(m_Material, null))
				{
					m_Material = new Material(Shader.Find("GUI/Text Shader")) { name = "Font Material" };
					m_Material.mainTexture = new Texture2D(256, 256, TextureFormat.Alpha8, false) { name = "Font Texture" };
				}
				return m_Material;
			}
			set { m_Material = value; }
		}

		/// <summary>A blank placeholder font covers the Latin, Greek and Cyrillic blocks (below U+0530), whitespace and punctuation; no other script.</summary>
		public bool HasCharacter(char c)
		{
			if (c < 0x0530) return true;
			if (char.IsWhiteSpace(c)) return true;
			if (c >= 0x2000 && c <= 0x206F) return true;
			if (c >= 0x20A0 && c <= 0x20CF) return true;
			return char.IsPunctuation(c) && c < 0x2E80;
		}
	}
}
