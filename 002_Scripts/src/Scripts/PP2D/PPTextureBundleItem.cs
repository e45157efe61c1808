using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.Callbacks;
#endif

[Serializable]
public class PPTextureBundleItem 
{
	public bool isStreamingAsset;
	public string path;
	public string[] platformTags;
}
