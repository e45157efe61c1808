/*
 * Serializable data for a font built from sprites: an atlas, characters mapped to sprite indices,
 * and kerning offsets for character pairs.
 */
using UnityEngine;

public class PPSpriteFont : ScriptableObject
{
	public PPSpriteAtlas atlas;
	public PPSpriteFontCharacter[] characters;
	public PPSpriteFontKerningPair[] kerningPairs;
}

[System.Serializable]
public class PPSpriteFontCharacter
{
	public char character;
	public int spriteIndex;
}

[System.Serializable]
public class PPSpriteFontKerningPair
{
	public char characterA;
	public char characterB;
	public float offset;
}
