/*
 * Shows one frame of a sprite animation from a bundle on a quad mesh, trimmed by a pixel crop, in
 * edit mode and at runtime. Start applies the start opacity and scale and registers with an
 * optional opacity controller. Init then looks up the frame, acquires the atlas material and a
 * pooled quad, and adds a MeshFilter and MeshRenderer if they are missing. The sprite and UV
 * rectangles are corrected through PPGraphicsCore, cropped and pushed to the quad; UpdateCrop and
 * the texture callback recompute them the same way. Effective opacity is the controller value
 * times the local one, written into vertex alpha.
 */
using UnityEngine;

[AddComponentMenu("PP Graphics/Cropped Sprite")]
[ExecuteInEditMode]
public class PPCroppedSprite : MonoBehaviour, IPPOpacityControllable, IPPTextureEventListener
{
    private static readonly Vector2 identityScale = new Vector2(1f, 1f);

    public PPSpriteBundle spriteBundle; //Sprite bundle that contains sprite animation with "startSprite" name
    [PPSpriteProperty("@spriteBundle")] public string startSprite; //Name of sprite animation that is used for first rendered sprite
    public int startFrame; //Number of frame to use as first rendered sprite

    public Vector2 startScale = identityScale;
    public float startOpacity = 1f;

    public RectOffset crop;

    public PPOpacityController opacityController;

    /// <summary>
    /// _scaleChanged and _scale hold a runtime override; until the setter runs, the scale getter
    /// reports startScale.
    /// </summary>
    private bool _scaleChanged = false;
    private Vector2 _scale;

    /// <summary>
    /// _opacityChanged and _opacity hold a runtime override; until the setter runs, the opacity
    /// getter reports startOpacity.
    /// </summary>
    private bool _opacityChanged = false;
    private float _opacity = 1f;
    /// <summary>
    /// Last value pushed by the opacity controller, combined with _opacity in RecalculateOpacity.
    /// </summary>
    private float _parentOpacity = 1f;
    private float _effectiveOpacity = 1f;

    /// <summary>
    /// Set at the end of Start. Before that, opacity changes are stored but not applied, and
    /// GetSpriteArea forces Start.
    /// </summary>
    private bool _started = false;

    private PPMaterial _material;
    private PPSpriteInfo _spriteInfo;
    private PPQuadMesh _mesh;
    private MeshFilter _meshFilter;
    private Renderer _meshRenderer;

    /// <summary>
    /// Corrected and cropped rectangles currently on the mesh: _spriteArea in local units, _uvArea
    /// in texture coordinates.
    /// </summary>
    private Rect _spriteArea;
    private Rect _uvArea;

    public float width
    {
        // Size of the uncropped atlas sprite, or zero before Init has found a frame.
        get { return (_spriteInfo != null) ? (_spriteInfo.spriteArea.width) : (0f); }
    }

    public float height
    {
        get { return (_spriteInfo != null) ? (_spriteInfo.spriteArea.height) : (0f); }
    }

    public Vector2 scale
    {
        get { return _scaleChanged ? (_scale) : (startScale); }
        set
        {
            // An equal value is ignored. Otherwise the quad is reshaped at once with the stored
            // areas, or later in Init if no mesh exists yet.
            if (_scale == value) return;
            _scaleChanged = true;
            _scale = value;

            if (_mesh != null)
                _mesh.Adjust(_spriteArea, _scale, Vector2.zero, _uvArea);
        }
    }

    public float opacity
    {
        get { return _opacityChanged ? (_opacity) : (startOpacity); }
        set
        {
            _opacityChanged = true;
            // The flag is set even when the clamped value is unchanged, so from here on the getter
            // stops returning startOpacity.
            value = Mathf.Clamp01(value);
            // Values within Mathf.Epsilon of the current one are skipped; setting 1.5 when the
            // opacity is already 1 clamps to 1 and returns.
            if (Mathf.Abs(_opacity - value) < Mathf.Epsilon) return;
            _opacity = value;
            // Before Start the value is only stored; Start recalculates once the renderer exists.
            if (!_started) return;
            RecalculateOpacity();
        }
    }

    /// <summary>
    /// Computes the scaled, uncropped rectangle for the scene gizmo. A negative scale mirrors the
    /// rectangle around the origin, so its origin is taken from the far edge: x 10, width 20 and
    /// scale x -1 give x -30 and width 20, covering -30 to -10.
    /// </summary>
    private Rect GetGizmoSpriteArea()
    {
        if (_spriteInfo != null)
        {
            Rect result = _spriteInfo.spriteArea;
            Vector2 scaleVar = scale;
            if (scaleVar != identityScale)
            {
                result.x = scaleVar.x * ((scaleVar.x > 0f) ? (result.x) : (result.x + result.width));
                result.y = scaleVar.y * ((scaleVar.y > 0f) ? (result.y) : (result.y + result.height));
                result.width *= Mathf.Abs(scaleVar.x);
                result.height *= Mathf.Abs(scaleVar.y);
            }

            return result;
        }
        else
        {
            return new Rect(0f, 0f, 0f, 0f);
        }
    }

