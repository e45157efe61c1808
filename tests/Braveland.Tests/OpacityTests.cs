/*
 * Checks that opacity multiplies down a chain of controllers into a sprite's vertex alpha, and
 * that a product of zero turns the sprite's renderer off.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class OpacityTests
	{
		[Fact]
		public void OpacityControllerPushesParentTimesOwnOpacityDownTheTree()
		{
			TestEngine.Start();
			var window = new GameObject("Window").AddComponent<PPOpacityController>();
			window.opacity = 0.5f;
			var panel = new GameObject("Panel").AddComponent<PPOpacityController>();
			panel.opacityController = window;
			panel.opacity = 0.5f;
			var sprite = TestScene.Sprite("Test", "walk");
			sprite.opacityController = panel;
			EngineLoop.Frame();
			// The window's 0.5 times the panel's 0.5 is 0.25, and 0.25 of 255 gives alpha 64.
			Assert.Equal(64, sprite.GetComponent<MeshFilter>().sharedMesh.colors32[0].a);

			window.opacity = 0;
			// No frame runs after these assignments, so the change reaches the sprite at once.
			// With the window back at 1 the product is 0.5, which gives alpha 128.
			Assert.False(sprite.GetComponent<MeshRenderer>().enabled);
			window.opacity = 1;
			Assert.True(sprite.GetComponent<MeshRenderer>().enabled);
			Assert.Equal(128, sprite.GetComponent<MeshFilter>().sharedMesh.colors32[0].a);
		}
	}
}
