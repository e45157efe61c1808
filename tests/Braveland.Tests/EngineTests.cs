/*
 * Plays the Test bundle's walk animation on a bare PPSprite and follows its frame index, its mesh
 * and its named frame events through the player loop.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class EngineTests
	{
		[Fact]
		public void SpritePlaysItsAnimationAcrossFrames()
		{
			TestEngine.Start();
			var go = new GameObject("hero");
			var sprite = go.AddComponent<PPSprite>();
			sprite.spriteBundle = PPSpriteBundle.Load("Test");
			sprite.startSprite = "walk";
			var events = new List<string>();

			// The first frame builds the 32-unit quad centred on the object. The step listener is
			// added after that frame and still hears the step on frame 1.
			EngineLoop.Frame();
			sprite.Event("step", (name, s) => events.Add(name));
			Assert.Equal(0, sprite.currentFrame);
			var mesh = go.GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(new Vector3(-16, -16, 0), mesh.vertices[0]);

			EngineLoop.Frames(3);
			Assert.Equal(1, sprite.currentFrame);
			Assert.Equal(new[] { "step" }, events);

			// Six more frames wrap the animation back to frame 0.
			EngineLoop.Frames(6);
			Assert.Equal(0, sprite.currentFrame);
			Assert.Empty(EngineLoop.Errors);
		}
	}
}