    public Rect GetSpriteArea()
    {
        // Runs Start early so callers can query the size before the engine starts the component;
        // the result is the uncropped atlas area.
        if (!_started) Start();

        if (_spriteInfo != null) return _spriteInfo.spriteArea;
        else return new Rect();
    }

    /// <summary>
    /// Re-derives both areas from the sprite info after crop changes; does nothing before Start or
    /// without a frame.
    /// </summary>
    public void UpdateCrop()
    {
        if (!_started) return;
        if (_spriteInfo == null) return;

        _spriteArea = _spriteInfo.spriteArea;
        _uvArea = _spriteInfo.uvArea;
        // Positions are snapped before the crop, so crop offsets apply to the snapped rectangle.
        PPGraphicsCore.current.CorrectSpriteArea(ref _spriteArea);
        PPGraphicsCore.current.CorrectUVArea(ref _uvArea, (_material != null) ? (_material.material.mainTexture) : (null));

        if (crop != null)
        {
            // Crop pixels are converted to UV by the UV-per-unit ratio: UV width 0.25 over 64
            // units gives 0.0039 per unit, so left 8 moves xMin by 0.03125.
            float widthK = (_uvArea.width / _spriteArea.width);
            _uvArea.xMin += widthK * crop.left;
            _uvArea.xMax -= widthK * crop.right;

            float heightK = (_uvArea.height / _spriteArea.height);
            // Bottom raises yMin and top lowers yMax, in both rectangles alike.
            _uvArea.yMin += heightK * crop.bottom;
            _uvArea.yMax -= heightK * crop.top;

            // The sprite area is cropped only after the ratios are taken, because the ratios must
            // use the uncropped sizes.
            _spriteArea.xMin += crop.left;
            _spriteArea.xMax -= crop.right;

            _spriteArea.yMin += crop.bottom;
            _spriteArea.yMax -= crop.top;
        }

        _mesh.Adjust(_spriteArea, _scale, Vector2.zero, _uvArea);
    }

    public void Start()
    {
        if (_started) return;

        // Routes the start opacity through the setter so it is clamped and marked changed; before
        // _started this only stores it.
        if (!_opacityChanged)
            opacity = Mathf.Clamp01(startOpacity);

        if (opacityController != null)
            opacityController.Register(this);

        // Assigns through the setter so _scale holds startScale before Init builds the quad with
        // it.
        if (!_scaleChanged)
            scale = startScale;

        // Init runs before _started is set, so RecalculateOpacity, which touches the renderer,
        // only runs once Init has found or added it.
        Init();
        _started = true;
        RecalculateOpacity();
    }

    /// <summary>
    /// Asks the bundle to load the start animation ahead of use, when both the bundle and the name
    /// are set.
    /// </summary>
    public void Preload()
    {
        if (spriteBundle != null && !string.IsNullOrEmpty(startSprite))
            spriteBundle.PreloadAnimation(startSprite);
    }

    private void RecalculateOpacity()
    {
        // Mul01 combines the controller opacity with the local one. At zero the renderer is
        // disabled instead of drawing transparent vertices.
        _effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);

        if (_effectiveOpacity == 0f)
        {
            _meshRenderer.enabled = false;
            return;
        }
        _meshRenderer.enabled = true;

