// Stand-in for UnityEngine.TextMesh: keeps the text and its settings, and estimates the block of text for Renderer.bounds; nothing is drawn.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public enum TextAlignment
	{
		Left = 0,
		Center = 1,
		Right = 2,
	}

	public sealed class TextMesh : Component
	{
		internal string m_Text = string.Empty;
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor anchor = TextAnchor.UpperLeft;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public float tabSize = 4f;
		public bool richText = true;
		public Color color = Color.white;

		public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

		/// <summary>
		/// The text block in local space, estimated as Unity lays it out: each glyph advances half the font size (a whole one for
		/// wide East Asian glyphs), each line is the font size times lineSpacing, and font pixels are characterSize/10 units; rich-text tags take no room.
		/// </summary>
		internal Bounds EstimateLocalBounds()
		{
			int size = fontSize > 0 ? fontSize : (font ? font.fontSize : 16);
			float unit = characterSize * 0.1f;
			float width = 0f, line = 0f;
			int lines = 1;
			var s = m_Text;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (richText && c == '<')
				{
					int close = s.IndexOf('>', i + 1);
					if (close > i && IsTag(s.Substring(i + 1, close - i - 1))) { i = close; continue; }
				}
				if (c == '\n') { lines++; line = 0f; continue; }
				if (c == '\r') continue;
				line += c == '\t' ? tabSize * 0.5f * size : (c >= 0x1100 && !(c >= 0xFF61 && c <= 0xFFDC)) ? size : 0.5f * size;
				if (line > width) width = line;
			}
			float w = width * unit;
			float h = size * (1 + (lines - 1) * lineSpacing) * unit;
			int a = (int)anchor;
			float x = (a % 3) == 0 ? w * 0.5f : (a % 3) == 1 ? 0f : -w * 0.5f;
			float y = (a / 3) == 0 ? -h * 0.5f : (a / 3) == 1 ? 0f : h * 0.5f;
			return new Bounds(new Vector3(x, y, 0f), new Vector3(w, h, 0f));
		}

		static bool IsTag(string tag)
		{
			var t = tag.StartsWith("/") ? tag.Substring(1) : tag;
			int eq = t.IndexOf('=');
			if (eq >= 0) t = t.Substring(0, eq);
			switch (t.Trim().ToLowerInvariant())
			{
				case "b": case "i": case "color": case "size": case "material": case "quad": return true;
				default: return false;
			}
		}
	}
}
