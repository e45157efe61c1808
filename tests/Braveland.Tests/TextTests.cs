/*
 * Tests the text components against the tests' Resources: localized keys, the choice of default,
 * double-size and locale fallback fonts, the alpha of rich-text colors, and the mesh of a bitmap
 * label. It also tests the string helpers Wrap, WrapRich and Decline, which need no session.
 */
using System;
using RalteNex;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class TextTests
	{
		/// <summary>
		/// The object is built inactive, so the PPTextMesh is enabled with its text, font and flags
		/// already set when SetActive(true) runs.
		/// </summary>
		static PPTextMesh TextMesh(string text, bool localized = false, bool richTextOpacity = false, string font = "Fonts/Helvetica")
		{
			var go = new GameObject("Text");
			go.SetActive(false);
			var result = go.AddComponent<PPTextMesh>();
			var mesh = go.GetComponent<TextMesh>();
			mesh.text = text;
			mesh.font = Resources.Load<Font>(font);
			result.isLocalized = localized;
			result.richTextOpacity = richTextOpacity;
			go.SetActive(true);
			return result;
		}

		[Fact]
		public void TextMeshShowsItsLocalizedKeyWithTheKeysSizeAndWrap()
		{
			TestEngine.Start();
			Localization.currentLocale = SystemLanguage.English;
			var go = new GameObject("Title");
			go.SetActive(false);
			go.AddComponent<PPTextMesh>().isLocalized = true;
			go.GetComponent<TextMesh>().text = "TestText.Greeting";
			go.GetComponent<TextMesh>().characterSize = 2;
			go.SetActive(true);

			// The key resolves to a sentence wrapped over three lines, and the key's size replaces
			// the characterSize of 2 set on the object.
			Assert.Equal(string.Join(Environment.NewLine, "Welcome back to", "the land of", "brave heroes"), go.GetComponent<TextMesh>().text);
			Assert.Equal(3, go.GetComponent<TextMesh>().characterSize);
		}

		[Fact]
		public void DefaultFontTakesOverATextItsFontCannotShow()
		{
			TestEngine.Start();
			var text = TextMesh("Gold", font: "Fonts/TestSans+24");
			text.gameObject.AddComponent<PPTextDefaultFont>();
			EngineLoop.Frame();
			// The test font can show "Gold", so it keeps its font for a frame; the single CJK
			// character it cannot show makes the default font take over at size 32.
			Assert.Equal("TestSans+24", text.textMesh.font.name);

			text.text = "\u91d1";
			Assert.Equal("Helvetica", text.textMesh.font.name);
			Assert.Equal(32, text.textMesh.fontSize);
			// The renderer is moved to the new font's material, or the glyphs would draw from the
			// old font's texture.
			Assert.Same(text.textMesh.font.material, text.GetComponent<MeshRenderer>().sharedMaterial);
		}

		[Fact]
		public void TextMeshTakesTheDoubleSizeFontOnRetina()
		{
			var settings = TestEngine.Start();
			// The screen size is set after Start but before the text exists, so the text is
			// created on the 2048×1536 screen.
			settings.ScreenWidth = 2048;
			settings.ScreenHeight = 1536;
			var text = TextMesh("Gold", font: "Fonts/TestSans+24");
			EngineLoop.Frame();

			var mesh = text.textMesh;
			Assert.Equal("TestSans+48", mesh.font.name);
			// The 48-size font at characterSize 0.5 keeps the world size of the 24-size font at 1.
			Assert.Equal(0.5f, mesh.characterSize);
			Assert.Same(mesh.font.material, text.GetComponent<MeshRenderer>().sharedMaterial);
		}

		[Fact]
		public void TextMeshOpacityRewritesTheAlphaOfRichTextColors()
		{
			TestEngine.Start();
			var text = TextMesh("<color=#f00>Hit</color> for <color=#00ff0080>12</color>", richTextOpacity: true);
			EngineLoop.Frame();

			text.opacity = 0.5f;
			// Alphas scale by opacity: #f00 becomes ff0000 and ff × 0.5 gives 80, while 80 × 0.5
			// gives 40; at opacity 1 the original 80 comes back, so alphas are computed from the
			// set text, not from the last rewrite.
			Assert.Equal("<color=#ff000080>Hit</color> for <color=#00ff0040>12</color>", text.textMesh.text);
			Assert.Equal(0.5f, text.textMesh.color.a);
			text.opacity = 1;
			Assert.Equal("<color=#ff0000ff>Hit</color> for <color=#00ff0080>12</color>", text.textMesh.text);
		}

		[Fact]
		public void TextMeshSwitchesToTheLocaleFallbackFontForMissingGlyphs()
		{
			TestEngine.Start();
			// The Japanese locale, with its TestFallback font, is added by TestScene's module
			// initializer; the locale is static, so the finally restores English for later tests.
			Localization.currentLocale = SystemLanguage.Japanese;
			try
			{
				var text = TextMesh("");
				var changes = 0;
				text.onTextChanged.AddListener(t => changes++);
				EngineLoop.Frame();

				text.text = "勇者の道";
				Assert.Equal("TestFallback", text.textMesh.font.name);
				Assert.Same(text.textMesh.font.material, text.GetComponent<MeshRenderer>().sharedMaterial);
				Assert.Equal(24, text.textMesh.fontSize);
				Assert.Equal(new Vector3(0, 4, 0), text.transform.position);
				// By the end, the listener has counted two text changes.
				Assert.Equal(2, changes);
			}
			finally
			{
				Localization.currentLocale = SystemLanguage.English;
			}
		}

		[Fact]
		public void TextLabelLaysOutBitmapGlyphsWithKerning()
		{
			TestEngine.Start();
			var label = new GameObject("Damage").AddComponent<PPTextLabel>();
			label.font = Resources.Load<PPBitmapFont>("Fonts/DamageFont");
			label.startText = "11";
			label.startOpacity = 0.5f;
			EngineLoop.Frame();

			var mesh = label.GetComponent<MeshFilter>().sharedMesh;
			// Each glyph is one quad of four vertices, so "11" makes 8 and "7" makes 4; opacity
			// 0.5 gives vertex alpha 128.
			Assert.Equal(8, mesh.vertexCount);
			Assert.Equal(new Vector3(-13, -26, 0), mesh.vertices[0]);
			Assert.Equal(new Vector3(13, -2, 0), mesh.vertices[6]);
			Assert.Equal(new Vector2(0.0625f, 0.796875f), mesh.uv[0]);
			Assert.Equal(128, mesh.colors32[0].a);
			Assert.Equal("Damage_0", label.GetComponent<MeshRenderer>().sharedMaterial.mainTexture.name);

			label.text = "7";
			Assert.Equal(4, label.GetComponent<MeshFilter>().sharedMesh.vertexCount);
		}

		[Fact]
		public void WrapBreaksLinesBetweenWords()
		{
			// "one two" is 7 characters; adding " three" would make 13, over 10, so the line
			// breaks before it.
			Assert.Equal(string.Join(Environment.NewLine, "one two", "three four", "five"), "one two three four five".Wrap(10));
			Assert.Equal("short", "short".Wrap(10));
		}

		[Fact]
		public void WrapRichLeavesTagsOutOfTheLineLength()
		{
			// Tags are not counted, so "<color=#ff0000>one two</color>" measures 7; an existing \n
			// is kept as a break and written as Environment.NewLine.
			Assert.Equal("<color=#ff0000>one two</color>" + Environment.NewLine + "three", "<color=#ff0000>one two</color> three".WrapRich(10));
			Assert.Equal(string.Join(Environment.NewLine, "<b>one</b>", "three four", "five"), "<b>one</b>\nthree four five".WrapRich(10));
		}

		[Fact]
		public void DeclinePicksTheRussianPluralForm()
		{
			// Russian plurals: 1 takes the first form, 22 the second (ends in 2), 12 the third
			// (teens), 25 the third; a fraction such as 1.5 takes the second.
			Assert.Equal("день", 1.Decline("день", "дня", "дней"));
			Assert.Equal("дня", 22.Decline("день", "дня", "дней"));
			Assert.Equal("дней", 12.Decline("день", "дня", "дней"));
			Assert.Equal("дней", 25.Decline("день", "дня", "дней"));
			Assert.Equal("дня", 1.5f.Decline("день", "дня", "дней"));
		}
	}
}
