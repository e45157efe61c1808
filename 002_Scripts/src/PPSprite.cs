/*
 * Draws one sprite frame from an atlas on a generated mesh and steps through named frame
 * animations looked up in a sprite bundle. Playing an animation builds a pending play state and
 * registers the sprite with the sprite manager. ApplyNewState, reached from DoUpdate, DoLateUpdate
 * or Apply, swaps that pending state into the current one, picks the material and shows the
 * starting frame. DoUpdate then advances frames by elapsed time, fires named events and slot
 * handlers, and unregisters once nothing is left to play. Scale, offset, color and opacity read
 * their start values until first set, and opacity is multiplied with a controller-supplied parent
 * opacity before reaching the mesh.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

[AddComponentMenu("PP Graphics/Sprite")]
[ExecuteInEditMode]
public class PPSprite : MonoBehaviour, IPPOpacityControllable, IPPOpaque {
    /// <summary>
    /// A material request paired with a sharing flag; when the material is non-null and shared is
    /// false, UpdateMaterial asks the atlas for a per-sprite instance material instead of a shared
    /// one.
    /// </summary>
    private struct MaterialPair {
        public Material material;
        public bool shared;
    }

    /// <summary>
    /// Built-in event names passed to Event callbacks: started fires when a pending state is
    /// applied, finished when a non-looping animation runs past its last frame, stopped when a
    /// state that is still playing gets replaced.
    /// </summary>
    public const string StartedEvent = "@started";
    public const string FinishedEvent = "@finished";
    public const string StoppedEvent = "@stopped";

    [HideInInspector]
    public PPSpriteBundle spriteBundle;
    /// <summary>
    /// Animation name that Start queues when no other animation is pending; GetSpriteArea (before
    /// Start) and Preload also fall back to it.
    /// </summary>
    [HideInInspector]
    public string startSprite;
    [HideInInspector]
    public Vector2 startScale = Vector2.one;
    [HideInInspector]
    public Vector2 startOffset = Vector2.zero;
    [HideInInspector]
    public Color startColor = Color.white;
    [HideInInspector]
    public float startOpacity = 1;
    [HideInInspector]
    public PPOpacityController opacityController;
    /// <summary>
    /// Used only while the material stack is empty; baseMaterialInstance true means the atlas
    /// builds a per-sprite instance of this material rather than a shared one.
    /// </summary>
    [HideInInspector]
    public Material baseMaterial;
    [HideInInspector]
    public bool baseMaterialInstance;

    /// <summary>
    /// _opacity is this sprite's own value and _parentOpacity the controller's; _effectiveOpacity
    /// is their Mul01 product and becomes the mesh vertex alpha.
    /// </summary>
    float _opacity = 1;
    float _parentOpacity = 1;
    float _effectiveOpacity = 1;

    /// <summary>
    /// Each changed flag makes its getter return the backing field instead of the start value.
    /// </summary>
    bool _scaleChanged;
    Vector2 _scale;
    bool _offsetChanged;
    Vector2 _offset;
    bool _opacityChanged;
    bool _colorChanged;
    Color _color;

    /// <summary>
    /// Set at the end of Start; before that the opacity and color setters only store values and
    /// leave the mesh and renderer alone.
    /// </summary>
    internal bool _started;

    /// <summary>
    /// _material is the material currently held and is released before being replaced;
    /// _instanceMaterial refers to the same object when it is a per-sprite instance and is null
    /// when the material is shared.
    /// </summary>
    PPMaterial _material;
    PPInstanceMaterial _instanceMaterial;
    PPSpriteInfo _sprite;
    PPSpriteAtlas _atlas;

    PPSpriteMesh _mesh;
    MeshFilter _meshFilter;
    Renderer _meshRenderer;

    /// <summary>
    /// _state is the animation on screen; _newState is queued by Play and, while IsReady, is moved
    /// into _state by ApplyNewState.
    /// </summary>
    PPSpritePlayState _state;
    PPSpritePlayState _newState;

    /// <summary>
    /// Created on the first PushMaterial; its top entry takes precedence over baseMaterial.
    /// </summary>
    Stack<MaterialPair> _materialStack;

    public Vector2 scale {
        get {
            return _scaleChanged ? _scale : startScale;
        }
        // Resizes the existing mesh for the current sprite, then refreshes slot positions in both
        // the pending and the current state so attached slots follow the new size.
        set {
            if (_scale == value) {
                return;
            }

            _scaleChanged = true;
            _scale = value;

            if (_mesh != null && _sprite != null) {
                var uvArea = _sprite.uvArea;
                var spriteArea = _sprite.spriteArea;

                PPGraphicsCore.current.CorrectUVArea(ref uvArea, _material.material.mainTexture);
                PPGraphicsCore.current.CorrectSpriteArea(ref spriteArea);

                // Uses the new scale together with the offset getter, so an offset that was never
                // set still contributes startOffset.
                _mesh.AdjustSize(_sprite, _atlas, _scale, offset);
            }

            _newState.RefreshSlots(this);
            _state.RefreshSlots(this);
        }
    }

    public Vector2 offset {
        get {
            return _offsetChanged ? _offset : startOffset;
        }
        set {
            if (_offset == value) {
                return;
            }

            _offsetChanged = true;
            _offset = value;

            if (_mesh != null && _sprite != null) {
                var uvArea = _sprite.uvArea;
                var spriteArea = _sprite.spriteArea;

                PPGraphicsCore.current.CorrectUVArea(ref uvArea, _material.material.mainTexture);
                PPGraphicsCore.current.CorrectSpriteArea(ref spriteArea);

                // Mirrors the scale setter: the scale getter supplies startScale if scale has
                // never been set.
                _mesh.AdjustSize(_sprite, _atlas, scale, _offset);
            }

            _newState.RefreshSlots(this);
            _state.RefreshSlots(this);
        }
    }

    public float opacity {
        get {
            return _opacityChanged ? _opacity : startOpacity;
        }
        // Values are clamped to 0..1 before comparing, so 1.5 is stored as 1; a change smaller
        // than Mathf.Epsilon is ignored, although the changed flag is still set.
        set {
            _opacityChanged = true;
            value = Mathf.Clamp01(value);

            if (Mathf.Abs(_opacity - value) < Mathf.Epsilon) {
                return;
            }

            _opacity = value;
            if (!_started) {
                return;
            }

            RecalculateColor();
        }
    }

    public Color color {
        get {
            return _colorChanged ? _color : startColor;
        }
        // Only the RGB part reaches the mesh; GetMeshColor overwrites alpha with the effective
        // opacity.
        set {
            _colorChanged = true;
            if (_color == value) {
                return;
            }

            _color = value;
            if (!_started) {
                return;
            }

            RecalculateColor();
        }
    }

    /// <summary>
    /// Reports the pending animation as soon as Play has queued it, before ApplyNewState has shown
    /// it.
    /// </summary>
    public PPSpriteAnimation currentAnimation {
        get {
            return _newState.IsReady ? _newState.Animation : _state.Animation;
        }
    }

    public int currentFrame {
        get {
            return _newState.IsReady ? _newState.CurrentFrame : _state.CurrentFrame;
        }
    }

    public event System.Action<PPSprite> onAnimationChanged;

    public Rect GetSpriteArea() {
        return GetSpriteArea(scale, offset);
    }

    /// <summary>
    /// Measures the first frame of the pending animation, otherwise the current sprite; before
    /// Start it falls back to startSprite's first frame so the editor gizmo has a size, and with
    /// nothing to measure it returns an empty rect.
    /// </summary>
    public Rect GetSpriteArea(Vector2 scale, Vector2 offset) {
        PPSpriteInfo si = null;
        PPSpriteAtlas atlas = null;
        if (_newState.IsReady && _newState.Animation != null) {
            atlas = _newState.Animation.atlas;
            si = atlas.sprites[_newState.Animation.startIndex];
        } else {
            si = _sprite;
            atlas = _atlas;
        }

        PPSpriteAnimation anim;
        if (si == null && !_started && spriteBundle != null && !string.IsNullOrEmpty(startSprite) && spriteBundle.FindAnimation(startSprite, out anim)) {
            atlas = anim.atlas;
            si = atlas.sprites[anim.startIndex];
        }

        if (si != null) {
            return PPSpriteMesh.CalculateSpriteArea(si, atlas, scale, offset);
        } else {
            return new Rect(0, 0, 0, 0);
        }
    }

    /// <summary>
    /// Sets scale and offset together so the mesh is resized and slots refreshed once instead of
    /// twice; nothing happens when neither value differs.
    /// </summary>
    public void SetScaleOffset(Vector2 scale, Vector2 offset) {
        var dirty = false;
        if (_scale != scale) {
            _scaleChanged = true;
            _scale = scale;

            dirty = true;
        }

        if (_offset != offset) {
            _offsetChanged = true;
            _offset = offset;

            dirty = true;
        }

        if (!dirty) {
            return;
        }

        if (_mesh != null && _sprite != null) {
            var uvArea = _sprite.uvArea;
            var spriteArea = _sprite.spriteArea;

            PPGraphicsCore.current.CorrectUVArea(ref uvArea, _material.material.mainTexture);
            PPGraphicsCore.current.CorrectSpriteArea(ref spriteArea);

            _mesh.AdjustSize(_sprite, _atlas, this.scale, _offset);
        }

        _newState.RefreshSlots(this);
        _state.RefreshSlots(this);
    }

    public bool HasSprite(string spriteName) {
        PPSpriteAnimation anim;
        return !string.IsNullOrEmpty(spriteName) && spriteBundle != null && spriteBundle.FindAnimation(spriteName, out anim);
    }

    public bool ChangeBundle(PPSpriteBundle newBundle) {
        return this.ChangeBundle(newBundle, (string)null);
    }

    /// <summary>
    /// Plays the given name even when the bundle is unchanged; the return value only reports
    /// whether the bundle changed. A null name makes Play queue an empty state, which clears the
    /// sprite.
    /// </summary>
    public bool ChangeBundle(PPSpriteBundle newBundle, string name) {
        if (spriteBundle == newBundle) {
            this.Play(name);
            return false;
        }

        spriteBundle = newBundle;
        this.Play(name);
        return true;
    }

    /// <summary>
    /// Preloads the atlas material for the pending animation, otherwise the current one, otherwise
    /// looks up startSprite in the bundle.
    /// </summary>
    public void Preload() {
        if (_newState.IsReady) {
            if (_newState.Animation != null) {
                _newState.Animation.atlas.PreloadMaterial();
            }
        } else if (_state.IsReady) {
            if (_state.Animation != null) {
                _state.Animation.atlas.PreloadMaterial();
            }
        } else if (!string.IsNullOrEmpty(startSprite) && spriteBundle != null) {
            spriteBundle.PreloadAnimation(startSprite);
        }
    }

    /// <summary>
    /// On a failed lookup an empty ready state is queued instead, so the next ApplyNewState
    /// releases the mesh and material and the sprite shows nothing; the method then returns false.
    /// </summary>
    public bool Play(string name) {
        if (!TryPlay(name)) {
            _newState.Cleanup();
            _newState = new PPSpritePlayState() {
                IsReady = true
            };
            _newState.Initialize();

            if (onAnimationChanged != null) {
                onAnimationChanged(this);
            }

            RegisterForUpdate(this);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Unlike Play, a failed lookup returns false and leaves both the current and the pending state
    /// untouched.
    /// </summary>
    public bool TryPlay(string name) {
        if (string.IsNullOrEmpty(name) || spriteBundle == null) {
            return false;
        }

        PPSpriteAnimation animation;
        if (!spriteBundle.FindAnimation(name, out animation)) {
            return false;
        }

        _newState.Cleanup();
        _newState = NewAnimationState(animation);

        if (onAnimationChanged != null) {
            onAnimationChanged(this);
        }

        RegisterForUpdate(this);
        return true;
    }

    /// <summary>
    /// Attaches to the pending state when there is one, so a callback added right after Play
    /// belongs to the new animation; ignored when neither state is ready.
    /// </summary>
    public void Event(string name, PPSpriteEventCallback callback) {
        if (!_newState.IsReady && !_state.IsReady) {
            return;
        }

        if (_newState.IsReady) {
            _newState.AddEvent(name, callback);
        } else {
            _state.AddEvent(name, callback);
        }
    }

    /// <summary>
    /// Routes the handler to the pending state when one exists, otherwise to the current state,
    /// each with its own final flag; ignored when neither is ready.
    /// </summary>
    public void SlotHandler(string name, PPSpriteSlotHandlerCallback callback) {
        if (!_newState.IsReady && !_state.IsReady) {
            return;
        }

        if (_newState.IsReady) {
            _newState.AddSlotHandler(name, callback, this, false);
        } else {
            _state.AddSlotHandler(name, callback, this, true);
        }
    }

    /// <summary>
    /// Sets seconds per frame as the reciprocal, e.g. 24 fps gives about 0.0417 s; zero or negative
    /// values are ignored.
    /// </summary>
    public void Fps(float value) {
        if (!_newState.IsReady && !_state.IsReady || value <= 0) {
            return;
        }

        if (_newState.IsReady) {
            _newState.FrameTime = 1f / value;
        } else {
            _state.FrameTime = 1f / value;
        }
    }

    /// <summary>
    /// PlaySpeed scales deltaTime in DoUpdate; 0 is accepted and freezes frame advance, negative
    /// values are ignored.
    /// </summary>
    public void Speed(float value) {
        if (!_newState.IsReady && !_state.IsReady || value < 0) {
            return;
        }

        if (_newState.IsReady) {
            _newState.PlaySpeed = value;
        } else {
            _state.PlaySpeed = value;
        }
    }

    /// <summary>
    /// Effective seconds per frame, e.g. FrameTime 0.1 at speed 2 gives 0.05.
    /// </summary>
    public float GetTimePerFrame() {
        return _newState.IsReady ? _newState.FrameTime / _newState.PlaySpeed : _state.FrameTime / _state.PlaySpeed;
    }

    public PPSpriteAnimationCookie GetCookie() {
        if (_newState.IsReady) {
            return _newState.GetCookie();
        } else if (_state.IsReady) {
            return _state.GetCookie();
        } else {
            return null;
        }
    }

    /// <summary>
    /// Each push rebuilds the material from the new top entry; PopMaterial falls back to the entry
    /// below or to baseMaterial.
    /// </summary>
    public void PushMaterial(Material material, bool shared) {
        if (_materialStack == null) {
            _materialStack = new Stack<MaterialPair>(1);
        }

        _materialStack.Push(new MaterialPair {
            material = material,
            shared = shared
        });
        this.UpdateMaterial(true);
    }

    public void PopMaterial() {
        if (_materialStack == null || _materialStack.Count == 0) {
            return;
        }

        _materialStack.Pop();
        this.UpdateMaterial(true);
    }

    /// <summary>
    /// Returns early when the material is the same and either it is null or its sharing mode
    /// already matches, since baseMaterialInstance stores the inverse of shared.
    /// </summary>
    public void ChangeMaterial(Material material, bool shared) {
        if (baseMaterial == material && (!material || baseMaterialInstance != shared)) {
            return;
        }

        baseMaterial = material;
        baseMaterialInstance = !shared;
        this.UpdateMaterial(true);
    }

    /// <summary>
    /// Loops because a started callback run inside ApplyNewState can call Play and queue yet
    /// another state, which is then applied in the same call.
    /// </summary>
    public void Apply() {
        if (!_started) {
            this.Start();
        }

        while (_newState.IsReady) {
            this.ApplyNewState();
        }
    }

    /// <summary>
    /// Start values go through the property setters so the mesh and slots pick them up; _started is
    /// set only afterwards, so the opacity and color setters skip RecalculateColor and a single
    /// recalculation runs at the end.
    /// </summary>
    internal void Start() {
        if (_started) {
            return;
        }

        if (!_opacityChanged) {
            opacity = Mathf.Clamp01(startOpacity);
        }

        if (!_colorChanged) {
            color = startColor;
        }

        if (opacityController != null) {
            opacityController.Register(this);
        }

        if (!_scaleChanged) {
            scale = startScale;
        }

        if (!_offsetChanged) {
            offset = startOffset;
        }

        _started = true;

        this.RecalculateColor();
        SetupInitialAnimation();
    }

    /// <summary>
    /// Skipped when Play already queued an animation before Start; a missing or unknown startSprite
    /// queues an empty state.
    /// </summary>
    private void SetupInitialAnimation() {
        if (_newState.IsReady) {
            return;
        }

        _newState.Cleanup();

        PPSpriteAnimation animation;
        if (string.IsNullOrEmpty(startSprite) || spriteBundle == null || !spriteBundle.FindAnimation(startSprite, out animation)) {
            _newState = new PPSpritePlayState {
                IsReady = true
            };
            _newState.Initialize();
        } else {
            _newState = NewAnimationState(animation);
        }

        if (onAnimationChanged != null) {
            onAnimationChanged(this);
        }

        RegisterForUpdate(this);
    }

    /// <summary>
    /// Frame rate falls back in order: the animation's fps, the configured default,
    /// Application.targetFrameRate, then the screen refresh rate; e.g. animation fps 0 with a
    /// default of 12 gives FrameTime 1/12 s.
    /// </summary>
    private PPSpritePlayState NewAnimationState(PPSpriteAnimation animation) {
        var fps = animation.fps;
        if (fps <= 0) {
            fps = PPGraphicsCore.current.configuration.defaultAnimationFps;
        }
        if (fps <= 0) {
            fps = Application.targetFrameRate;
        }
        if (fps <= 0) {
            fps = Screen.currentResolution.refreshRate;
        }

        var state = new PPSpritePlayState {
            Bundle = spriteBundle,
            IsReady = true,
            Animation = animation,
            FrameTime = 1f / fps,
            Loop = animation.loop,
            IsPlaying = true
        };
        state.Initialize();

        return state;
    }

    private Color GetMeshColor() {
        var meshColor = _color;
        meshColor.a = _effectiveOpacity;
        return meshColor;
    }

    /// <summary>
    /// A zero effective opacity disables the renderer and returns before the mesh color is touched;
    /// any other value re-enables it and rewrites the vertex color.
    /// </summary>
    private void RecalculateColor() {
        _effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);

        if (_meshRenderer) {
            if (_effectiveOpacity == 0) {
                _meshRenderer.enabled = false;
                return;
            }

            _meshRenderer.enabled = true;
        }

        if (_mesh != null) {
            _mesh.AdjustColor(_sprite, _atlas, GetMeshColor());
        }
    }

    /// <summary>
    /// Init reattaches the mesh and material; OnDisable releases the material, so UpdateMaterial
    /// reacquires one here, which only happens if an atlas is already known.
    /// </summary>
    private void OnEnable() {
        this.Init();
        if (_material == null) {
            this.UpdateMaterial(true);
        }
    }

    /// <summary>
    /// Detaches and frees the mesh and material so a disabled sprite holds no atlas material.
    /// </summary>
    private void OnDisable() {
        if (_meshFilter != null) {
            _meshFilter.mesh = null;
        }

        if (_meshRenderer != null) {
            _meshRenderer.sharedMaterial = null;
        }

        if (_mesh != null) {
            _mesh.Dispose();
            _mesh = null;
        }

        if (_material != null) {
            _material.Release();
            _material = null;
            _instanceMaterial = null;
        }
    }

    /// <summary>
    /// Drops the controller registration, pushed materials and every animation-changed subscriber.
    /// </summary>
    private void OnDestroy() {
        if (opacityController != null) {
            opacityController.Unregister(this);
        }

        if (_materialStack != null) {
            _materialStack.Clear();
        }

        onAnimationChanged = null;
    }

    /// <summary>
    /// Adds a MeshFilter and MeshRenderer when missing; an added renderer has shadows turned off.
    /// </summary>
    private void Init() {
        _meshFilter = GetComponent<MeshFilter>();
        if (_meshFilter == null) {
            _meshFilter = gameObject.AddComponent<MeshFilter>();
        }

        if (_mesh != null) {
            _meshFilter.mesh = _mesh.mesh;
        }

        _meshRenderer = GetComponent<MeshRenderer>();
        if (_meshRenderer == null) {
            _meshRenderer = gameObject.AddComponent<MeshRenderer>();
            _meshRenderer.receiveShadows = false;
            _meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
        }

        if (_material != null) {
            _meshRenderer.sharedMaterial = _material.material;
        }
    }

    /// <summary>
    /// Applying a pending state takes the whole tick. Otherwise time is accumulated and one frame
    /// is stepped per FrameTime, e.g. FrameTime 0.1 with a scaled dt of 0.25 advances two frames
    /// and keeps 0.05. Events fire for every frame passed, but the mesh is updated once at the end.
    /// </summary>
    internal void DoUpdate() {
        if (_newState.IsReady) {
            this.ApplyNewState();
            return;
        }

        if (!_state.IsReady || !_state.IsPlaying) {
            PPSprite.UnregisterForUpdate(this);
            return;
        }

        // Cleared every tick so the cookie lists only events reached in this tick.
        if (_state.cookie != null) {
            _state.cookie.currentEvents.Clear();
        }

        var dt = Time.deltaTime;
        dt *= _state.PlaySpeed;

        var lastFrame = _state.CurrentFrame;

        _state.TimeSinceLastFrame += dt;
        while (_state.TimeSinceLastFrame >= _state.FrameTime) {
            _state.CurrentFrame++;
            _state.TimeSinceLastFrame -= _state.FrameTime;

            // Stops one frame before PlayTo: with PlayTo 5 the step to frame 5 is undone and
            // playback ends on frame 4.
            if (_state.PlayTo > 0 && _state.CurrentFrame == _state.PlayTo) {
                _state.CurrentFrame--;
                _state.IsPlaying = false;
                break;
            }

            if (_state.CurrentFrame >= _state.Animation.frameCount) {
                if (_state.Loop) {
                    // Looping wraps to loopReturn plus the overflow, e.g. frameCount 8, loopReturn
                    // 2, frame 8 becomes 2.
                    _state.CurrentFrame = _state.Animation.loopReturn + (_state.CurrentFrame % _state.Animation.frameCount);
                    _state.LoopedTimes++;
                } else {
                    // A non-looping animation holds its last frame, marks the cookie finished and
                    // fires the finished event.
                    _state.CurrentFrame = _state.Animation.frameCount - 1;
                    _state.IsPlaying = false;
                    if (_state.cookie != null) {
                        _state.cookie.isFinished = true;
                    }
                    if (_state.events != null) {
                        EventCallback(_state.events, PPSprite.FinishedEvent);
                    }
                    break;
                }
            }

            var animationEvents = _state.Animation.events;
            if (animationEvents != null) {
                for (int i = 0; i < animationEvents.Length; i++) {
                    if (animationEvents[i].frame == _state.CurrentFrame) {
                        if (_state.cookie != null) {
                            _state.cookie.currentEvents.Add(animationEvents[i].name);
                        }
                        if (_state.events != null) {
                            EventCallback(_state.events, animationEvents[i].name);
                        }
                    }
                }
            }
        }

        if (_state.CurrentFrame != lastFrame) {
            this.SetSprite(_state.Animation.startIndex + _state.CurrentFrame);
            _state.SlotHandlerCallback(PPSpriteSlotEventType.Normal, this, false);
        }

        // Keeps the manager updating this sprite only while something plays or a new state is
        // queued.
        if (!_state.IsPlaying && !_newState.IsReady) {
            PPSprite.UnregisterForUpdate(this);
        }
    }

    /// <summary>
    /// Applies any state queued during this frame's updates, repeating while callbacks keep
    /// queueing new ones.
    /// </summary>
    internal void DoLateUpdate() {
        while (_newState.IsReady) {
            this.ApplyNewState();
        }
    }

    private static void RegisterForUpdate(PPSprite sprite) {
        GlobalSingleton<PPSpriteManager>.current.RegisterForUpdate(sprite);
    }

    private static void UnregisterForUpdate(PPSprite sprite) {
        GlobalSingleton<PPSpriteManager>.current.UnregisterForUpdate(sprite);
    }

    /// <summary>
    /// Entries with an empty key sit at the front of the list and receive every event. The named
    /// entries are located with a binary search, which may land anywhere in a run of equal keys, so
    /// the index walks back to the first match and then calls each match in order.
    /// </summary>
    private void EventCallback(List<KeyValuePair<string, PPSpriteEventCallback>> events, string eventName) {
        var i = 0;
        while (i < events.Count && string.IsNullOrEmpty(events[i].Key)) {
            if (events[i].Value != null) {
                events[i].Value(eventName, this);
            }
            i++;
        }

        var index = PPSpritePlayState.BinarySearchFirst(events, eventName);
        if (index < 0) {
            return;
        }

        index--;
        while (index >= 0 && events[index].Key == eventName) {
            index--;
        }

        var j = index + 1;
        while (j < events.Count && events[j].Key == eventName) {
            if (events[j].Value != null) {
                events[j].Value(eventName, this);
            }
            j++;
        }
    }

    /// <summary>
    /// Ends the old state (stopped event only if it was still playing, plus the Finished slot
    /// callback) before moving the pending state in. An empty animation frees the mesh and
    /// material; otherwise the material is prepared before SetSprite, which reads it, and then
    /// started and starting-frame events fire.
    /// </summary>
    private void ApplyNewState() {
        if (_state.IsReady) {
            if (_state.events != null && _state.IsPlaying) {
                this.EventCallback(_state.events, PPSprite.StoppedEvent);
            }

            _state.SlotHandlerCallback(PPSpriteSlotEventType.Finished, this, false);
        }

        _state.Cleanup();
        _newState.Transfer(ref _state);

        if (_state.Animation == null) {
            if (_meshFilter != null) {
                _meshFilter.mesh = null;
            }

            if (_meshRenderer != null) {
                _meshRenderer.sharedMaterial = null;
            }

            if (_material != null) {
                _material.Release();
                _material = null;
                _instanceMaterial = null;
            }

            if (_mesh != null) {
                _mesh.Dispose();
                _mesh = null;
            }
            _atlas = null;
            return;
        }

        _atlas = _state.Animation.atlas;

        this.UpdateMaterial(false);
        this.SetSprite(_state.CurrentFrame + _state.Animation.startIndex);

        if (_state.events != null) {
            this.EventCallback(_state.events, PPSprite.StartedEvent);
            var animationEvents = _state.Animation.events;
            if (animationEvents != null && animationEvents.Length > 0) {
                for (int i = 0, j = animationEvents.Length; i < j; i++) {
                    if (animationEvents[i].frame == _state.CurrentFrame) {
                        this.EventCallback(_state.events, animationEvents[i].name);
                    }
                }
            }
        }

        _state.SlotHandlerCallback(PPSpriteSlotEventType.Started, this, false);
    }

    /// <summary>
    /// With recreate false an existing instance material is only reconfigured for the new atlas.
    /// When the atlas hands back the material already held, the extra acquisition is released so
    /// each Acquire stays matched by one Release.
    /// </summary>
    private void UpdateMaterial(bool recreate) {
        if (!_atlas) {
            return;
        }

        if (!recreate && _instanceMaterial != null) {
            _atlas.ReconfigureInstanceMaterial(_instanceMaterial);
            return;
        }

        MaterialPair pair;
        if (_materialStack != null && _materialStack.Count > 0) {
            pair = _materialStack.Peek();
        } else {
            pair = new MaterialPair {
                material = baseMaterial,
                shared = !baseMaterialInstance
            };
        }

        if (pair.material && !pair.shared) {
            if (_material != null) {
                _material.Release();
            }

            _instanceMaterial = _atlas.AcquireInstanceMaterial(pair.material);
            _material = _instanceMaterial;
            if (_meshRenderer != null) {
                _meshRenderer.sharedMaterial = _material.material;
            }
        } else {
            PPMaterial newMaterial = _atlas.AcquireMaterial(pair.material);
            if (newMaterial != _material) {
                if (_material != null) {
                    _material.Release();
                }

                _material = newMaterial;
                _instanceMaterial = null;
                if (_meshRenderer != null) {
                    _meshRenderer.sharedMaterial = newMaterial.material;
                }
            } else {
                newMaterial.Release();
            }
        }
    }

    /// <summary>
    /// Out-of-range indices are ignored. The mesh is built on the first sprite and given to the
    /// MeshFilter, and later frames adjust it in place.
    /// </summary>
    private void SetSprite(int index) {
        if (_atlas == null || index < 0 || index >= _atlas.sprites.Length) {
            return;
        }

        _sprite = _atlas.sprites[index];

        var uvArea = _sprite.uvArea;
        var spriteArea = _sprite.spriteArea;

        PPGraphicsCore.current.CorrectUVArea(ref uvArea, _material.material.mainTexture);
        PPGraphicsCore.current.CorrectSpriteArea(ref spriteArea, _sprite.scale);

        if (_mesh != null) {
            _mesh.AdjustSprite(_sprite, _atlas, this.scale, this.offset, this.GetMeshColor());
        } else {
            _mesh = new PPSpriteMesh(_sprite, _atlas, this.scale, this.offset, this.GetMeshColor());

            var filter = GetComponent<MeshFilter>();
            if (filter != null) {
                filter.mesh = _mesh.mesh;
            }
        }
    }

    /// <summary>
    /// In edit mode draws a fully transparent cube over the sprite area in local space, giving the
    /// sprite selectable bounds in the scene view.
    /// </summary>
    private void OnDrawGizmos() {
        if (Application.isPlaying) {
            return;
        }

        var area = GetSpriteArea();
        Gizmos.color = Color.clear;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(area.center, new Vector3(area.width, area.height, 0));
    }

    /// <summary>
    /// Before Start the parent opacity is only stored; Start's RecalculateColor then applies it.
    /// </summary>
    void IPPOpacityControllable.ControllerOpacityChanged(float value) {
        _parentOpacity = value;

        if (_started) {
            this.RecalculateColor();
        }
    }
}
