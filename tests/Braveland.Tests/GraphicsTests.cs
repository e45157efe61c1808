/*
 * Checks RalteNex rendering components on the bare engine: camera fitting and anchoring, the black
 * screen's fade, and cropped and maskable sprites' meshes and materials. Each test starts the
 * engine, builds its objects in code and reads the result after activation or a frame.
 */
using RalteNex;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class GraphicsTests
	{
		[Fact]
		public void GraphicsCoreFitsTheCamerasToTheScreenAndAnchorsFollow()
		{
			TestEngine.Start();
			// Both cameras start at 384; the plain one is fitted to 400, while the PPCamera stops
			// at its maxOrthographicSize of 300.
			var main = new GameObject("Main", typeof(Camera)).GetComponent<Camera>();
			main.orthographicSize = 384;
			var limited = new GameObject("Limited", typeof(PPCamera)).GetComponent<Camera>();
			limited.orthographicSize = 384;
			limited.depth = 1;
			limited.GetComponent<PPCamera>().maxOrthographicSize = 300;
			var corner = new GameObject("Corner");
			// The anchor is set up while the object is inactive and places it on activation,
			// moving x from 500 to 628 at the right edge.
			corner.SetActive(false);
			corner.transform.position = new Vector3(500, 300, 0);
			corner.AddComponent<PPAnchor>().horizontal = PPAnchorHorizontal.Right;

			corner.SetActive(true);
			Assert.Equal(400, main.orthographicSize);
			Assert.Equal(300, limited.orthographicSize);
			Assert.Equal(new Vector3(628, 300, 0), corner.transform.position);
		}

		[Fact]
		public void BlackScreenFadesInAndGoesAwayWhenHidden()
		{
			TestEngine.Start();
			var screen = PPBlackScreen.Create(false);
			var background = screen.GetComponentInChildren<PPBackground>();
			Assert.Equal(400, screen.GetComponentInChildren<Camera>().orthographicSize);
			Assert.Equal(new Vector2(1282, 802), background.size);

			// Fading in passes the middle by frame 5 and is full by frame 11. Hiding passes the
			// middle by frame 6, and by frame 14 the screen is destroyed, which Assert.False on
			// the Unity object checks.
			EngineLoop.Frames(5);
			Assert.InRange(background.opacity, 0.3f, 0.7f);
			EngineLoop.Frames(6);
			Assert.Equal(1, background.opacity);

			screen.Hide();
			EngineLoop.Frames(6);
			Assert.InRange(background.opacity, 0.3f, 0.7f);
			EngineLoop.Frames(8);
			Assert.False(screen);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void CroppedSpriteCutsItsQuadAndUVs()
		{
			TestEngine.Start();
			var sprite = new GameObject("Bar").AddComponent<PPCroppedSprite>();
			sprite.spriteBundle = PPSpriteBundle.Load("Test");
			sprite.startSprite = "walk";
			// RectOffset takes left, right, top, bottom, so 8 is cut from the left and 16 from the
			// bottom.
			sprite.crop = new RectOffset(8, 0, 0, 16);
			EngineLoop.Frame();

			var mesh = sprite.GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(new Vector3(-8, 0, 0), mesh.vertices[0]);
			Assert.Equal(new Vector3(16, 16, 0), mesh.vertices[2]);
			Assert.Equal(new Vector2(0.0625f, 0.125f), mesh.uv[0]);
		}

		[Fact]
		public void NewCroppedSpriteShowsItsCroppedPartAtCropOpacity()
		{
			TestEngine.Start();
			var sprite = new GameObject("Bar").AddComponent<CroppedSprite>();
			sprite.spriteBundle = PPSpriteBundle.Load("Test");
			sprite.startSprite = "walk";
			sprite.startCropOpacity = 0.5f;
			// The cropped part is drawn as extra vertices after the visible ones, 20 in all.
			sprite.SetCropFactors(new Padding(0, 0, 0, 0.25f));
			EngineLoop.Frame();

			var mesh = sprite.GetComponent<MeshFilter>().sharedMesh;
			Assert.Equal(20, mesh.vertexCount);
			Assert.Equal(-8, mesh.vertices[0].x);
			Assert.Equal(-16, mesh.vertices[8].x);
			Assert.Equal(255, mesh.colors32[0].a);
			// Half opacity becomes alpha 128, 0.5 × 255 = 127.5 rounded.
			Assert.Equal(128, mesh.colors32[8].a);
		}

		[Fact]
		public void MaskableSpriteHandsItsMaskableMaterialToTheCanvasRenderer()
		{
			TestEngine.Start();
			var go = new GameObject("Icon");
			go.SetActive(false);
			var sprite = go.AddComponent<PPMaskableSprite>();
			sprite.spriteBundle = PPSpriteBundle.Load("Test");
			sprite.startSprite = "hit";
			go.SetActive(true);

			var material = go.GetComponent<MeshRenderer>().material;
			Assert.Equal("RalteNex/Sprite Maskable Alpha R", material.shader.name);
			Assert.Equal("SpriteBundles/Atlases/TestAtlas", material.mainTexture.name);
			Assert.Equal(new Vector3(-8, -8, 0), go.GetComponent<MeshFilter>().sharedMesh.vertices[0]);

			var blank = new GameObject("Blank");
			blank.SetActive(false);
			var none = blank.AddComponent<PPMaskableSprite>();
			none.spriteBundle = sprite.spriteBundle;
			// A missing sprite name leaves the mesh filter with no mesh.
			none.SetSprite("missing");
			Assert.Null(blank.GetComponent<MeshFilter>().sharedMesh);
		}
	}
}