        if (_mesh != null)
        {
            for (int i = _mesh.Colors.Length - 1; i >= 0; --i)
                _mesh.Colors[i].a = (byte)(Mathf.Clamp(Mathf.FloorToInt(256f * _effectiveOpacity), 0, 255));
            // The colour array is assigned back to the mesh so the change reaches rendering.
            _mesh.Mesh.colors32 = _mesh.Colors;
        }
    }

    /// <summary>
    /// Returns the pooled quad to the factory, leaves the controller and drops one reference to the
    /// atlas material.
    /// </summary>
    private void OnDestroy()
    {
        if (_mesh != null)
        {
            PPQuadMeshFactory.Release(_mesh);
            _mesh = null;
        }

        if (opacityController != null)
            opacityController.Unregister(this);

        if (_material != null)
        {
            _material.Release();
            _material = null;
        }
    }

    private void Init()
    {
        PPSpriteAnimation anim;
        // A frame is loaded only when none is held yet; RefreshGraphicsInEditor arranges this by
        // clearing _spriteInfo.
        if ((_spriteInfo == null) && spriteBundle != null && !string.IsNullOrEmpty(startSprite) && spriteBundle.FindAnimation(startSprite, out anim))
        {
            // Any material acquired earlier is released before the atlas material is acquired,
            // keeping the reference count balanced.
            if (_material != null)
                _material.Release();
            _material = anim.atlas.AcquireMaterial();
            // startFrame is clamped into the animation: 7 in a 5-frame animation picks frame 4,
            // and a negative value picks frame 0.
            int frame = Mathf.Clamp(startFrame, 0, anim.frameCount - 1);
            _spriteInfo = anim.atlas.sprites[anim.startIndex + frame];
            _spriteArea = _spriteInfo.spriteArea;
            _uvArea = _spriteInfo.uvArea;
            PPGraphicsCore.current.CorrectSpriteArea(ref _spriteArea);
            PPGraphicsCore.current.CorrectUVArea(ref _uvArea, _material.material.mainTexture);
            if (crop != null)
            {
                float widthK = (_uvArea.width / _spriteArea.width);
                _uvArea.xMin += widthK * crop.left;
                _uvArea.xMax -= widthK * crop.right;

                float heightK = (_uvArea.height / _spriteArea.height);
                _uvArea.yMin += heightK * crop.bottom;
                _uvArea.yMax -= heightK * crop.top;

                _spriteArea.xMin += crop.left;
                _spriteArea.xMax -= crop.right;

                _spriteArea.yMin += crop.bottom;
                _spriteArea.yMax -= crop.top;
            }

            _mesh = PPQuadMeshFactory.Acquire(_spriteArea, _scale, Vector2.zero, _uvArea, this);
        }

        _meshFilter = gameObject.GetComponent<MeshFilter>();
        if (_meshFilter == null)
        {
            _meshFilter = gameObject.AddComponent<MeshFilter>();
        }
        if (_mesh != null)
        {
            _meshFilter.mesh = _mesh.Mesh;
        }

        // A renderer created here gets shadows turned off; an existing renderer keeps its
        // settings.
        _meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if (_meshRenderer == null)
        {
            _meshRenderer = gameObject.AddComponent<MeshRenderer>();
            _meshRenderer.receiveShadows = false;
            _meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        // sharedMaterial shows the atlas material without Unity cloning a per-object copy.
        if (_material != null)
            _meshRenderer.sharedMaterial = _material.material;
    }

    /// <summary>
    /// Drops the quad and frame and runs Init again so changes to the bundle, sprite, frame or crop
    /// appear; Init releases the held material before acquiring again.
    /// </summary>
    [ContextMenu("Refresh Graphics")]
    public void RefreshGraphicsInEditor()
    {
        PPQuadMeshFactory.Release(_mesh);
        _mesh = null;
        _spriteInfo = null;
        Init();
    }

    private void OnDrawGizmos()
    {
        // Runs only in edit mode. The clear-coloured cube gives the sprite a pickable area in the
        // scene view without drawing anything visible.
        if (Application.isPlaying) return;

        Rect spriteArea = GetGizmoSpriteArea();

        Gizmos.color = Color.clear;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(spriteArea.center, new Vector3(spriteArea.width, spriteArea.height, 0f));
    }

    /// <summary>
    /// The controller pushes its opacity here; before Start the value is stored and applied by
    /// Start's RecalculateOpacity.
    /// </summary>
    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        _parentOpacity = value;
        if (_started)
            RecalculateOpacity();
    }

    /// <summary>
    /// Rebuilds both rectangles the way UpdateCrop does when a texture changes, because
    /// CorrectUVArea takes the material's main texture.
    /// </summary>
    void IPPTextureEventListener.TextureUpdated(object handle, Texture texture)
    {
        if (_spriteInfo == null || _material == null || _mesh == null) return;

        _spriteArea = _spriteInfo.spriteArea;
        _uvArea = _spriteInfo.uvArea;
        PPGraphicsCore.current.CorrectSpriteArea(ref _spriteArea);
        PPGraphicsCore.current.CorrectUVArea(ref _uvArea, (_material != null) ? (_material.material.mainTexture) : (null));

        if (crop != null)
        {
            float widthK = (_uvArea.width / _spriteArea.width);
            _uvArea.xMin += widthK * crop.left;
            _uvArea.xMax -= widthK * crop.right;

            float heightK = (_uvArea.height / _spriteArea.height);
            _uvArea.yMin += heightK * crop.bottom;
            _uvArea.yMax -= heightK * crop.top;

            _spriteArea.xMin += crop.left;
            _spriteArea.xMax -= crop.right;

            _spriteArea.yMin += crop.bottom;
            _spriteArea.yMax -= crop.top;
        }

        _mesh.Adjust(_spriteArea, _scale, Vector2.zero, _uvArea);
    }
}
