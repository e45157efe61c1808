// Stand-in for UnityEngine.Texture: keeps size and sampling settings; nothing is drawn.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2,
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3,
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;
		public FilterMode filterMode = FilterMode.Bilinear;
		public int anisoLevel = 1;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;

		public virtual int width { get { return m_Width; } }

		public virtual int height { get { return m_Height; } }
	}
}
