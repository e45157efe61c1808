using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.Callbacks;
#endif

public class PPTextureBundle : PPTextureBundleBase
{
	public const string DefaultProperty = "_MainTex";
	public Shader shader;
	public Material baseMaterial;
	public PPTextureBundleItem[] textures;
	public PPTextureLoadingMode loadingMode;
	[NonSerialized]
	private PPMaterial _effectiveMaterial;
	[NonSerialized]
	private PPTextureBundleItem _item;

	public override PPMaterial AcquireMaterial()
	{
		if(this._effectiveMaterial == null)
		{
			var texture = GetCurrentItem();
			if (texture == null)
			{
				return null;
			}
			this._effectiveMaterial = new PPMaterial(this, this.baseMaterial ? new Material(this.baseMaterial) : this.shader ? new Material(this.shader) : new Material(AutoSingletonBehaviour<PPGraphicsCore>.current.configuration.GetDefaultMaterial()), texture.path, null, texture.isStreamingAsset ? PPTextureStorage.StreamingAsset : PPTextureStorage.Resource, loadingMode);
			return this._effectiveMaterial;
		}
		return this._effectiveMaterial.Retain();
	}

	public override bool SetInstanceMaterialTextures(PPInstanceMaterial material)
	{
		return this.SetInstanceMaterialTexture(material, DefaultProperty);
	}

	public bool SetInstanceMaterialTexture(PPInstanceMaterial material, string property)
	{
		var texture = GetCurrentItem();
		if (texture == null)
		{
			return false;
		}
		material.SetTexture(property, texture.path, texture.isStreamingAsset ? PPTextureStorage.StreamingAsset : PPTextureStorage.Resource, PPTextureLoadingMode.Default);
		return true;
	}

	public void RequireUnload()
	{
		var texture = GetCurrentItem();
		if (texture == null)
		{
			return;
		}
		GlobalSingleton<PPTextureManager>.current.RequireTextureUnload(texture.path);
	}

	private PPTextureBundleItem GetCurrentItem()
	{
		if (this._item == null)
		{
			this._effectiveMaterial = null;
			var graphics = AutoSingletonBehaviour<PPGraphicsCore>.current;
            string[] currentPlatformTags = graphics.platformTags;
            string[] excludedPlatformTags = graphics.excludedPlatformTags;
			PPTextureBundleItem sourceItem = null;
			int sourceScore = -1;
			for (int i = 0; i < textures.Length; i++)
			{
				PPTextureBundleItem candidateItem = textures[i];
				int candidateScore = 0;
				if (candidateItem.platformTags != null && candidateItem.platformTags.Length > 0)
				{
					if (excludedPlatformTags.Length > 0)
					{
						bool shouldExclude = false;
						foreach (var tag in excludedPlatformTags)
						{
							if (Array.IndexOf(candidateItem.platformTags, tag) >= 0)
							{
								shouldExclude = true;
								break;
							}
						}
						if (shouldExclude) { continue; }
					}

					foreach (var tag in currentPlatformTags)
					{
						if (Array.IndexOf(candidateItem.platformTags, tag) >= 0)
						{
							candidateScore++;
						}
					}
				}
				if (candidateScore > sourceScore || (candidateScore == sourceScore && PPGraphicsCore.AreDefaultTags(candidateItem.platformTags)))
				{
					sourceItem = candidateItem;
					sourceScore = candidateScore;
				}
			}
			this._item = sourceItem;
		}
		return this._item;
	}
	
	protected override void FreeMaterial(PPMaterial material)
	{
		if (this._effectiveMaterial == material)
		{
			this._effectiveMaterial = null;
		}
	}

}
