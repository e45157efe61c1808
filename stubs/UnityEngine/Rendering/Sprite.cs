// Stand-in for UnityEngine.Sprite: keeps its texture, rectangle and pivot; nothing is drawn.
namespace UnityEngine
{
	public class Sprite : Object
	{
		internal Texture2D m_Texture;
		internal Rect m_Rect;
		/// <summary>The pivot in pixels from the rectangle's bottom-left corner, as Unity keeps it.</summary>
		internal Vector2 m_Pivot;
		internal Texture2D m_AlphaTexture;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			var s = new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
			if (texture != null) s.name = texture.name;
			return s;
		}

		public Texture2D texture { get { return m_Texture; } }

		public Rect rect { get { return m_Rect; } }

		public Texture2D associatedAlphaSplitTexture { get { return m_AlphaTexture; } }
	}
}
