using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>A screen that takes the taps its buttons send upwards.</summary>
	public class TapReceiver : MonoBehaviour
	{
		/// <summary>
		/// Counts the messages a sprite button sends to its parent when SendMessageOnTap is set;
		/// the first test expects exactly one per tap.
		/// </summary>
		public int taps;

		void OnButtonPlayTap(PPButtonBase button) { taps++; }
	}

	public class ButtonTests
	{
		static PPSpriteButton SpriteButton(Transform parent, bool enabled = true)
		{
			var go = new GameObject("Play");
			// The object stays inactive while its components are configured and is activated last,
			// so the sprite and button start with their settings already in place.
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			var sprite = go.AddComponent<PPSprite>();
			sprite.spriteBundle = PPSpriteBundle.Load("UI");
			sprite.startSprite = "button";
			var button = go.AddComponent<PPSpriteButton>();
			// Spans x from -100 to 100 and y from -32 to 32, so the touches at (90, 30) and (80,
			// 20) in the first test both land inside, near a corner.
			button.TouchArea = new Rect(-100, -32, 200, 64);
			button.SendMessageOnTap = true;
			button.IsEnabled = enabled;
			button.TapSound = Resources.Load<PPAudioClipAlias>("Sounds/TestTap");
			go.SetActive(true);
			return button;
		}

		static PPSpriteAnimation Animation(string name)
		{
			PPSpriteAnimation animation;
			PPSpriteBundle.Load("UI").FindAnimation(name, out animation);
			return animation;
		}

		[Fact]
		public void SpriteButtonTapCallsTapSendsItsMessageAndPlaysItsSound()
		{
			TestEngine.Start();
			TestScene.Camera();
			var screen = new GameObject("Screen").AddComponent<TapReceiver>();
			var button = SpriteButton(screen.transform);
			PPButtonBase tapped = null;
			button.Tap = b => tapped = b;
			EngineLoop.Frame();
			var sprite = button.GetComponent<PPSprite>();
			Assert.Same(Animation("button"), sprite.currentAnimation);

			Input.FeedTouch(1, TestScene.Screen(90, 30), TouchPhase.Began);
			// A touch that begins inside the area presses the button and swaps the sprite to its
			// tap animation within one frame.
			EngineLoop.Frame();
			Assert.Equal(PPButtonState.Pressed, button.state);
			Assert.Same(Animation("button_tap"), sprite.currentAnimation);

			Input.FeedTouch(1, TestScene.Screen(80, 20), TouchPhase.Moved);
			// Moving while still inside the area keeps the button pressed.
			EngineLoop.Frames(2);
			Assert.Equal(PPButtonState.Pressed, button.state);

			Input.FeedTouch(1, TestScene.Screen(90, 30), TouchPhase.Ended);
			// Two frames after the touch ends, the Tap callback, the parent's message and the tap
			// sound have all happened, and the sprite is back on its normal animation.
			EngineLoop.Frames(2);
			Assert.Same(button, tapped);
			Assert.Equal(1, screen.taps);
			Assert.Same(Animation("button"), sprite.currentAnimation);
			Assert.Contains(GameObject.Find("PPSoundManager").GetComponents<AudioSource>(), s => s.isPlaying && s.clip.name == "UI/tap");
		}

		[Fact]
		public void DisabledSpriteButtonShowsItsDisabledStateAndTakesNoTap()
		{
			TestEngine.Start();
			TestScene.Camera();
			var button = SpriteButton(null, false);
			var taps = 0;
			button.Tap = b => taps++;
			EngineLoop.Frame();
			Assert.Same(Animation("button_disabled"), button.GetComponent<PPSprite>().currentAnimation);

			// The tap at (0, 0) hits the middle of the area but reaches neither the callback nor a
			// state change while the button is disabled.
			TestScene.Tap(TestScene.Screen(0, 0));
			Assert.Equal(0, taps);
			button.IsEnabled = true;
			EngineLoop.Frame();
			Assert.Same(Animation("button"), button.GetComponent<PPSprite>().currentAnimation);
		}

		[Fact]
		public void StateButtonDrivesItsDecoratorsThroughStateMessages()
		{
			TestEngine.Start();
			TestScene.Camera();
			var go = new GameObject("Tab");
			go.SetActive(false);
			var button = go.AddComponent<PPStateButton>();
			button.TouchArea = new Rect(-50, -50, 100, 100);
			var scale = go.AddComponent<PPSpriteButtonTapScale>();
			scale.target = go.transform;
			// Halves the target's scale while the button is pressed; the scale returns to one on
			// release.
			scale.tapScale = 0.5f;
			go.SetActive(true);
			EngineLoop.Frame();

			Input.FeedTouch(1, TestScene.Screen(10, 10), TouchPhase.Began);
			EngineLoop.Frame();
			Assert.Equal(PPButtonState.Pressed, button.state);
			Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), go.transform.localScale);

			// Ending at (200, 10) lies outside the ±50 area, so the release resets the button to
			// Normal without firing its action.
			Input.FeedTouch(1, TestScene.Screen(200, 10), TouchPhase.Ended);
			EngineLoop.Frames(2);
			Assert.Equal(PPButtonState.Normal, button.state);
			Assert.Equal(Vector3.one, go.transform.localScale);
			Assert.False(button.fireAction);
		}

		[Fact]
		public void ButtonInATouchLayerAreaTakesItsExclusiveTouchFromThatLayer()
		{
			TestEngine.Start();
			TestScene.Camera();
			var popup = new GameObject("Popup").AddComponent<TouchLayerArea>();
			popup.area = new Rect(-200, -200, 400, 400);
			var button = new GameObject("Close").AddComponent<PPButton>();
			button.transform.SetParent(popup.transform, false);
			button.TouchArea = new Rect(-20, -20, 40, 40);
			button.exclusiveTouch = true;
			var taps = 0;
			button.Tap = b => taps++;
			EngineLoop.Frame();

			// (5, 5) is inside both the popup's ±200 area and the button's ±20 area, so the button
			// takes the touch and joins the popup's layer.
			TestScene.Tap(TestScene.Screen(5, 5));
			Assert.Same(popup.Layer, button.TouchLayer);
			Assert.Equal(1, taps);
		}

		// Rules

		[Fact]
		public void ButtonUnderAnInvisibleParentTakesNoInput()
		{
			TestEngine.Start();
			TestScene.Camera();
			var panel = new GameObject("Panel").AddComponent<PPOpacityController>();
			panel.opacity = 0;
			var button = new GameObject("Close").AddComponent<PPButton>();
			button.opacityController = panel;
			button.TouchArea = new Rect(-20, -20, 40, 40);
			var taps = 0;
			button.Tap = b => taps++;
			EngineLoop.Frame();

			// With the controller's opacity at 0 the tap is ignored; at 1 the same tap is counted.
			TestScene.Tap(TestScene.Screen(0, 0));
			Assert.Equal(0, taps);
			panel.opacity = 1;
			TestScene.Tap(TestScene.Screen(0, 0));
			Assert.Equal(1, taps);
		}
	}
}
