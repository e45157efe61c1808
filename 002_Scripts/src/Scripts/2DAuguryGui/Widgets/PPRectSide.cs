/*
 * Names the four sides of a rectangle, in the order right, top, left, bottom.
 */
using UnityEngine;

public enum PPRectSide {
    Right, Top, Left, Bottom
}
