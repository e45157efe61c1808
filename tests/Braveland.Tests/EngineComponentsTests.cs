/*
 * Drives the game's engine-side components through the test player loop, one behaviour per test.
 * Each test starts a session with Start, builds objects by hand or from a Resources prefab, runs
 * EngineLoop for a set number of frames, and then checks transforms, mesh or material values, text
 * and fired events. Several tests assert right after setting a PPOpacityController's opacity, with
 * no frame in between, so those components react inside the opacity setter. Sprite, Label and Form
 * build the shared fixtures. Input is fed with Input.FeedString, Input.FeedKey and TestScene.Tap.
 */
using System.Collections.Generic;
using BravelandOnline;
using FTRuntime;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>The game's engine-side components (001_Assets/src), run through the player loop.</summary>
	public class EngineComponentsTests
	{
		/// <summary>A fresh session with a main camera at the origin showing one world unit per screen pixel (1280x800).</summary>
		static Camera Start()
		{
			TestEngine.Start();
			return TestScene.Camera();
		}

		/// <summary>
		/// Attaches a PPSprite that starts the Test bundle's walk animation, a 32-unit square quad
		/// whose first vertex sits at (−16, −16). When controller is given, that controller shows
		/// and hides the sprite.
		/// </summary>
		static PPSprite Sprite(GameObject go, PPOpacityController controller = null)
		{
			var sprite = go.AddComponent<PPSprite>();
			sprite.spriteBundle = PPSpriteBundle.Load("Test");
			sprite.startSprite = "walk";
			sprite.opacityController = controller;
			return sprite;
		}

		/// <summary>
		/// Adds the TextMesh and MeshRenderer before the PPTextMesh that works over them, so the
		/// label has renderer bounds that layouts can measure.
		/// </summary>
		static PPTextMesh Label(GameObject go)
		{
			go.AddComponent<TextMesh>().font = Resources.Load<Font>("Fonts/Helvetica");
			go.AddComponent<MeshRenderer>();
			return go.AddComponent<PPTextMesh>();
		}

		[Fact]
		public void ScalePulseEasesItsTargetTowardTheTargetScaleAndBack()
		{
			Start();
			var target = new GameObject("icon").transform;
			var pulse = new GameObject("pulse").AddComponent<ScalePulse>();
			pulse.target = target;
			pulse.period = 1f;
			pulse.easing = EasingType.EaseInOutCubic;
			pulse.targetScale = new Vector3(2f, 2f, 1f);

			// Six frames in, t = 6/30 = 0.2 of the 30 frames the pulse takes to reach its target.
			// The ease-in-out cubic curve gives 4 × 0.2³ = 0.032 there, so the scale is 1 + (2 −
			// 1) × 0.032.
			EngineLoop.Frames(6);
			Assert.Equal(1.032f, target.localScale.x, 3);
			// The target scale is reached at frame 30, and 30 frames later the pulse has eased
			// back to the starting scale of 1.
			EngineLoop.Frames(24);
			Assert.Equal(2f, target.localScale.x, 3);
			EngineLoop.Frames(30);
			Assert.Equal(1f, target.localScale.x, 3);
		}

		[Fact]
		public void ScrollTextureScrollsItsMaterialAndStopsWhenHidden()
		{
			Start();
			var controller = new GameObject("opacity").AddComponent<PPOpacityController>();
			var go = new GameObject("water");
			var renderer = go.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = new Material(Shader.Find("RalteNex/Sprite"));
			var scroll = go.AddComponent<ScrollTexture>();
			scroll.OpacityController = controller;

			// Thirty frames of scrolling move the material's Shift value to 0.2.
			EngineLoop.Frames(30);
			Assert.Equal(0.2f, renderer.material.GetFloat("Shift"), 3);

			// At zero opacity the component turns itself and the renderer off, so Shift keeps its
			// 0.2 over the next 30 frames.
			controller.opacity = 0f;
			EngineLoop.Frames(30);
			Assert.False(scroll.enabled);
			Assert.False(renderer.enabled);
			Assert.Equal(0.2f, renderer.material.GetFloat("Shift"), 3);
		}

		[Fact]
		public void SpriteBounceRestartsFromItsOriginalScaleWhenShownAgain()
		{
			Start();
			var controller = new GameObject("opacity").AddComponent<PPOpacityController>();
			var go = new GameObject("chest");
			var sprite = Sprite(go, controller);
			go.AddComponent<SpriteBounce>();
			// One frame lets SpriteBounce start while the sprite is still at scale 1, the scale it
			// later restores.
			EngineLoop.Frame();

			// Hiding leaves a changed scale as it is, and showing again resets it to Vector2.one.
			// Both happen inside the opacity setter.
			sprite.scale = new Vector2(1.5f, 1.5f);
			controller.opacity = 0f;
			Assert.Equal(new Vector2(1.5f, 1.5f), sprite.scale);
			controller.opacity = 1f;
			Assert.Equal(Vector2.one, sprite.scale);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void StretchBackgroundCoversTheCameraOnlyAlongTheChosenAxes()
		{
			var camera = Start();
			camera.orthographicSize = 500f;
			var go = new GameObject("background");
			var background = go.AddComponent<PPBackground>();
			background.size = new Vector2(10f, 20f);
			var stretch = go.AddComponent<StretchBackground>();
			stretch.background = background;
			// Only the width follows the camera.
			stretch.stretchVertically = false;

			EngineLoop.Frame();
			// Orthographic size 500 makes the view 1000 units tall, and at the 1.6 aspect of
			// 1280x800 it is 1600 wide. The expected width is that plus 4, i.e. 1604, while the
			// height keeps the background's own 20.
			Assert.Equal(new Vector2(2f * 500f * 1.6f + 4f, 20f), background.backgroundSize);
		}

		[Fact]
		public void SwfClipOpacityTintsTheClipWithTheTreesOpacity()
		{
			Start();
			var controller = new GameObject("opacity").AddComponent<PPOpacityController>();
			var go = new GameObject("hero");
			var clip = go.AddComponent<SwfClip>();
			clip.tint = new Color(1f, 0f, 0f, 1f);
			var clipOpacity = go.AddComponent<SwfClipOpacity>();
			clipOpacity.opacityController = controller;
			EngineLoop.Frame();

			// The alpha is the tint's own 1 × the tree's 0.5 × the component's 0.5 = 0.25, and the
			// red colour is kept.
			controller.opacity = 0.5f;
			clipOpacity.opacity = 0.5f;
			Assert.Equal(new Color(1f, 0f, 0f, 0.25f), clip.tint);
		}

		[Fact]
		public void UnitSpriteScalerFitsEachAnimationIntoItsBounds()
		{
			Start();
			var go = new GameObject("unit");
			var sprite = Sprite(go);
			var scaler = go.AddComponent<UnitSpriteScaler>();
			// A 16x16 box whose centre is (8, 0).
			scaler.bounds = new Rect(0f, -8f, 16f, 16f);

			EngineLoop.Frame();
			// The 32-unit walk quad must shrink by 0.5 to fit 16 units, and the offset moves it to
			// the box centre: x 0 + 8 and y −8 + 8.
			Assert.Equal(new Vector2(0.5f, 0.5f), sprite.scale);
			Assert.Equal(new Vector2(8f, 0f), sprite.offset);

			// The hit animation is 16 units across, so it fits at scale 1 with the same offset.
			// The refit happens inside Play, with no frame needed.
			sprite.Play("hit");
			Assert.Equal(Vector2.one, sprite.scale);
			Assert.Equal(new Vector2(8f, 0f), sprite.offset);
		}

		[Fact]
		public void UnitSwfScalerFitsTheClipWithItsSkinsScaleAndRefitsOnANewClip()
		{
			Start();
			// The prefab supplies the Body child with its MeshFilter and SwfClip.
			var unit = Object.Instantiate(Resources.Load<GameObject>("EngineComponents/SwfUnit"));
			var body = unit.transform.Find("Body");
			body.GetComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, new Vector3(200f, 100f, 0f)) };

			// The first fit of the 200x100 mesh bounds gives scale 0.25 and puts Body at x 12.5.
			EngineLoop.Frame();
			Assert.Equal(new Vector3(0.25f, 0.25f, 1f), body.localScale);
			Assert.Equal(12.5f, body.position.x, 3);

			var other = ScriptableObject.CreateInstance<SwfClipAsset>();
			other.name = "peasant.idle";
			// Swapping the clip asset makes the scaler refit on the next frame. Scale and x both
			// double, with x staying 50 times the scale.
			body.GetComponent<SwfClip>().clip = other;
			EngineLoop.Frame();
			Assert.Equal(new Vector3(0.5f, 0.5f, 1f), body.localScale);
			Assert.Equal(25f, body.position.x, 3);
		}

		[Fact]
		public void TextInputTakesTypedTextOnceATouchFocusesIt()
		{
			Start();
			var input = new GameObject("name").AddComponent<TextInput>();
			input.touchArea = new Rect(-100f, -15f, 200f, 30f);
			var states = new List<TextInputState>();
			var done = new List<bool>();
			int changes = 0;
			input.onStateChanged.AddListener(i => states.Add(i.state));
			input.onTextChanged.AddListener(i => changes++);
			input.onDone.AddListener((i, ok) => done.Add(ok));
			EngineLoop.Frame();

			// Text fed before the input has focus is not taken: the tap that focuses it leaves the
			// text empty.
			Input.FeedString("x");
			// The point (50, 0) lies inside touchArea, which spans x −100..100 and y −15..15.
			TestScene.Tap(TestScene.Screen(50f, 0f));
			Assert.Equal(TextInputState.Focused, input.state);
			Assert.Equal("", input.text.ToString());

			// The backspace removes the first b and the last character puts it back, giving Bob.
			// The four characters fed in one frame raise onTextChanged only once.
			Input.FeedString("Bob\bb");
			EngineLoop.Frame();
			Assert.Equal("Bob", input.text.ToString());
			Assert.Equal(1, changes);

			// The newline ends editing with ok = true and returns the state to Normal, and the z
			// after it is not added.
			Input.FeedString("\nz");
			EngineLoop.Frame();
			Assert.Equal(new[] { true }, done);
			Assert.Equal(new[] { TextInputState.Focused, TextInputState.Normal }, states);
			Assert.Equal("Bob", input.text.ToString());
		}

		[Fact]
		public void TextInputEndsEditingWhenATouchBeginsOutsideIt()
		{
			Start();
			var input = new GameObject("name").AddComponent<TextInput>();
			input.touchArea = new Rect(-100f, -15f, 200f, 30f);
			var done = new List<bool>();
			input.onDone.AddListener((i, ok) => done.Add(ok));
			input.SetFocused(true);

			// (0, 100) lies above touchArea's y range of −15..15, so this touch ends editing with
			// ok = false.
			TestScene.Tap(TestScene.Screen(0f, 100f));
			Assert.Equal(new[] { false }, done);
			Assert.Equal(TextInputState.Normal, input.state);
		}

		[Fact]
		public void DisabledTextInputIgnoresTouches()
		{
			Start();
			var input = new GameObject("name").AddComponent<TextInput>();
			input.touchArea = new Rect(-100f, -15f, 200f, 30f);
			input.isEnabled = false;
			// This frame turns isEnabled = false into the Disabled state, and the tap inside the
			// area then leaves that state unchanged.
			EngineLoop.Frame();

			TestScene.Tap(TestScene.Screen(0f, 0f));
			Assert.Equal(TextInputState.Disabled, input.state);
		}

		[Fact]
		public void TextInputControlShowsAPlaceholderABlinkingCaretAndKeepsToMaxLength()
		{
			Start();
			var go = new GameObject("name");
			var label = Label(go);
			// The gray set here is the colour the label returns to once focus is lost.
			label.textMesh.color = Color.gray;
			var input = go.AddComponent<TextInput>();
			var control = go.AddComponent<TextInputControl>();
			control.maxLength = 3;
			control.emptyPlaceholder = "Name";
			control.focusedColor = Color.yellow;
			// While the input is empty and unfocused, the label shows the placeholder.
			EngineLoop.Frame();
			Assert.Equal("Name", label.text);

			input.SetFocused(true);
			// maxLength 3 cuts Alice to Ali. While focused, the label appends a caret and takes
			// focusedColor.
			Input.FeedString("Alice");
			EngineLoop.Frame();
			Assert.Equal("Ali", control.text);
			Assert.Equal("Ali|", label.text);
			Assert.Equal(Color.yellow, label.color);
			// Fifteen frames later the caret blinks off: it stays in the text but is wrapped in a
			// fully transparent colour tag.
			EngineLoop.Frames(15);
			Assert.Equal("Ali<color=#00000000>|</color>", label.text);

			// Losing focus drops the caret and restores the gray at once.
			input.SetFocused(false);
			Assert.Equal("Ali", label.text);
			Assert.Equal(Color.gray, label.color);
		}

		[Fact]
		public void TooltipFadesInFlippedAwayFromTheScreenEdge()
		{
			Start();
			// x 630 is 10 units short of the right edge of the 1280-wide view centred at 0, and
			// this makes the tooltip flip.
			var tooltip = Object.Instantiate(Resources.Load<Tooltip>("EngineComponents/Tooltip"), new Vector3(630f, 0f, 0f), Quaternion.identity);
			tooltip.text = "A strong blow";
			var controller = tooltip.GetComponent<PPOpacityController>();
			var text = tooltip.transform.Find("Text");

			// After one frame the text is in place but the tooltip is still at opacity 0.
			EngineLoop.Frame();
			Assert.Equal("A strong blow", text.GetComponent<PPTextMesh>().text);
			Assert.Equal(0f, controller.opacity);

			// Twelve frames later the fade-in is done, the sprite is mirrored on x, and the text
			// sits at (−10, 5).
			EngineLoop.Frames(12);
			Assert.True(tooltip.isVisible);
			Assert.Equal(1f, controller.opacity);
			Assert.Equal(new Vector2(-1f, 1f), tooltip.GetComponent<PPSprite>().scale);
			Assert.Equal(new Vector3(-10f, 5f, 0f), text.localPosition);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void ClosingATooltipFadesItOutThenDestroysIt()
		{
			Start();
			var tooltip = Object.Instantiate(Resources.Load<Tooltip>("EngineComponents/Tooltip"));
			tooltip.text = "A strong blow";
			EngineLoop.Frames(5);

			tooltip.Close();
			EngineLoop.Frame();
			// Unity's bool conversion of an object turns false once it is destroyed. So this
			// checks that the tooltip still exists while it fades out, and the 12 later frames
			// finish the fade and destroy it.
			Assert.True(tooltip);
			Assert.False(tooltip.isVisible);
			EngineLoop.Frames(12);
			Assert.False(tooltip);
		}

		[Fact]
		public void TimerGroupWritesTheTimeAndLaysTheGroupOutAgain()
		{
			Start();
			var group = new GameObject("timer");
			var layout = group.AddComponent<PPAutoHorizontalLayout>();
			var icon = new GameObject("icon");
			icon.transform.parent = group.transform;
			Sprite(icon);
			var labelObject = new GameObject("label");
			labelObject.transform.parent = group.transform;
			var label = Label(labelObject);
			var timer = group.AddComponent<TimerGroup>();
			timer.label = label;
			EngineLoop.Frame();

			// 3725 seconds is 1 hour, 2 minutes and 5 seconds, and the label shows only the hours
			// and minutes.
			timer.Set(3725);
			Assert.Equal("1h 2m", label.text);
			var width = labelObject.GetComponent<Renderer>().bounds.size.x;
			// Setting the time lays the group out again around its centre. The 32-unit icon and
			// the label's measured width span 32 + width, so the row starts half of that left of 0
			// and the icon's centre lies 16 further right.
			Assert.Equal(-(32f + width) / 2f + 16f, icon.transform.position.x, 3);
		}

		[Fact]
		public void TrackingValueRanksRealSourcesAboveOrganicAndRoundTripsThroughJson()
		{
			// Implicit conversions turn parsed JSON into a TrackingValue, either an object with v
			// and p or a bare string.
			TrackingValue campaign = JValue.FromJson("{\"v\":\" google \",\"p\":5}");
			TrackingValue organic = JValue.FromJson("\"Organic\"");
			// Spaces around the value are trimmed, and ToJson writes the trimmed form back while
			// keeping p.
			Assert.Equal("google", (string)campaign);
			// The campaign value with p 5 ranks 305, above the organic value's 201.
			Assert.Equal(305, campaign.GetPriority());
			Assert.Equal(201, organic.GetPriority());
			Assert.Equal("{\"v\":\"google\",\"p\":5}", ((JValue)campaign).ToJson());
			Assert.Equal("\"Organic\"", ((JValue)organic).ToJson());
		}

		static GameObject Form()
		{
			var form = Object.Instantiate(Resources.Load<GameObject>("EngineComponents/Form"));
			// One frame lets the form's components start before a test taps into it.
			EngineLoop.Frame();
			return form;
		}

		[Fact]
		public void UGuiFieldTakesTypingAfterATapOnIt()
		{
			Start();
			var form = Form();
			var email = form.transform.Find("Email").GetComponent<InputField>();

			// The tap at (90, 10) lands on the Email field, which becomes the EventSystem's
			// selection and takes the fed text.
			TestScene.Tap(TestScene.Screen(90f, 10f));
			Assert.Equal(email.gameObject, EventSystem.current.currentSelectedGameObject);
			Input.FeedString("me@x.org");
			EngineLoop.Frame();
			Assert.Equal("me@x.org", email.text);
			Assert.Equal("", form.transform.Find("Name").GetComponent<InputField>().text);
		}

		[Fact]
		public void UGuiCanvasFollowsPPOpacityAndTakesNoTapsWhenHidden()
		{
			Start();
			var controller = new GameObject("popup").AddComponent<PPOpacityController>();
			var form = Form();
			// Once registered, the canvas support has its CanvasGroup alpha set inside the
			// controller's opacity setter.
			controller.Register(form.GetComponent<UGuiCanvasSupport>());

			controller.opacity = 0.5f;
			Assert.Equal(0.5f, form.GetComponent<CanvasGroup>().alpha);
			// At opacity 0 the tap selects nothing, so the typed text never reaches Email.
			controller.opacity = 0f;
			TestScene.Tap(TestScene.Screen(0f, 0f));
			Input.FeedString("me");
			EngineLoop.Frame();
			Assert.Equal("", form.transform.Find("Email").GetComponent<InputField>().text);
		}

		[Fact]
		public void UGuiTapsUnderAPPTouchLayerDoNotReachTheCanvas()
		{
			Start();
			var form = Form();
			var popup = new GameObject("popup").AddComponent<TouchLayerArea>();
			// The TouchLayerArea covers −50..50 on both axes. A tap at (0, 0) inside it selects
			// nothing, while one at (90, 0) outside it reaches Email.
			popup.area = new Rect(-50f, -50f, 100f, 100f);

			TestScene.Tap(TestScene.Screen(0f, 0f));
			Assert.Null(EventSystem.current.currentSelectedGameObject);
			TestScene.Tap(TestScene.Screen(90f, 0f));
			Assert.Equal("Email", EventSystem.current.currentSelectedGameObject.name);
		}

		[Fact]
		public void UGuiTabMovesToTheFieldBelowAndWrapsAroundFromTheLast()
		{
			Start();
			var form = Form();
			var name = form.transform.Find("Name").GetComponent<InputField>();
			var email = form.transform.Find("Email").GetComponent<InputField>();
			// The tap at (0, 50) selects the Name field.
			TestScene.Tap(TestScene.Screen(0f, 50f));

			// Tab is held for one frame and released before typing, so only one move happens and
			// the b goes to Email.
			Input.FeedKey(KeyCode.Tab, true);
			EngineLoop.Frame();
			Input.FeedKey(KeyCode.Tab, false);
			Input.FeedString("b");
			EngineLoop.Frame();
			Assert.Equal(email.gameObject, EventSystem.current.currentSelectedGameObject);
			Assert.Equal("b", email.text);
			Assert.Equal("", name.text);

			// Tab from the last field wraps back to Name.
			Input.FeedKey(KeyCode.Tab, true);
			EngineLoop.Frame();
			Assert.Equal(name.gameObject, EventSystem.current.currentSelectedGameObject);
		}
	}
}
