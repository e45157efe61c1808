/*
 * Checks PPSoundManager, found on the PPSoundManager object. It covers finding sounds through its
 * list, playing them on a pool of AudioSource components that grows with overlapping sounds,
 * counting held clips, fading music in and out, keeping volumes in PlayerPrefs, and playing a clip
 * alias at the alias's own volume.
 */
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	public class SoundTests
	{
		static AudioSource[] Sources() { return GameObject.Find("PPSoundManager").GetComponents<AudioSource>(); }

		[Fact]
		public void SoundManagerReadsItsListAndPlaysOnAPoolOfSources()
		{
			TestEngine.Start();
			var sounds = PPSoundManager.current;
			var miss = sounds.RequestSound("ui_miss");
			// The first request starts loading the list. The test waits at most 5 frames for
			// loading to end, after which an id that is not in the list gives null.
			Assert.True(TestEngine.RunUntil(() => !sounds.isLoading, 5));
			Assert.Null(sounds.RequestSound("miss"));

			for (int i = 0; i < 6; i++)
				sounds.PlaySound(miss);
			// Six overlapping plays of one clip need six sources, so the pool grows by one for
			// each sound still playing.
			Assert.Equal(6, Sources().Length);
			Assert.All(Sources(), s => Assert.True(s.isPlaying && s.clip.name == "UI/miss"));
			// By 31 frames the clip has ended on every source.
			EngineLoop.Frames(31);
			Assert.All(Sources(), s => Assert.False(s.isPlaying));
		}

		[Fact]
		public void SoundIsLoadedWhileRequestedOrPreloaded()
		{
			TestEngine.Start();
			var sounds = PPSoundManager.current;
			EngineLoop.Frame();
			sounds.PreloadSound("ui_tap");
			var tap = sounds.RequestSound("ui_tap");
			// Requesting an id that is already held returns the same handle.
			Assert.Same(tap, sounds.RequestSound("ui_tap"));
			EngineLoop.Frame();
			Assert.Equal(1, sounds.loadedClips);

			sounds.ReleaseSound(tap);
			// The clip is unloaded only after two releases, one for each RequestSound call, so the
			// preload adds no hold beyond them.
			Assert.Equal(1, sounds.loadedClips);
			sounds.ReleaseSound(tap);
			Assert.Equal(0, sounds.loadedClips);
		}

		[Fact]
		public void MusicFadesInAndOut()
		{
			TestEngine.Start();
			var sounds = PPSoundManager.current;
			sounds.PlayMusic("Music/Battle", true);
			var music = System.Array.Find(Sources(), s => s.isPlaying);
			Assert.Equal("Battle", music.clip.name);
			EngineLoop.Frames(30);
			// About 30 frames in, the fade-in is near half volume, and it is full after 62 frames.
			Assert.InRange(music.volume, 0.4f, 0.55f);
			EngineLoop.Frames(32);
			Assert.Equal(1, music.volume);

			sounds.StopMusic();
			EngineLoop.Frames(30);
			Assert.InRange(music.volume, 0.45f, 0.55f);
			EngineLoop.Frames(32);
			// Once the fade-out ends, the source is stopped and its clip is cleared.
			Assert.False(music.isPlaying);
			Assert.Null(music.clip);
		}

		[Fact]
		public void VolumesAreKeptInPlayerPrefs()
		{
			var settings = TestEngine.Start();
			PPSoundManager.current.soundVolume = 0.25f;
			PPSoundManager.current.musicVolumePersistent = 0.5f;
			// The sound volume is written to PlayerPrefs at once, without a frame.
			Assert.Equal(0.25f, PlayerPrefs.GetFloat("SoundVolume"));

			// Restarting with the same settings reads the volumes back, and a sound played
			// afterwards takes the stored volume.
			EngineLoop.Start(settings);
			var sounds = PPSoundManager.current;
			Assert.Equal(0.5f, sounds.musicVolumePersistent);
			sounds.PlaySound(Resources.Load<AudioClip>("Sounds/UI/tap"));
			Assert.Equal(0.25f, System.Array.Find(Sources(), s => s.isPlaying).volume);
		}

		[Fact]
		public void ClipAliasPlaysAtItsOwnVolume()
		{
			TestEngine.Start();
			Resources.Load<PPAudioClipAlias>("Sounds/TestQuietClick").Play();
			var source = System.Array.Find(Sources(), s => s.isPlaying);
			Assert.Equal("tap", source.clip.name);
			Assert.Equal(0.5f, source.volume);
		}
	}
}
