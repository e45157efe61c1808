/*
 * Asset listing a creature's named SWF clips, loaded by name from Resources under CreatureSwf/;
 * FindClipAsset returns the first matching entry, or null.
 */
using System;
using System.Collections.Generic;
using FTRuntime;
using UnityEngine;

public class CreatureSwf : ScriptableObject
{
	public const string ResourcePath = "CreatureSwf/";

	public List<ClipAssetInfo> clips = new List<ClipAssetInfo>();

	public static CreatureSwf Find(string name)
	{
		// Empty names return null without a Resources lookup.
		return string.IsNullOrEmpty(name) ? null : Resources.Load<CreatureSwf>(ResourcePath + name);
	}

	public ClipAssetInfo FindClipAsset(string animation)
	{
		for (int i = 0; i < clips.Count; i++)
		{
			if (clips[i].name == animation)
			{
				return clips[i];
			}
		}
		return null;
	}
}

[Serializable]
public class ClipAssetInfo
{
	public string name;

	public SwfClipAsset asset;

	public SwfClipController.LoopModes loopMode;
}
