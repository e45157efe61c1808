/*
 * Types used by sprite animation callbacks. Slot handlers receive PPSpriteSlotEventData by ref, so
 * changes they make to visibility, position, scale or rotation reach the caller.
 */
using UnityEngine;
using RalteNex;

public struct PPSpriteSlotEventData {
    public PPSpriteSlotEventType type;
    public bool visible;
    public Vector2 position;
    public Vector2 scale;
    public float rotation;
}

public delegate void PPSpriteSlotHandlerCallback(string name, PPSprite sprite, ref PPSpriteSlotEventData data);
public delegate void PPSpriteEventCallback(string name, PPSprite sprite);

public struct PPSpriteAnimationInfoPair
{
    public PPSpriteAtlas atlas;
    public PPSpriteAnimationInfo animation;
}
