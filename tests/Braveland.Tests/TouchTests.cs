/*
 * Checks how touch input is routed among stacked touch layers. Each test starts the engine and a
 * camera, creates layers through the current touch manager, feeds raw touches or keys, steps
 * frames, then asserts on the layers' touch lists and cancel flags. The results show that a layer
 * created with a smaller number is tried before one with a larger number. A layer's area and
 * cancel delegates decide which screen points it claims or cancels on.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class TouchTests
	{
		[Fact]
		public void TouchGoesToTheTopLayerWhoseAreaHoldsIt()
		{
			TestEngine.Start();
			TestScene.Camera();
			var lower = PPTouchManager.current.CreateLayer(20);
			var upper = PPTouchManager.current.CreateLayer(10);
			// Limits the upper layer to negative x, so the touch at x = -100 stays there while the
			// one at x = 100 falls through to the layer created with 20.
			upper.AreaCheckDelegate = p => p.x < 0;
			Input.FeedTouch(1, TestScene.Screen(-100, 50), TouchPhase.Began);
			Input.FeedTouch(2, TestScene.Screen(100, 50), TouchPhase.Began);
			EngineLoop.Frame();
			Assert.Equal(new Vector2(-100, 50), Assert.Single(upper.Touches).Position);
			Assert.Equal(new Vector2(100, 50), Assert.Single(lower.Touches).Position);

			Input.FeedTouch(1, TestScene.Screen(-80, 60), TouchPhase.Moved);
			EngineLoop.Frame();
			var touch = Assert.Single(upper.Touches);
			Assert.Equal(PPTouchState.Moved, touch.State);
			Assert.Equal(new Vector2(-80, 60), touch.Position);
			// Origin keeps the Began point (-100, 50) while Position follows the move to (-80,
			// 60).
			Assert.Equal(new Vector2(-100, 50), touch.Origin);

			Input.FeedTouch(1, TestScene.Screen(-80, 60), TouchPhase.Ended);
			EngineLoop.Frame();
			// An ended touch stays listed with state Ended for the frame it ends in and is dropped
			// only on the next frame.
			Assert.Equal(PPTouchState.Ended, touch.State);
			EngineLoop.Frame();
			Assert.Empty(upper.Touches);
		}

		// Rules

		[Fact]
		public void TouchOutsideEveryLayerAreaReachesTheGroundLayer()
		{
			TestEngine.Start();
			TestScene.Camera();
			PPTouchManager.current.CreateLayer(10).AreaCheckDelegate = p => p.x < 0;
			PPTouchManager.current.CreateLayer(20).AreaCheckDelegate = p => p.y > 0;
			// Neither area holds (100, -50): x is not below 0 and y is not above 0, so only the
			// ground layer receives it.
			Input.FeedTouch(1, TestScene.Screen(100, -50), TouchPhase.Began);
			EngineLoop.Frame();
			Assert.Equal(new Vector2(100, -50), Assert.Single(PPTouchManager.current.groundLayer.Touches).Position);
		}

		[Fact]
		public void EscapeCancelsOnlyTheTopLayerThatTakesCancel()
		{
			TestEngine.Start();
			TestScene.Camera();
			var lower = PPTouchManager.current.CreateLayer(30);
			var middle = PPTouchManager.current.CreateLayer(20);
			// The top layer refuses cancel, so Escape skips it and stops at the layer created with
			// 20, leaving the one created with 30 uncanceled.
			PPTouchManager.current.CreateLayer(10).ReceiveCancel = false;
			Input.FeedKey(KeyCode.Escape, false);
			EngineLoop.Frame();
			Assert.True(middle.Canceled);
			Assert.False(lower.Canceled);
		}

		[Fact]
		public void TapThatTheLayersCancelCheckTakesCancelsTheLayer()
		{
			TestEngine.Start();
			TestScene.Camera();
			var popup = PPTouchManager.current.CreateLayer(10);
			// Only taps right of x = 200 cancel this layer, so the tap at (0, 0) leaves it alone.
			popup.CancelCheckDelegate = p => p.x > 200;
			TestScene.Tap(TestScene.Screen(0, 0));
			Assert.False(popup.Canceled);

			TestScene.Tap(TestScene.Screen(300, 0));
			Assert.True(popup.Canceled);
			// The canceled flag lasts a single frame and reads false again after the next one.
			EngineLoop.Frame();
			Assert.False(popup.Canceled);
		}

		[Fact]
		public void LayerReleasedUnderAFingerLeavesTheLayerThatReusesItUncanceled()
		{
			TestEngine.Start();
			TestScene.Camera();
			var popup = PPTouchManager.current.CreateLayer(10);
			popup.CancelCheckDelegate = p => true;
			Input.FeedTouch(1, TestScene.Screen(0, 0), TouchPhase.Began);
			EngineLoop.Frame();
			// The finger that began on the popup is still down when the popup is released and a
			// new layer with the same number takes its place. Lifting that finger must not cancel
			// the new layer, even though its cancel check accepts every point.
			PPTouchManager.ReleaseLayer(popup);
			var next = PPTouchManager.current.CreateLayer(10);
			next.CancelCheckDelegate = p => true;

			Input.FeedTouch(1, TestScene.Screen(0, 0), TouchPhase.Ended);
			EngineLoop.Frames(2);
			Assert.False(next.Canceled);
		}

		[Fact]
		public void ExclusiveRetainCancelsTheTouchForEveryoneElse()
		{
			TestEngine.Start();
			TestScene.Camera();
			var ground = PPTouchManager.current.groundLayer;
			Input.FeedTouch(1, TestScene.Screen(0, 0), TouchPhase.Began);
			EngineLoop.Frame();
			var touch = ground.Touches[0];
			var shared = touch.Retain();
			// An exclusive retain blocks further retains, which return null, and shows Canceled to
			// the earlier shared handle. Releasing it gives the shared handle back its Began
			// state.
			var exclusive = touch.RetainExclusive();

			Assert.Null(touch.Retain());
			Assert.Equal(PPTouchState.Canceled, shared.State);
			Assert.Equal(PPTouchState.Began, exclusive.State);
			exclusive.Release();
			Assert.Equal(PPTouchState.Began, shared.State);
		}
	}
}
