/*
 * Holds a shared z offset of -5 for screen-layer positions.
 */
using UnityEngine;

public static class CityLayers
{
    public static readonly Vector3 ScreenLayer = new Vector3(0.0f, 0.0f, -5);
}
