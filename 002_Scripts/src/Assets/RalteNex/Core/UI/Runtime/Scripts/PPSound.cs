/*
 * Data records for a sound entry and for the clip data and WWW loader it points to.
 */
using UnityEngine;

public class PPSound
{
	internal string id;
	internal PPSoundClip clip;
	internal int refCount;
	internal float volume = 1f;
}

internal class PPSoundClip
{
	internal string path;
	internal AudioClip audio;
	internal int refCount;
	internal WWW loader;
}
