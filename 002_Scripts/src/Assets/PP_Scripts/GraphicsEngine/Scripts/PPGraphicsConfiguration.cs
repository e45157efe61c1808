/*
 * Asset of graphics settings read by other graphics code: whether cameras adapt to the screen, the
 * default material, the animation rate, the reference aspect and camera size, and coordinate
 * rounding. Its virtual properties and tag methods give platform answers that subclasses can
 * override. The base class derives retina support from screen size alone and supplies no excluded
 * tags.
 */
using UnityEngine;
using System.Collections.Generic;

public class PPGraphicsConfiguration : ScriptableObject
{
    public bool adaptCameraSize;
    public Material defaultMaterial;
    public float defaultAnimationFps = 30f;
    public Vector2 defaultAspectRatio = new Vector3(4, 3);
    public float defaultSize = 384;
    public bool ceilCoordinates;
    
    [System.NonSerialized]
    private Material _defaultMaterial;

    public virtual bool checkAlternativeAssetLocations { get { return false; } }

    /// <summary>
    /// Retina holds only when both screen dimensions reach the thresholds: 2048x1536 counts, but
    /// 2048x1152 does not.
    /// </summary>
    public virtual bool isRetina { get { return Screen.width >= 2048 && Screen.height >= 1280; } }
    public virtual bool useSplitAlpha { get { return true; } }
    public virtual bool useRetinaCamera { get { return isRetina; } }
    
    /// <summary>
    /// Returns the assigned material if there is one. Otherwise it builds a material lazily from a
    /// shader found by name and caches it in the non-serialized field, which OnDisable destroys.
    /// </summary>
    public Material GetDefaultMaterial()
    {
        if (defaultMaterial)
            return defaultMaterial;
        if (!_defaultMaterial)
        {
            _defaultMaterial = new Material(Shader.Find("RalteNex/Sprite"));
        }
        return _defaultMaterial;
    }

    public virtual void FillPlatformTags(List<string> tags)
    {
        if (isRetina)
            tags.Add("retina");
    }

    /// <summary>
    /// PPGraphicsCore uses this count as the list capacity before calling FillPlatformTags, so
    /// overrides should keep the two in step.
    /// </summary>
    public virtual int CountPlatformTags()
    {
        int result = 0;
        if (isRetina)
            result++;
        return result;
    }

    public virtual void FillExcludedPlatformTags(List<string> tags)
    {
    }

    public virtual int CountExcludedPlatformTags()
    {
        int result = 0;
        return result;
    }

    private void OnDisable()
    {
        if (_defaultMaterial)
        {
            DestroyImmediate(_defaultMaterial);
            _defaultMaterial = null;
        }
    }
}
