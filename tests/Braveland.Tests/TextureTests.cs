/*
 * Tests texture and material lifetimes. PPTextureManager hands out one texture per path and counts
 * a handle per request. A texture released to zero unloads once the batch moves on, or at once if
 * its unload was required. Atlas materials are shared until the last release, and a texture bundle
 * picks the @2x texture on a large screen.
 */
using UnityEngine;
using Xunit;

namespace Braveland.Tests
{
	public class TextureTests
	{
		[Fact]
		public void TextureManagerSharesTexturesAndUnloadsTheUnusedOnes()
		{
			TestEngine.Start();
			var textures = PPTextureManager.current;
			object a, b;
			var first = textures.RequestTexture("Backgrounds/Lobby", PPTextureStorage.Resource, null, out a);
			// Two requests for the same path give the same texture but separate handles, each of
			// which must be released.
			Assert.Same(first, textures.RequestTexture("Backgrounds/Lobby", PPTextureStorage.Resource, null, out b));
			Assert.Equal(PPTextureState.Loaded, textures.GetTextureState(a));

			textures.ReleaseTexture(a, false, null);
			textures.ReleaseTexture(b, false, null);
			textures.UnloadUnusedTextures();
			// Both handles are released, yet the texture stays while the batch is unchanged; only
			// after IncrementBatch does UnloadUnusedTextures drop it.
			Assert.True(textures.IsRequested("Backgrounds/Lobby"));

			textures.IncrementBatch();
			textures.UnloadUnusedTextures();
			Assert.False(textures.IsRequested("Backgrounds/Lobby"));
		}

		[Fact]
		public void MaterialIsSharedUntilItsLastRelease()
		{
			TestEngine.Start();
			var atlas = PPSpriteAtlas.Load("TestAtlas");
			var material = atlas.AcquireMaterial();
			Assert.Same(material, atlas.AcquireMaterial());
			Assert.Equal("SpriteBundles/Atlases/TestAtlas", material.material.mainTexture.name);

			material.Release();
			Assert.NotNull(material.material);
			var unityMaterial = material.material;
			material.Release();
			Assert.Null(material.material);
			// Two acquires need two releases; after the last one the Unity material is destroyed,
			// which makes it compare false, and the next acquire builds a new wrapper.
			Assert.False(unityMaterial);
			Assert.NotSame(material, atlas.AcquireMaterial());
		}

		[Fact]
		public void TextureBundleTakesTheTextureOfThePlatformTags()
		{
			TestEngine.Start();
			var material = Resources.Load<PPTextureBundle>("Textures/Backdrop").AcquireMaterial();
			Assert.Equal("Backgrounds/Backdrop", material.material.mainTexture.name);

			// A second Start opens a new session, so the bundle is chosen again, now for the
			// 2732×2048 screen.
			var settings = TestEngine.Start();
			settings.ScreenWidth = 2732;
			settings.ScreenHeight = 2048;
			material = Resources.Load<PPTextureBundle>("Textures/Backdrop").AcquireMaterial();
			Assert.Equal("Backgrounds/Backdrop@2x", material.material.mainTexture.name);
		}

		// Rules

		[Fact]
		public void TextureReleasedToZeroAndRequiredToUnloadIsUnloaded()
		{
			TestEngine.Start();
			var textures = PPTextureManager.current;
			object handle;
			textures.RequestTexture("Backgrounds/Lobby", PPTextureStorage.Resource, null, out handle);
			// Once an unload is required, releasing the last handle unloads the texture
			// immediately, without waiting for a batch step.
			textures.RequireTextureUnload("Backgrounds/Lobby");
			Assert.True(textures.IsRequested("Backgrounds/Lobby"));

			textures.ReleaseTexture(handle, false, null);
			Assert.False(textures.IsRequested("Backgrounds/Lobby"));
		}
	}
}
