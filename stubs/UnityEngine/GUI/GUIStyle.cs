// Stand-in for UnityEngine.GUIStyle and GUIStyleState: keeps font size, alignment and the normal state's background and text color; CalcSize estimates; nothing is drawn.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
		public TextAnchor alignment = TextAnchor.UpperLeft;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			fontSize = other.fontSize;
			alignment = other.alignment;
		}

		/// <summary>An estimate: each character half the font size wide (13 if unset), one line of 1.2 × the size high.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			int size = fontSize > 0 ? fontSize : 13;
			var text = content != null ? content.text ?? string.Empty : string.Empty;
			int longest = 0, lines = 1, line = 0;
			foreach (var c in text)
			{
				if (c == '\n') { lines++; line = 0; continue; }
				if (++line > longest) longest = line;
			}
			return new Vector2(Mathf.Ceil(longest * size * 0.5f), Mathf.Ceil(lines * size * 1.2f));
		}
	}
}
