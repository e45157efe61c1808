/*
 * Singleton graphics hub that chooses a configuration, reports platform tags and retina flags from
 * it, snaps sprite positions and resizes orthographic cameras to the screen. DoAwake looks for a
 * configuration in order: the inspector field, then a Resources asset, then a hidden instance it
 * creates and later destroys. It then records the reference camera size and aspect, adapts all
 * cameras if enabled, and notifies sibling components implementing IPPGraphicsCoreConfigurable.
 * OnEnable repeats the lookup if no configuration is set yet.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("PP Graphics/Core")]
public class PPGraphicsCore : AutoSingletonBehaviour<PPGraphicsCore>
{
    /// <summary>
    /// Used when the configuration supplies no tags, and recognised by AreDefaultTags.
    /// </summary>
    public const string DefaultPlatformTag = "default";

    public PPGraphicsConfiguration customConfiguration;
    public Camera mainCamera;
    public Camera view { get; private set; }

    public PPGraphicsConfiguration configuration { get; private set; }
    /// <summary>
    /// Built once from the configuration and cached. An empty result becomes a single default tag,
    /// so the array is never empty.
    /// </summary>
    public string[] platformTags
    {
        get
        {
            if (_platformTags == null)
            {
                List<string> tags = new List<string>(configuration.CountPlatformTags());
                configuration.FillPlatformTags(tags);
                if (tags.Count == 0)
                    tags.Add(DefaultPlatformTag);
                _platformTags = tags.ToArray();
            }
            return _platformTags;
        }
    }

    /// <summary>
    /// Cached like platformTags, but it may be empty.
    /// </summary>
    public string[] excludedPlatformTags
    {
        get
        {
            if (_excludedPlatformTags == null)
            {
                List<string> tags = new List<string>(configuration.CountExcludedPlatformTags());
                configuration.FillExcludedPlatformTags(tags);
                _excludedPlatformTags = tags.ToArray();
            }
            return _excludedPlatformTags;
        }
    }

    public bool isRetina { get { return configuration.isRetina; } }
    public bool useSplitAlpha { get { return configuration.useSplitAlpha; } }
    public bool useRetinaCamera { get { return configuration.useRetinaCamera; } }

    /// <summary>
    /// Reference size and aspect from the configuration; ConfigureCamera scales cameras relative to
    /// originalCameraSize.
    /// </summary>
    public float originalCameraSize { get; private set; }
    public float originalAspect { get; private set; }

    /// <summary>
    /// Static scratch list that DoAwake reuses to gather sibling components without allocating a
    /// new list each time.
    /// </summary>
    private static List<MonoBehaviour> _utilityList;

    /// <summary>
    /// Marks a configuration created by DoAwake, which DoDestroy then destroys.
    /// </summary>
    [System.NonSerialized]
    private bool _ownConfiguration;
    /// <summary>
    /// Set in DoAwake for Direct3D 9.0c devices.
    /// </summary>
    [System.NonSerialized]
    private bool _requiresHalfTexelCorrection;

    [System.NonSerialized]
    private string[] _platformTags;
    [System.NonSerialized]
    private string[] _excludedPlatformTags;

    /// <summary>
    /// Returns the first camera in Camera.allCameras whose culling mask includes the object's
    /// layer, or null; layer 8 matches a mask with bit value 256 set.
    /// </summary>
    public static Camera FindCameraFor(GameObject obj)
    {
        Camera resultCamera = null;
        foreach (Camera camera in Camera.allCameras)
        {
            if ((camera.cullingMask & (1 << obj.layer)) != 0)
            {
                resultCamera = camera;
                break;
            }
        }
        return resultCamera;
    }

    public void CorrectUVArea(ref Rect uvArea, Texture texture)
    {
    }

    public void CorrectMaterialTextureOffset(Material material, string property)
    {
        if (!_requiresHalfTexelCorrection) return;
        if (material == null) return;
        if (!material.HasProperty(property)) return;
        Texture tex = material.GetTexture(property);
        if (tex == null) return;
        // Offsets the texture by half a texel; a 512x256 texture gets (0.000977, -0.00195).
        material.SetTextureOffset(property, new Vector2(0.5f / (float)tex.width, -0.5f / (float)tex.height));
    }

    /// <summary>
    /// Positions snap to half units with retina and a retina camera, otherwise to whole units.
    /// </summary>
    public void CorrectSpriteArea(ref Rect spriteArea)
    {
        CorrectSpriteArea(ref spriteArea, (isRetina && useRetinaCamera) ? (0.5f) : (1f));
    }

    public void CorrectSpriteArea(ref Rect spriteArea, float scale)
    {
        // Non-positive scales are logged and treated as 1.
        if (scale <= 0.0)
        {
            Debug.LogError("Scale can't be 0 or negative");
            scale = 1f;
        }
        // Dividing by the scale, rounding and multiplying back snaps x and y to multiples of the
        // scale. With scale 0.5, x 10.3 becomes 20.6, rounds to 21 and ends as 10.5; width and
        // height stay unchanged.
        if (scale != 1f)
        {
            spriteArea.x /= scale;
            spriteArea.y /= scale;
        }

        // Ceil pushes fractional positions upward, so 10.1 becomes 11 at scale 1.
        if (configuration.ceilCoordinates)
        {
            spriteArea.x = Mathf.Ceil(spriteArea.x);
            spriteArea.y = Mathf.Ceil(spriteArea.y);
        }
        else
        {
            spriteArea.x = Mathf.Round(spriteArea.x);
            spriteArea.y = Mathf.Round(spriteArea.y);
        }
        if (scale != 1f)
        {
            spriteArea.x *= scale;
            spriteArea.y *= scale;
        }
    }

    protected override void DoAwake()
    {
        PPGraphicsConfiguration config = customConfiguration;
        if (!config)
            config = Resources.Load<PPGraphicsConfiguration>("Configuration/PPGraphicsConfiguration");
        if (!config)
        {
            config = ScriptableObject.CreateInstance<PPGraphicsConfiguration>();
            config.hideFlags = HideFlags.HideAndDontSave;
            _ownConfiguration = true;
        }
        configuration = config;

        // The prefix check on the device string turns on the half-texel offsets in
        // CorrectMaterialTextureOffset.
        _requiresHalfTexelCorrection = SystemInfo.graphicsDeviceVersion.StartsWith("Direct3D 9.0c");
        view = (mainCamera != null) ? (mainCamera) : (Camera.main);
        originalCameraSize = config.defaultSize;
        // Aspect from the configured ratio; 4 by 3 gives 1.333.
        originalAspect = config.defaultAspectRatio.x / config.defaultAspectRatio.y;
        if (config.adaptCameraSize)
        {
            AdaptCameras();
        }
        if (_utilityList == null)
        {
            _utilityList = new List<MonoBehaviour>();
        }
        _utilityList.Clear();
        // GetComponents fills the reused list; destroyed entries are skipped before the interface
        // check.
        gameObject.GetComponents<MonoBehaviour>(_utilityList);
        for (int i = 0; i < _utilityList.Count; ++i)
        {
            if (!_utilityList[i])
                continue;

            IPPGraphicsCoreConfigurable configurable = _utilityList[i] as IPPGraphicsCoreConfigurable;
            if (configurable == null)
                continue;

            configurable.OnCoreConfigured(this);
        }
    }

    /// <summary>
    /// Passes each camera from Camera.allCameras, with its PPCamera or null, to ConfigureCamera.
    /// </summary>
    private void AdaptCameras()
    {
        foreach (Camera cam in Camera.allCameras)
        {
            ConfigureCamera(cam.GetComponent<PPCamera>(), cam);
        }
    }

    /// <summary>
    /// Destroys only a configuration this component created; assets and inspector references are
    /// left alone.
    /// </summary>
    protected override void DoDestroy()
    {
        if (_ownConfiguration)
        {
            Destroy(configuration);
            configuration = null;
        }
    }

    /// <summary>
    /// Covers being enabled before DoAwake has set a configuration, using the same lookup order.
    /// </summary>
    void OnEnable()
    {
        if (configuration == null)
        {
            PPGraphicsConfiguration config = customConfiguration;
            if (config == null)
            {
                config = Resources.Load("Configuration/PPGraphicsConfiguration", typeof(PPGraphicsConfiguration)) as PPGraphicsConfiguration;
            }
            if (config == null)
            {
                config = ScriptableObject.CreateInstance<PPGraphicsConfiguration>();
                config.hideFlags = HideFlags.HideAndDontSave;
            }
            configuration = config;
        }
    }

    /// <summary>
    /// A null, empty or all-default array counts as default; any other entry returns false.
    /// </summary>
    public static bool AreDefaultTags(string[] tags)
    {
        if (tags == null || tags.Length == 0) return true;
        for (int i = tags.Length - 1; i >= 0; --i)
        {
            if (tags[i] != DefaultPlatformTag) return false;
        }
        return true;
    }

    public void ConfigureCamera(PPCamera ppcam, Camera cam)
    {
        // A camera with a PPCamera is configured once, and later calls return at once. A camera
        // without one is adjusted on every call.
        if (ppcam)
        {
            if (ppcam.configured) return;
            ppcam.configured = true;
        }

        if (!configuration.adaptCameraSize) return;
        // If only the PPCamera is given, the Camera on the same object is used.
        if (!cam && ppcam)
        {
            cam = ppcam.GetComponent<Camera>();
        }
        if (!cam) return;

        // Zero limits mean unbounded. A width limit becomes a size limit by dividing by the
        // aspect: min width 800 at aspect 1.6 makes the minimum size at least 500.
        float minOrthographicSize = 0f, maxOrthographicSize = 0f;
        bool retainOrthographicSize = false;
        if (ppcam)
        {
            if (ppcam.retainOrthographicSize)
                retainOrthographicSize = true;
            minOrthographicSize = ppcam.minOrthographicSize;
            if (ppcam.minOrthographicWidth > 0f)
                minOrthographicSize = Mathf.Max(minOrthographicSize, ppcam.minOrthographicWidth / cam.aspect);
            maxOrthographicSize = ppcam.maxOrthographicSize;
            if (ppcam.maxOrthographicWidth > 0f)
                maxOrthographicSize = Mathf.Min(maxOrthographicSize, ppcam.maxOrthographicWidth / cam.aspect);
        }
        if (!retainOrthographicSize)
        {
            // The target size is half the screen height, halved again for a retina camera: 1536
            // pixels gives 768, or 384 with a retina camera.
            float screenHeight = Screen.height;
            if (useRetinaCamera)
                screenHeight *= 0.5f;
            float orthographicSize = 0.5f * screenHeight;
            float scale = orthographicSize / originalCameraSize;
            // A camera still at the reference size takes the target directly. Any other size is
            // scaled by target over reference, so with reference 384 and target 768 a camera at
            // 200 becomes 400.
            if (Mathf.Approximately(cam.orthographicSize, originalCameraSize))
            {
                cam.orthographicSize = orthographicSize;
            }
            else
            {
                cam.orthographicSize = cam.orthographicSize * scale;
            }
        }

        // The limits apply even when the size is retained; if both would trigger, the minimum is
        // applied.
        if (minOrthographicSize > 0f && cam.orthographicSize < minOrthographicSize)
        {
            cam.orthographicSize = minOrthographicSize;
        }
        else if (maxOrthographicSize > 0f && cam.orthographicSize > maxOrthographicSize)
        {
            cam.orthographicSize = maxOrthographicSize;
        }
    }
}
