using System.Collections.Generic;
using System;
using UnityEngine;

/// <summary>
/// Represents a compiled collection of sprite atlases.
/// </summary>
public class PPSpriteBundle : ScriptableObject
{
	public const string DefaultResourcePath = "SpriteBundles/";
	
	public PPSpriteAtlas[] atlases;
    public string[] atlasNames;
	
	[System.NonSerialized]
	Dictionary<string, Animation> animations;
	
	/// <summary>
	/// matches counts the engine platform tags carried by the source atlas. It decides which atlas
	/// wins when several define the same animation name.
	/// </summary>
	struct Animation
	{
		public int matches;
		public PPSpriteAnimation animation;
	}
	
	/// <summary>
	/// Loads a bundle from the Resources folder.
	/// </summary>
	/// <returns>The bundle, or null if the file was not found in the Resources folder.</returns>
	/// <param name="name">The name of the bundle, or its full path. Use a forward slash (/) to specify a subfolder.</param>
	public static PPSpriteBundle Load(string name)
	{
		return Resources.Load<PPSpriteBundle>(DefaultResourcePath + name);
	}
	
	/// <summary>
	/// Finds animation with the specified name.
	/// </summary>
	/// <returns><c>true</c>, if an animation was found, <c>false</c> otherwise.</returns>
	/// <param name="name">Name of the animation.</param>
	/// <param name="animation">Animation reference. Only valid if method returns true.</param>
	public bool FindAnimation(string name, out PPSpriteAnimation animation)
	{
		if(name == null) {
			animation = null;
			return false;
		}
		// The cache is built lazily; OnEnable, OnDisable and Reset set it back to null.
		if(animations == null)
			LoadAnimations();
		Animation a;
		if(!animations.TryGetValue(name, out a)) {
			animation = null;
			return false;
		}
		animation = a.animation;
		return true;
	}
	
	/// <summary>
	/// Preloads the atlas material for an animation, to allow direct instantiation of this animation.
	/// </summary>
	public bool PreloadAnimation(string name)
	{
		PPSpriteAnimation animation;
		if(!FindAnimation(name, out animation))
			return true;
		return animation.atlas.PreloadMaterial();
	}
	
	/// <summary>
	/// Preloads all the atlases required by animations in the bundle.
	/// </summary>
    public bool Preload()
    {
    	var loaded = true;
    	if(animations == null)
    		LoadAnimations();
		// Skip hover atlases
		foreach(var kv in animations) {
			var tags = kv.Value.animation.atlas.platformTags;
			if(tags != null && tags.Length > 0 && Array.IndexOf(tags, "hover") != -1)
				continue;
			// &= on bool always evaluates the right side, so every atlas is still preloaded after
			// one fails. A single failure makes the result false.
			loaded &= kv.Value.animation.atlas.PreloadMaterial();
		}
    	return loaded;
    }
    
	/// <summary>
	/// Determines whether preloading has been requested for all the animations in the bundle.
	/// </summary>
    public bool IsPreloadRequested()
    {
    	var loaded = true;
    	if(animations == null)
    		LoadAnimations();
		// Skip hover atlases
		foreach(var kv in animations) {
			var tags = kv.Value.animation.atlas.platformTags;
			if(tags != null && tags.Length > 0 && Array.IndexOf(tags, "hover") != -1)
				continue;
			loaded &= kv.Value.animation.atlas.IsPreloadRequested();
		}
    	return loaded;
    }

	/// <summary>
	/// Requires the atlases to be unloaded. Immediately if no other references exist.
	/// </summary>
    public void RequireUnload()
    {
    	if(animations == null)
    		LoadAnimations();
		foreach(var kv in animations) {
			kv.Value.animation.atlas.RequireUnload();
		}
    }

	/// <summary>
	/// Gets the list of animation names in this bundle. Do not use to avoid garbage collection.
	/// </summary>
	public List<string> GetAnimationNames()
	{
		if(animations == null)
			LoadAnimations();
		var list = new List<string>(animations.Count);
		foreach(var kv in animations) {
			list.Add(kv.Key);
		}
		return list;
	}
	
	/// <summary>
	/// Gets the animation count in this bundle.
	/// </summary>
	public int GetAnimationCount()
	{
		if(animations == null)
			LoadAnimations();
		return animations.Count;
	}
	
