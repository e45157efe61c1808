/*
 * Serializable records describing an atlas: each sprite's mesh and UV rectangles, nine-slice
 * padding and trim, and animations. Each animation is a frame range with its fps, looping and
 * loop-return frame, named event frames, and named slots that hold start offsets into shared data.
 */
using UnityEngine;
using RalteNex;

[System.Serializable]
public struct PPSpriteAreaInfo {
    public Rect meshArea;
    public Rect uvArea;
}

[System.Serializable]
public struct PPSpriteNineSliceInfo
{
    public Padding padding;
    public Padding trim;
}

[System.Serializable]
public struct PPSpriteAnimationInfo
{
    public string name;
    public int startIndex;
    public int frameCount;
    public float fps;
    public bool loop;
    public int loopReturn;
    public PPSpriteAnimationEventInfo[] events;
    public PPSpriteAnimationSlotInfo[] slots;
}

[System.Serializable]
public struct PPSpriteAnimationSlotInfo
{
    public string name;
    public int dataStart;
    public int floatStart;
}

[System.Serializable]
public struct PPSpriteAnimationEventInfo
{
    public string name;
    public int frame;
}
