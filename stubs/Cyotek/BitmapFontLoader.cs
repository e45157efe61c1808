// Adapter for Cyotek.Drawing.BitmapFont (NuGet 2.0.4): the call shapes the engine uses, handing the parsing to the package.
extern alias CyotekPackage;

using System;
using System.IO;
using Package = CyotekPackage::Cyotek.Drawing.BitmapFont;

namespace Cyotek.Drawing.BitmapFont
{
	public static class BitmapFontLoader
	{
		// scale multiplies every pixel metric (offsets, bounds, width/height, xadvance, kerning, texture size; UVs = bounds / texture size are unchanged); xExtraSpace is added to each character's xadvance in the font's own pixels, before scaling.
		public static BitmapFont LoadFontFromText(string text, float xExtraSpace, float scale)
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));
			var font = new Package.BitmapFont();
			using (var reader = new StringReader(text))
				font.LoadText(reader);
			return new BitmapFont(font, xExtraSpace, scale);
		}
	}
}
