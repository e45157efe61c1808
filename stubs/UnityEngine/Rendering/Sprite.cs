// Stand-in for UnityEngine.Sprite: a sprite named after its texture, with no alpha split texture; nothing is drawn.
namespace UnityEngine
{
	public class Sprite : Object
	{
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			var s = new Sprite();
			if (texture != null) s.name = texture.name;
			return s;
		}

		public Texture2D associatedAlphaSplitTexture { get { return null; } }
	}
}
