/*
 * Asset pairing an AudioClip with a sound alias. Play forwards to PPSoundManager only when the
 * asset is enabled and has a clip, while RequestSound looks the sound up by alias.
 */
using UnityEngine;

public class PPAudioClipAlias : ScriptableObject
{
	public AudioClip Sound;
	[PPSoundAlias]
	public string SoundAlias;
	public bool IsEnabled = true;
	public float Volume = 1f;

	public void Play()
	{
		if (!IsEnabled) {
			return;
		}
		var sound = GetSound ();
		if (sound != null) {
			PPSoundManager.current.PlaySound (this);
		}
	}

	public PPSound RequestSound()
	{
		return PPSoundManager.current.RequestSound (SoundAlias);
	}

	public AudioClip GetSound()
	{
		if (!IsEnabled) {
			return null;
		}
		if (Sound != null) {
			return Sound;
		}
		return null;
	}
}
