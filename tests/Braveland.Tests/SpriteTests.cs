/*
 * Checks PPSprite on meshes built from sprite bundles. The tests cover the order of events and
 * finish cookies, slot handlers following a slot each frame, mesh layouts for split, plain and
 * nine-slice frames, pushing and popping materials, atlas choice by platform tags and screen size,
 * and what an unknown animation or a preload leaves behind.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class SpriteTests
	{
		[Fact]
		public void SpriteFiresStartedStoppedAndFinishedEvents()
		{
			TestEngine.Start();
			var sprite = TestScene.Sprite("Test", null);
			var events = new List<string>();
			sprite.Play("walk");
			// The handlers are added after Play and still get walk's started event, because events
			// fire during the frame that follows.
			sprite.Event(PPSprite.StartedEvent, (n, s) => events.Add("walk" + n));
			sprite.Event(PPSprite.StoppedEvent, (n, s) => events.Add("walk" + n));
			EngineLoop.Frame();

			// Playing hit stops walk. Hit finishes within five frames, which also completes the
			// cookie taken for it.
			sprite.Play("hit");
			sprite.Event(PPSprite.FinishedEvent, (n, s) => events.Add("hit" + n));
			var cookie = sprite.GetCookie();
			EngineLoop.Frames(5);

			Assert.Equal(new[] { "walk@started", "walk@stopped", "hit@finished" }, events);
			Assert.True(cookie.isFinished);
		}

		[Fact]
		public void SlotHandlerFollowsTheSlotFromFrameToFrame()
		{
			TestEngine.Start();
			var sprite = TestScene.Sprite("Parts", "swing");
			sprite.startScale = new Vector2(2, 1);
			var seen = new List<(PPSpriteSlotEventType, Vector2)>();
			EngineLoop.Frame();
			// The handler is called once at once with a Started event for the slot's current
			// position, then with Normal events as the frames advance. Both positions reflect the
			// 2 by 1 start scale.
			sprite.SlotHandler("hand", (string n, PPSprite s, ref PPSpriteSlotEventData d) => seen.Add((d.type, d.position)));
			Assert.Equal(new[] { (PPSpriteSlotEventType.Started, new Vector2(20, 20)) }, seen);

			EngineLoop.Frames(3);
			Assert.Equal((PPSpriteSlotEventType.Normal, new Vector2(60, 20)), seen[seen.Count - 1]);
		}

		[Fact]
		public void SpriteGoesFromASplitSpriteToAPlainQuad()
		{
			TestEngine.Start();
			var sprite = TestScene.Sprite("Parts", "parts");
			EngineLoop.Frame();
			// The first frame of parts is split, with its first vertex at (-16, -16). Frame 1 is a
			// plain quad whose first vertex is at (-8, -8), and switching between them logs no
			// error.
			Assert.Equal(new Vector3(-16, -16, 0), sprite.GetComponent<MeshFilter>().sharedMesh.vertices[0]);

			EngineLoop.Frames(3);
			Assert.Equal(1, sprite.currentFrame);
			Assert.Equal(new Vector3(-8, -8, 0), sprite.GetComponent<MeshFilter>().sharedMesh.vertices[0]);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void SpriteHiddenAndShownAgainPlaysOnToItsNextFrame()
		{
			TestEngine.Start();
			var sprite = TestScene.Sprite("Parts", "parts");
			EngineLoop.Frame();
			sprite.gameObject.SetActive(false);
			// Turning the object off and on again does not restart the animation; it still reaches
			// frame 1 on schedule.
			sprite.gameObject.SetActive(true);

			EngineLoop.Frames(3);
			Assert.Equal(new Vector3(-8, -8, 0), sprite.GetComponent<MeshFilter>().sharedMesh.vertices[0]);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void NineSliceSpriteStretchesOnlyItsMiddle()
		{
			TestEngine.Start();
			var panel = TestScene.Sprite("UI", "panel");
			panel.startScale = new Vector2(2, 1);
			EngineLoop.Frame();

			var vertices = panel.GetComponent<MeshFilter>().sharedMesh.vertices;
			// A nine-slice frame is a 4 by 4 grid of 16 vertices. Scaled by 2 by 1 it spans 256 by
			// 128, and each border stays 24 units wide: -128 to -104 and 104 to 128 across, -64 to
			// -40 and 40 to 64 down. Only the middle stretches.
			Assert.Equal(16, vertices.Length);
			Assert.Equal(new[] { -128f, -104f, 104f, 128f }, new[] { vertices[0].x, vertices[1].x, vertices[2].x, vertices[3].x });
			Assert.Equal(new[] { -64f, -40f, 40f, 64f }, new[] { vertices[0].y, vertices[4].y, vertices[8].y, vertices[12].y });
		}

		[Fact]
		public void PoppedMaterialGivesBackTheAtlasMaterial()
		{
			TestEngine.Start();
			var sprite = TestScene.Sprite("Test", "walk");
			EngineLoop.Frame();
			var renderer = sprite.GetComponent<MeshRenderer>();
			var atlasShader = renderer.sharedMaterial.shader;

			sprite.PushMaterial(new Material(Shader.Find("RalteNex/Sprite Grayscale")), false);
			Assert.Equal("RalteNex/Sprite Grayscale", renderer.sharedMaterial.shader.name);
			// The pushed material is given the sprite's atlas texture.
			Assert.Equal("SpriteBundles/Atlases/TestAtlas", renderer.sharedMaterial.mainTexture.name);

			sprite.PopMaterial();
			// Popping the material restores the atlas material's own shader.
			Assert.Same(atlasShader, renderer.sharedMaterial.shader);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void BundleTakesTheAtlasOfThePlatformTags()
		{
			TestEngine.Start();
			var sprite = TestScene.Sprite("Tagged", "icon");
			EngineLoop.Frame();
			var material = sprite.GetComponent<MeshRenderer>().sharedMaterial;
			Assert.Equal("RalteNex/Sprite Alpha R", material.shader.name);
			Assert.Equal("SpriteBundles/Atlases/TaggedDefault", material.mainTexture.name);
			// On the default screen the Tagged bundle uses the Alpha R shader, with the alpha in a
			// separate texture from the Atlases_Alpha folder.
			Assert.Equal("SpriteBundles/Atlases_Alpha/TaggedDefault", material.GetTexture("_AlphaTex").name);

			// A second Start resets the engine. A 2048 by 1536 screen makes the bundle pick its
			// Retina atlas.
			var settings = TestEngine.Start();
			settings.ScreenWidth = 2048;
			settings.ScreenHeight = 1536;
			PPSpriteAnimation icon;
			Assert.True(PPSpriteBundle.Load("Tagged").FindAnimation("icon", out icon));
			Assert.Equal("TaggedRetina", icon.atlas.name);
		}

		// Rules

		[Fact]
		public void UnknownAnimationClearsTheSprite()
		{
			TestEngine.Start();
			var sprite = TestScene.Sprite("Test", "walk");
			EngineLoop.Frame();

			// Play returns false for an animation the bundle lacks. After the next frame the
			// sprite has no animation, mesh or material.
			Assert.False(sprite.Play("run"));
			EngineLoop.Frame();
			Assert.Null(sprite.currentAnimation);
			Assert.Null(sprite.GetComponent<MeshFilter>().sharedMesh);
			Assert.Null(sprite.GetComponent<MeshRenderer>().sharedMaterial);
		}

		[Fact]
		public void BundlePreloadSkipsHoverAtlases()
		{
			TestEngine.Start();
			Assert.True(PPSpriteBundle.Load("Tagged").Preload());
			Assert.True(PPTextureManager.current.IsRequested("SpriteBundles/Atlases/TaggedDefault"));
			// Preload requests the default atlas but not the hover one.
			Assert.False(PPTextureManager.current.IsRequested("SpriteBundles/Atlases/TaggedHover"));
		}
	}
}