	/// <summary>
	/// Enumerates animations with the specified name, appearing in all atlases.
	/// </summary>
	/// <returns>Returns an instance of PPSpriteAnimationInfoPair on each iteration.</returns>
	/// <param name="name">Name of the animation.</param>
	public IEnumerable<PPSpriteAnimationInfoPair> EnumerateAnimations(string name)
	{
		// Reads the atlases array directly rather than the cache. Every atlas defining the name is
		// yielded regardless of tags, and atlases listed only in atlasNames are not visited.
		foreach(var atlas in atlases) {
			foreach(var anim in atlas.animations) {
				if(anim.name == name) {
					yield return new PPSpriteAnimationInfoPair { atlas = atlas, animation = anim };
				}
			}
		}
	}
	
	/// <summary>
	/// Enumerates animations in this bundle. It is a name-independent equivalent of FindAnimation.
	/// </summary>
	public IEnumerable<KeyValuePair<string,PPSpriteAnimation>> EnumerateAnimations()
	{
		if(animations == null)
			LoadAnimations();
		foreach(var kv in animations)
			yield return new KeyValuePair<string,PPSpriteAnimation>(kv.Key, kv.Value.animation);
	}
	
	/// <summary>
	/// Resets the bundle's animation cache. Used only for debugging purposes.
	/// </summary>
	public void Reset()
	{
		if(animations != null) {
			animations.Clear();
			animations = null;
		}
	}

	/// <summary>
	/// Invalidates cached animation list.
	/// </summary>
	void OnEnable()
	{
		animations = null; // load animations the first time you need them
	}

	/// <summary>
	/// Invalidates cached animation list.
	/// </summary>
	void OnDisable()
	{
		animations = null; // load animations the first time you need them
	}

	/// <summary>
	/// Optimize structure for faster access.
	/// </summary>
	void LoadAnimations()
	{
		// Inline atlases are processed before named ones. On equal match counts the earlier atlas
		// wins, unless a later one has default tags.
		var platformTags = AutoSingletonBehaviour<PPGraphicsCore>.current.platformTags;
		var excludedTags = AutoSingletonBehaviour<PPGraphicsCore>.current.excludedPlatformTags;
		animations = new Dictionary<string,Animation>();
		if(atlases != null) {
			for(int i = 0; i < atlases.Length; ++i) {
				if(atlases[i]) {
					ProcessAtlas(atlases[i], platformTags, excludedTags);
				}
			}
		}
		if(atlasNames != null) {
			for(int i = 0; i < atlasNames.Length; ++i) {
				if(string.IsNullOrEmpty(atlasNames[i]))
					continue;
				var atlas = PPSpriteAtlas.Load(atlasNames[i]);
				if(atlas) {
					ProcessAtlas(atlas, platformTags, excludedTags);
				}
			}
		}
	}

	void ProcessAtlas(PPSpriteAtlas atlas, string[] platformTags, string[] excludedTags)
	{
		var matches = 0;
		// An atlas with no tags is never excluded and scores 0 matches.
		if(atlas.platformTags != null && atlas.platformTags.Length > 0) {
			// Check exclusions
			if(excludedTags.Length > 0) {
				var anyExcluded = false;
				for(int j = 0; j < excludedTags.Length; ++j) {
					if(Array.IndexOf(atlas.platformTags, excludedTags[j]) >= 0) {
						anyExcluded = true;
						break;
					}
				}
				if(anyExcluded) {
					// Skip this atlas
					return;
				}
			}
			// Check matches
			for(int j = 0; j < platformTags.Length; ++j) {
				if(Array.IndexOf(atlas.platformTags, platformTags[j]) >= 0)
					++matches;
			}
		}
		var animations = atlas.animations;
		if(animations != null) {
			for(int j = 0; j < animations.Length; ++j) {
				Animation anim;
				if(!this.animations.TryGetValue(animations[j].name, out anim)) {
					this.animations[animations[j].name] = new Animation {
						matches = matches,
						animation = new PPSpriteAnimation().Assign(atlas, animations, j)
					};
				}
				else if(matches > anim.matches
				   || (matches == anim.matches && PPGraphicsCore.AreDefaultTags(atlas.platformTags))) {
					// Assign mutates the shared PPSpriteAnimation in place. The struct only needs
					// writing back when its match count changes.
					anim.animation.Assign(atlas, animations, j);
					if(anim.matches != matches) {
						anim.matches = matches;
						this.animations[animations[j].name] = anim;
					}
				}
			}
		}
	}
}
