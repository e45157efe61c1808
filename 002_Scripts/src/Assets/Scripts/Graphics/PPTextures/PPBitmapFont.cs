/*
 * Picks one of several font variants by matching its tags against the current platform tags, then
 * parses that variant's font description text and builds one material per font page, both on first
 * use. The parsed font and the materials are cached on the variant in fields that are not
 * serialized, so they are rebuilt at runtime rather than stored in the asset. GetData runs again
 * on every call, so each variant keeps its own cache.
 */
using Cyotek.Drawing.BitmapFont;
using UnityEngine;

[System.Serializable]
public class PPBitmapFontData
{
	public float scale = 1f;
	public TextAsset data;
	public Texture[] textures;
	public float xExtraSpace;
	public string[] platformTags;

	/// <summary>
	/// Filled lazily by GetFontData or GetPageMaterial from data.text, xExtraSpace and scale.
	/// </summary>
	[System.NonSerialized]
	internal BitmapFont font;

	[System.NonSerialized]
	internal Material[] materials;
}

public class PPBitmapFont : ScriptableObject
{
	public PPBitmapFontData[] fontData;
	public Shader fontShader;

	/// <summary>
	/// Scores each variant by how many current platform tags it lists and skips any variant that
	/// lists an excluded tag. A variant with no tags scores 0 and is never skipped. Because the
	/// best score starts at -1, the first variant that is not skipped wins unless a later one
	/// scores higher. On a tie, a later variant replaces the current one only if
	/// PPGraphicsCore.AreDefaultTags accepts its tags. For example, with current tags {A, B}, a
	/// variant tagged {A} scores 1 and one tagged {A, B} scores 2, so the second is chosen. Returns
	/// null when every variant is skipped or fontData is empty.
	/// </summary>
	PPBitmapFontData GetData()
	{
		var currentPlatformTags = AutoSingletonBehaviour<PPGraphicsCore>.current.platformTags;
		var excludedTags = AutoSingletonBehaviour<PPGraphicsCore>.current.excludedPlatformTags;

		int bestPlatformMatching = -1;
		PPBitmapFontData result = null;

		for (int i = 0; i < fontData.Length; i++)
		{
			PPBitmapFontData data = fontData[i];

			int matchingPlatforms = 0;

			if (data.platformTags != null && data.platformTags.Length > 0)
			{
				if (excludedTags.Length > 0)
				{
					bool hasExcludedTags = false;
					for (int j = 0; j < excludedTags.Length; j++)
					{
						if (System.Array.IndexOf(data.platformTags, excludedTags[j]) >= 0)
						{
							hasExcludedTags = true;
							break;
						}
					}

					// font data has excluded tags, skip it
					if (hasExcludedTags)
					{
						continue;
					}
				}

				for (int j = 0; j < currentPlatformTags.Length; j++)
				{
					if (System.Array.IndexOf(data.platformTags, currentPlatformTags[j]) >= 0)
					{
						matchingPlatforms++;
					}
				}
			}

			if (matchingPlatforms > bestPlatformMatching || (matchingPlatforms == bestPlatformMatching && PPGraphicsCore.AreDefaultTags(data.platformTags)))
			{
				result = data;
				bestPlatformMatching = matchingPlatforms;
			}
		}

		return result;
	}

	public BitmapFont GetFontData()
	{
		PPBitmapFontData data = GetData();

		if (data == null)
		{
			return null;
		}

		if (data.font == null)
		{
			data.font = BitmapFontLoader.LoadFontFromText(data.data.text, data.xExtraSpace, data.scale);
		}

		return data.font;
	}

	/// <summary>
	/// The materials array is sized to the parsed font's page count. Page i uses textures[i], so
	/// the textures are expected in page order. Each page material is created once from fontShader
	/// and then has its _MainTex offset corrected by PPGraphicsCore.
	/// </summary>
	public Material GetPageMaterial(int i)
	{
		PPBitmapFontData data = GetData();

		if (data == null)
		{
			return null;
		}

		if (data.font == null)
		{
			data.font = BitmapFontLoader.LoadFontFromText(data.data.text, data.xExtraSpace, data.scale);
		}

		if (data.materials == null)
		{
			data.materials = new Material[data.font.Pages.Length];
		}

		if (data.materials[i] == null)
		{
			data.materials[i] = new Material(fontShader);
			data.materials[i].SetTexture("_MainTex", data.textures[i]);
			AutoSingletonBehaviour<PPGraphicsCore>.current.CorrectMaterialTextureOffset(data.materials[i], "_MainTex");
		}

		return data.materials[i];
	}
}
