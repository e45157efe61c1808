// Adapter for Cyotek.Drawing.BitmapFont (NuGet 2.0.4): the call shapes the engine uses, handing the parsing to the package.
using UnityEngine;

namespace Cyotek.Drawing.BitmapFont
{
	public struct Character
	{
		public Character(char @char, Vector2 offset, Rect bounds, float xAdvance, int texturePage)
		{
			Char = @char;
			Offset = offset;
			Bounds = bounds;
			XAdvance = xAdvance;
			TexturePage = texturePage;
		}

		public char Char { get; }

		public Vector2 Offset { get; }

		public Rect Bounds { get; }

		public float Width => Bounds.width;

		public float Height => Bounds.height;

		public float XAdvance { get; }

		public int TexturePage { get; }

		public override string ToString() => $"{Char} {Bounds} {Offset} {XAdvance} {TexturePage}";
	}
}
