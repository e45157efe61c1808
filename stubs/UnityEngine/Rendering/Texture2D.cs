// Stand-in for UnityEngine.Texture2D: keeps size, format and pixels set by SetPixel; LoadImage reads the size of PNG/JPEG data; nothing is drawn.
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
	}

	public class Texture2D : Texture
	{
		internal TextureFormat m_Format;
		internal bool m_MipChain;
		internal bool m_Readable = true;
		internal Color[] m_Pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			m_Width = width;
			m_Height = height;
			m_Format = textureFormat;
			m_MipChain = mipChain;
		}

		internal override Object CloneObject()
		{
			var copy = (Texture2D)base.CloneObject();
			if (m_Pixels != null) copy.m_Pixels = (Color[])m_Pixels.Clone();
			return copy;
		}

		void CheckReadable()
		{
			if (!m_Readable)
				throw new InvalidOperationException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts.");
		}

		public void SetPixel(int x, int y, Color color)
		{
			CheckReadable();
			if (m_Width <= 0 || m_Height <= 0) return;
			// Coordinates out of range always wrap round here, whatever the wrap mode; Unity
			// clamps or repeats them by the texture's wrap mode.
			x = ((x % m_Width) + m_Width) % m_Width;
			y = ((y % m_Height) + m_Height) % m_Height;
			if (m_Pixels == null) m_Pixels = new Color[m_Width * m_Height];
			m_Pixels[y * m_Width + x] = color;
		}

		public void Apply() { Apply(true, false); }

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
			// updateMipmaps is ignored and nothing is uploaded, unlike Unity's Apply. Only
			// makeNoLongerReadable has an effect, and it also drops the pixels.
			if (makeNoLongerReadable)
			{
				m_Readable = false;
				m_Pixels = null;
			}
		}

		/// <summary>Takes the size of PNG or JPEG data; the pixels stay blank. Other data gives Unity's 8x8 error texture and false.</summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			bool ok = ImageSize(data, out w, out h);
			if (!ok) { w = 8; h = 8; }
			m_Width = w;
			m_Height = h;
			m_Pixels = null;
			m_Format = TextureFormat.RGBA32;
			m_Readable = true;
			return ok;
		}

		internal static bool ImageSize(byte[] b, out int w, out int h)
		{
			w = h = 0;
			if (b == null) return false;
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
			{
				w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
				h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
				return w > 0 && h > 0;
			}
			if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < b.Length)
				{
					if (b[i] != 0xFF) { i++; continue; }
					int marker = b[i + 1];
					if (marker == 0xFF) { i++; continue; }
					if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
					int len = (b[i + 2] << 8) | b[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (b[i + 5] << 8) | b[i + 6];
						w = (b[i + 7] << 8) | b[i + 8];
						return w > 0 && h > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}
}
