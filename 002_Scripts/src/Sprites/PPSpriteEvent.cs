/*
 * Slot event phases, plus bit flags naming slot fields, which can be combined with bitwise OR.
 */
using UnityEngine;
using RalteNex;

public enum PPSpriteSlotEventType {
    Normal,
    Started,
    Finished
}

[System.Flags]
public enum PPSpriteSlotData : byte {
    None = 0,
    Visible = 1,
    X = 2,
    Y = 4,
    ScaleX = 8,
    ScaleY = 16,
    Rotation = 32,
}
