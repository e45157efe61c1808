// Adapter for Cyotek.Drawing.BitmapFont (NuGet 2.0.4): the call shapes the engine uses, handing the parsing to the package.
extern alias CyotekPackage;

using System.Collections.Generic;
using UnityEngine;
using Package = CyotekPackage::Cyotek.Drawing.BitmapFont;

namespace Cyotek.Drawing.BitmapFont
{
	public class BitmapFont
	{
		readonly Package.BitmapFont _font;

		internal BitmapFont(Package.BitmapFont font, float xExtraSpace, float scale)
		{
			_font = font;
			Scale = scale;
			XExtraSpace = xExtraSpace;

			Package.Page[] pages = font.Pages ?? new Package.Page[0];
			Pages = new Page[pages.Length];
			for (int i = 0; i < pages.Length; i++)
				Pages[i] = new Page(pages[i].Id, pages[i].FileName);

			var characters = new Dictionary<char, Character>();
			if (font.Characters != null)
			{
				foreach (KeyValuePair<char, Package.Character> pair in font.Characters)
				{
					Package.Character c = pair.Value;
					// Unlike the package's values, each metric here is multiplied by scale, and
					// XAdvance adds xExtraSpace before scaling: an advance of 10 with extra 2 and
					// scale 0.5 gives 6.
					characters[pair.Key] = new Character(
						c.Char,
						new Vector2(c.Offset.X * scale, c.Offset.Y * scale),
						new Rect(c.Bounds.X * scale, c.Bounds.Y * scale, c.Bounds.Width * scale, c.Bounds.Height * scale),
						(c.XAdvance + xExtraSpace) * scale,
						c.TexturePage);
				}
			}
			Characters = characters;

			TextureSize = new Vector2(font.TextureSize.Width * scale, font.TextureSize.Height * scale);
			LineHeight = font.LineHeight * scale;
			BaseHeight = font.BaseHeight * scale;
		}

		public IDictionary<char, Character> Characters { get; }

		public Page[] Pages { get; }

		public Vector2 TextureSize { get; }

		public float LineHeight { get; }

		public float BaseHeight { get; }

		public float Scale { get; }

		public float XExtraSpace { get; }

		public float GetKerning(char previous, char current)
		{
			return _font.GetKerning(previous, current) * Scale;
		}
	}
}
