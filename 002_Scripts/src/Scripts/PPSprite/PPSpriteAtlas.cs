using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Represents a sprite atlas.
/// </summary>
public class PPSpriteAtlas : ScriptableObject, IPPMaterialFactory, ISerializationCallbackReceiver
{
	public const string AtlasesDir = "Assets/Resources/SpriteBundles/Atlases/";
	public const string AtlasesResourceDir = "SpriteBundles/Atlases/";
	public const string StreamingAtlasesDir = "Assets/StreamingAssets/SpriteBundles/Atlases/";
	
	// Compiler options
	[HideInInspector]
    public int ImportPadding;
	[HideInInspector]
    public int ImportPaddingNon2;
	
	public string atlasPath; // at the moment, we support only a single texture per atlas
	
	/// <summary>
	/// Deprecated value! Kept only for backward compatibility.
	/// </summary>
	[SerializeField]
	[HideInInspector]
	[UnityEngine.Serialization.FormerlySerializedAs("isStreamingAsset")]
	bool _oldStreamingAsset;
	
	public Shader shader;
	public Material material; // custom material, or null if we need to build one
	public PPSpriteInfo[] sprites;
	public PPSpriteAnimationInfo[] animations;
	public PPSpriteAreaInfo[] spriteAreas;
	public PPSpriteNineSliceInfo[] spriteNineSlice;
	public string[] platformTags;
	
	// Animation slots
	public PPSpriteSlotData[] slotData;
	public float[] slotValuesFloat;
	
	public PPSpriteAtlasStorageFormat format;
	public PPTextureLoadingMode loadingMode;
	
	public string folder;
	
	// material management
	[NonSerialized]
	PPMaterial effectiveMaterial;
	
	[NonSerialized]
	Dictionary<int, PPMaterial> customMaterials;
	
	// Make a texture storage reference for this atlas.
	PPTextureStorage storage {
		get {
			// Only StreamingAsset maps to streaming storage; every other format loads from
			// Resources.
			switch(format) {
			case PPSpriteAtlasStorageFormat.StreamingAsset:
				return PPTextureStorage.StreamingAsset;
			default: // ResourceUncompressed, ResourceCompressed, ResourceCompressedAlphaSplit
				return PPTextureStorage.Resource;
			}
		}
	}

	// Use split alpha format
	bool splitAlpha {
		get {
			// Split alpha needs both this format and the global PPGraphicsCore switch. Otherwise
			// MakeStorageAlphaPath returns null.
			return format == PPSpriteAtlasStorageFormat.ResourceCompressedAlphaSplit
				&& AutoSingletonBehaviour<PPGraphicsCore>.current.useSplitAlpha;
		}
	}

	// Make a storage path for this atlas.
	string MakeStoragePath()
	{
		// Example for name "Hero": an empty folder gives "SpriteBundles/Atlases/Hero", and folder
		// "UI" gives "SpriteBundles/UI/Hero". The alpha path for "UI" is
		// "SpriteBundles/UI_Alpha/Hero".
		return string.IsNullOrEmpty(folder) ? AtlasesResourceDir + name : "SpriteBundles/" + folder + "/" + name;
	}

	// Make a storage path for this atlas's alpha.
	string MakeStorageAlphaPath()
	{
		if(!splitAlpha)
			return null;
		return string.IsNullOrEmpty(folder) ? "SpriteBundles/Atlases_Alpha/" + name : "SpriteBundles/" + folder + "_Alpha/" + name;
	}

	// Load an atlas.
	public static PPSpriteAtlas Load(string name)
	{
		if(string.IsNullOrEmpty(name))
			return null;
		// A bare name is looked up in AtlasesResourceDir. A name with '/' is taken relative to
		// SpriteBundles, e.g. "UI/Hero" becomes "SpriteBundles/UI/Hero".
		if(name.IndexOf('/') < 0) {
			return Resources.Load<PPSpriteAtlas>(AtlasesResourceDir + name);
		}
		else {
			var path = "SpriteBundles/" + name;
			var obj = Resources.Load<PPSpriteAtlas>(path);
			return obj;
		}
	}

    /// <summary>
    /// Update usage information for material and return a PPMaterial to be used with PPRenderer.Render
    /// </summary>
    public PPMaterial AcquireMaterial()
    {
        return AcquireMaterial(null);
    }

    /// <summary>
    /// For the multimaterial system, provide a base material here
    /// </summary>
    public PPMaterial AcquireMaterial(Material baseMaterial)
    {
		PPMaterial mat = null;
		
		// A null base material, or one equal to the Inspector material, uses the shared
		// effectiveMaterial. Any other material gets its own cache entry keyed by its instance ID.
		bool isBaseMaterial = true;
		if(baseMaterial) {
			if(!material || material != baseMaterial)
				isBaseMaterial = false;
		}
		
		if(isBaseMaterial) {
			mat = effectiveMaterial;
		}
		else if(customMaterials != null && !customMaterials.TryGetValue(baseMaterial.GetInstanceID(), out mat)) {
			mat = null;
		}
		// Old handling: use material from the Inspector
		if(mat == null && material != null) {
			mat = new PPMaterial(this, material, false);
		}
		if(mat == null) {
			Material mat_;
			if(!isBaseMaterial) {
				mat_ = new Material(baseMaterial);
			}
			else {
				// Shader choice, in order: the atlas shader, the split-alpha shader, then the
				// configured default material.
				var atlasShader = (Shader)null;
				if(shader)
					atlasShader = shader;
				else if(splitAlpha)
					atlasShader = Shader.Find("RalteNex/Sprite Alpha R");
						
				mat_ = atlasShader
					? new Material(atlasShader)
					: new Material(AutoSingletonBehaviour<PPGraphicsCore>.current.configuration.GetDefaultMaterial());
			}
			mat = new PPMaterial(this, mat_, MakeStoragePath(), MakeStorageAlphaPath(), storage, loadingMode);
			if(isBaseMaterial)
				effectiveMaterial = mat;
			else {
				if(customMaterials == null) {
					customMaterials = new Dictionary<int, PPMaterial>(1);
				}
				customMaterials[baseMaterial.GetInstanceID()] = mat;
			}
			// A freshly built material is returned without Retain(); only reused materials are
			// retained.
			return mat;
		}
		return mat.Retain();
    }

