/*
 * Supplies a sprite's associated alpha-split texture as its alpha texture, or null when the sprite
 * has none.
 */
using FTRuntime;
using UnityEngine;

public class SwfTextureSplit : SwfTextureSourceAsset
{
    public string alphaTexturePath;

    public override Texture2D GetAlphaTexture(Sprite sprite)
    {
        if (sprite.associatedAlphaSplitTexture)
            return sprite.associatedAlphaSplitTexture;

        return null;
    }
}
