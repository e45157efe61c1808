using System.Runtime.CompilerServices;
using RalteNex;
using UnityEngine;

namespace Braveland.Tests
{
	/// <summary>Small scene pieces shared by the engine tests.</summary>
	public static class TestScene
	{
		/// <summary>A main camera one world unit a pixel (orthographic size = half the 800-pixel screen), centred on the origin.</summary>
		public static Camera Camera()
		{
			var go = new GameObject("Camera") { tag = "MainCamera" };
			var camera = go.AddComponent<Camera>();
			// 400 is half of the 800-pixel height, which makes one world unit one pixel.
			camera.orthographicSize = 400;
			go.AddComponent<PPCamera>().retainOrthographicSize = true;
			return camera;
		}

		public static PPSprite Sprite(string bundle, string animation, Transform parent = null)
		{
			var go = new GameObject(animation);
			if (parent != null) go.transform.SetParent(parent, false);
			var sprite = go.AddComponent<PPSprite>();
			sprite.spriteBundle = PPSpriteBundle.Load(bundle);
			sprite.startSprite = animation;
			return sprite;
		}

		/// <summary>A screen point for a world point seen by TestScene.Camera().</summary>
		public static Vector2 Screen(float x, float y) { return new Vector2(640 + x, 400 + y); }

		/// <summary>A tap: the finger goes down on one frame and up on the next; one more frame lets a holder of the touch see it end
		/// (a behaviour that updates before the touch manager reads the touch's state of the frame before).</summary>
		public static void Tap(Vector2 screen, int finger = 1)
		{
			Input.FeedTouch(finger, screen, TouchPhase.Began);
			UnityEngine.StandIn.EngineLoop.Frame();
			Input.FeedTouch(finger, screen, TouchPhase.Ended);
			UnityEngine.StandIn.EngineLoop.Frames(2);
		}

		/// <summary>A locale with a fallback font, added the way a game adds locales (Localization.LoadLanguages), before any test reads the locales.</summary>
		[ModuleInitializer]
		internal static void AddTestLocale()
		{
			// A module initializer runs once, when the assembly loads, so the Japanese locale
			// exists before any test reads the locales.
			Localization.LoadLanguages += (sender, e) => e.locales[SystemLanguage.Japanese] = new LocalizationInfo
			{
				language = SystemLanguage.Japanese, code = "ja", title = "日本語", fallbackFont = new Font("TestFallback"), fontSizeFactor = 1.5f,
			};
		}
	}
}