    /// <summary>
    /// Preloads the material, without adding a reference. Usually only required for debugging purposes, to test if the material is available.
    /// </summary>
    public bool PreloadMaterial()
    {
		// An existing material counts as available without touching storage.
		if(effectiveMaterial != null || material != null)
			return true;
		return PPMaterial.Preload(MakeStoragePath(), MakeStorageAlphaPath(), storage, loadingMode);
    }
	
	/// <summary>
	/// Determines whether material preloading was requested.
	/// </summary>
    public bool IsPreloadRequested()
    {
		return PPMaterial.IsPreloadRequested(MakeStoragePath(), MakeStorageAlphaPath(), storage);
    }
	
	/// <summary>
	/// Requires the material to be unloaded. Immediately if no other references exist.
	/// </summary>
    public void RequireUnload()
    {
		PPMaterial.RequireUnload(MakeStoragePath(), MakeStorageAlphaPath());
    }
	
	/// <summary>
	/// Acquires an instance material. When no longer needed, the material must be freed with Release() method.
	/// </summary>
	public PPInstanceMaterial AcquireInstanceMaterial(Material baseMaterial)
	{
		// Each call builds a new Material copy and caches nothing here, so the caller owns the
		// result.
		return new PPInstanceMaterial(this, new Material(baseMaterial), MakeStoragePath(), MakeStorageAlphaPath(), storage, loadingMode);
	}
	
	/// <summary>
	/// If calling DuplicateInstance on a PPInstanceMaterial returns null, you may still be able to reconfigure it with this method.
	/// </summary>
	/// <returns><c>true</c>, if instance material was reconfigured, <c>false</c> if the material cannot be reconfigured by this atlas.</returns>
	/// <param name="material">The material to reconfigure, you must own this material.</param>
	public bool ReconfigureInstanceMaterial(PPInstanceMaterial material)
	{
		if(material.BelongsToFactory(this))
			return false;
		material.Reconfigure(this, MakeStoragePath(), MakeStorageAlphaPath(), storage, PPTextureLoadingMode.Default);
		return true;
	}

    void IPPMaterialFactory.FreeMaterial(PPMaterial material)
    {
		// Drops the cache entry so the next AcquireMaterial for the same base builds a new
		// material.
		if(effectiveMaterial == material) {
			effectiveMaterial = null;
		}
		else if(customMaterials != null) {
			foreach(var kv in customMaterials) {
				if(kv.Value == material) {
					customMaterials.Remove(kv.Key);
					// Stop right after Remove, because changing the dictionary invalidates the
					// running enumerator.
					break;
				}
			}
		}
    }
    
	/// <summary>
	/// Converts the deprecated value into the storage format.
	/// </summary>
    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    	// Migration runs on both serialize and deserialize, so the deprecated flag is folded into
    	// format and cleared whichever runs first.
    	if(_oldStreamingAsset)
    		format = PPSpriteAtlasStorageFormat.StreamingAsset;
    	_oldStreamingAsset = false;
    }

    /// <summary>
    /// Converts the deprecated value into the storage format.
    /// </summary>
    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
    	if(_oldStreamingAsset)
    		format = PPSpriteAtlasStorageFormat.StreamingAsset;
    	_oldStreamingAsset = false;
    }
}

/// <summary>
/// Sprite information included in the atlas.
/// </summary>
[Serializable]
public class PPSpriteInfo
{
	public Rect spriteArea; // in pixels
	public Rect uvArea; // in [0,1]
	public float scale;
	public int splitStart;
	public int splitCount;
	public int nineSlice; // index into sprite nine slices
}

/// <summary>
/// A sprite animation, in use by PPSpritePlayState.
/// </summary>
public class PPSpriteAnimation
{
	public PPSpriteAtlas atlas;           // atlas that contains this animation
	public int startIndex;                // first sprite
	public int frameCount;                // number of frames
	public float fps;                     // playback speed in frames per second
	public bool loop;                     // true to play in a loop, false to play only once
	public int loopReturn;                // first frame to loop to
	public PPSpriteAnimationEventInfo[] events;
	public PPSpriteAnimationSlotInfo[] slots;
	
	// For copying; not a constructor.
	internal PPSpriteAnimation Assign(PPSpriteAtlas atlas, PPSpriteAnimationInfo[] animations, int index)
	{
		this.atlas = atlas;
		startIndex = animations[index].startIndex;
		frameCount = animations[index].frameCount;
		fps = animations[index].fps;
		loop = animations[index].loop;
		// loopReturn is copied only for looping animations. Null or empty event and slot arrays
		// leave the existing fields untouched, which matters when Assign overwrites a reused
		// instance.
		if(loop)
			loopReturn = animations[index].loopReturn;
		var e = animations[index].events;
		if(e != null && e.Length > 0)
			events = e;
		var s = animations[index].slots;
		if(s != null && s.Length > 0)
			slots = s;
		return this;
	}
}
