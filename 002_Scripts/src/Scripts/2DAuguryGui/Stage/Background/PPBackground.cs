using UnityEngine;

/// <summary>
/// This enumeration determines the position of the 
/// background layer which uses the anchors
/// </summary>
public enum PPBackgroundPivot {
    /// <summary>
    /// The background's pivot will bind to the center
    /// </summary>
    Center,
    /// <summary>
    /// The background's pivot will bind to the top-left corner
    /// </summary>
    TopLeft,
    /// <summary>
    /// The background's pivot will bind to the top-right corner
    /// </summary>
    TopRight,
    /// <summary>
    /// The background's pivot will bind to the bottom-left corner
    /// </summary>
    BottomLeft,
    /// <summary>
    /// The background's pivot will bind to the bottom-right corner
    /// </summary>
    BottomRight,
    /// <summary>
    /// The background's pivot will bind to the left edge
    /// </summary>
    Left,
    /// <summary>
    /// The background's pivot will bind to the right edge
    /// </summary>
    Right,
    /// <summary>
    /// The background's pivot will bind to the top edge
    /// </summary>
    Top,
    /// <summary>
    /// The background's pivot will bind to the bottom edge
    /// </summary>
    Bottom
}

/// <summary>
/// This enumeration determines how the layer will be 
/// calculateted if anchor contains no horizontal binding
/// </summary>
public enum PPAnchorHorizontal {
    None, Left, Right, Center, CenterAsOrthographicSize
}

public enum PPAnchorVertical {
    None, Top, Bottom, Center
}

/// <summary>
/// A full-area background: the texture of its bundle stretched over a quad of backgroundSize
/// (its natural size unless set), placed by the pivot, with opacity from the opacity tree.
/// </summary>
[AddComponentMenu("PP Graphics/Background")]
public class PPBackground : MonoBehaviour, IPPOpacityControllable, IPPOpaque
{
    public PPTextureBundleBase texture;
    public Vector2 size;
    public PPBackgroundPivot pivot = PPBackgroundPivot.Center;
    public Color color = Color.white;
    public float startOpacity = 1f;
    public PPOpacityController opacityController;

    private bool _started;
    private bool _opacityChanged;
    private float _opacity = 1f;
    private float _parentOpacity = 1f;
    private float _effectiveOpacity = 1f;
    private bool _sizeChanged;
    private Vector2 _backgroundSize;
    private Rect _uvArea = new Rect(0f, 0f, 1f, 1f);
    private PPMaterial _material;
    private PPQuadMesh _mesh;
    private MeshRenderer _renderer;

    public Vector2 backgroundSize
    {
        // Falls back to the serialized size until set once. After that, changes to size no longer
        // affect the quad.
        get { return _sizeChanged ? _backgroundSize : size; }
        set
        {
            _sizeChanged = true;
            _backgroundSize = value;
            Rebuild();
        }
    }

    protected Rect uvRect
    {
        get { return _uvArea; }
        set
        {
            _uvArea = value;
            Rebuild();
        }
    }

    public float opacity
    {
        get { return _opacityChanged ? _opacity : startOpacity; }
        set
        {
            _opacityChanged = true;
            // Clamped to 0..1. Before Start the value is only stored, and Start applies it.
            _opacity = Mathf.Clamp01(value);
            if (_started)
                RecalculateOpacity();
        }
    }

    public void SetMaterial(PPMaterial material)
    {
        // The new material is retained before the old one is released. Passing the current
        // material again then never drops its count to zero in between.
        if (material != null)
            material.Retain();
        if (_material != null)
            _material.Release();
        _material = material;
        // Before Start there is no renderer yet. Start keeps a material set here instead of
        // acquiring one from texture.
        if (_renderer != null)
            _renderer.sharedMaterial = _material != null ? _material.material : null;
    }

    protected virtual void Start()
    {
        // Guards against running twice, since Start is virtual and may be called again.
        if (_started)
            return;
        // A value assigned through opacity before Start wins over startOpacity.
        if (!_opacityChanged)
            _opacity = Mathf.Clamp01(startOpacity);
        if (opacityController != null)
            opacityController.Register(this);

        var filter = GetComponent<MeshFilter>();
        if (filter == null)
            filter = gameObject.AddComponent<MeshFilter>();
        _renderer = GetComponent<MeshRenderer>();
        if (_renderer == null)
        {
            _renderer = gameObject.AddComponent<MeshRenderer>();
            // Shadows are turned off only on a renderer added here. An existing renderer keeps its
            // settings.
            _renderer.receiveShadows = false;
            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        if (_material == null && texture != null)
            _material = texture.AcquireMaterial();
        // Falls back to the default material with no texture, so the renderer always gets a
        // material.
        if (_material == null)
            _material = new PPMaterial(null, PPGraphicsCore.current.configuration.GetDefaultMaterial(), false);
        _renderer.sharedMaterial = _material.material;

        // Setters used before this point only store their values, because Rebuild skips a null
        // mesh. The first mesh picks them up here.
        _mesh = PPQuadMeshFactory.Acquire(GetArea(), Vector2.one, Vector2.zero, _uvArea, null);
        filter.mesh = _mesh.Mesh;
        _started = true;
        RecalculateOpacity();
    }

    private Rect GetArea()
    {
        var s = backgroundSize;
        // For size (100, 50), Center gives Rect(-50, -25, 100, 50), and TopLeft gives Rect(0, -50,
        // 100, 50), extending right and down from the pivot. Edge pivots change one axis and keep
        // the other centered.
        float x = -0.5f * s.x, y = -0.5f * s.y;
        switch (pivot)
        {
            case PPBackgroundPivot.TopLeft: x = 0f; y = -s.y; break;
            case PPBackgroundPivot.TopRight: x = -s.x; y = -s.y; break;
            case PPBackgroundPivot.BottomLeft: x = 0f; y = 0f; break;
            case PPBackgroundPivot.BottomRight: x = -s.x; y = 0f; break;
            case PPBackgroundPivot.Left: x = 0f; break;
            case PPBackgroundPivot.Right: x = -s.x; break;
            case PPBackgroundPivot.Top: y = -s.y; break;
            case PPBackgroundPivot.Bottom: y = 0f; break;
        }
        return new Rect(x, y, s.x, s.y);
    }

    private void Rebuild()
    {
        if (_mesh != null)
            _mesh.Adjust(GetArea(), Vector2.one, Vector2.zero, _uvArea);
    }

    private void RecalculateOpacity()
    {
        _effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
        // At zero effective opacity the renderer is disabled and nothing is drawn.
        _renderer.enabled = _effectiveOpacity > 0f;
        Color32 c = color;
        // Opacity scales the color's own alpha. For example, 0.5 with alpha 1 gives 128, while 1.0
        // gives 256, clamped to 255.
        c.a = (byte)Mathf.Clamp(Mathf.FloorToInt(256f * _effectiveOpacity * color.a), 0, 255);
        // Writing the array alone does not update the mesh; it takes effect only when assigned
        // back to colors32.
        PPArray.Fill<Color32>(_mesh.Colors, c);
        _mesh.Mesh.colors32 = _mesh.Colors;
    }

    protected virtual void OnDestroy()
    {
        if (opacityController != null)
            opacityController.Unregister(this);
        PPQuadMeshFactory.Release(_mesh);
        _mesh = null;
        if (_material != null)
            _material.Release();
        _material = null;
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        // Stored even before Start, so the first RecalculateOpacity uses the parent value.
        _parentOpacity = value;
        if (_started)
            RecalculateOpacity();
    }
}
