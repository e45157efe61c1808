/*
 * Drives its own PPSprite through Normal, Pressed, Hover and Disabled sprites, and can broadcast
 * each change to sibling components. Update tracks one retained touch, collects the frame's target
 * state in a local and applies it once at the end through ApplyState, which turns Normal and Hover
 * into Pressed while keepPressed is on. ChangeState then plays the matching sprite, falling back
 * to the normal sprite when hover or disabled art is not used. Registering with an opacity
 * controller lets zero opacity block input.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(PPSprite))]
public class PPSpriteButton : PPButtonBase, IPPOpacityControllable
{
    public PPOpacityController OpacityController;

    [PPSpriteProperty]
    public string NormalState;

    [PPSpriteProperty]
    public string PressedState;

    [PPSpriteProperty]
    public string HoverState;

    [PPSpriteProperty]
    public string DisabledState;

    public bool SendStateMessages;

    [SerializeField]
    [FormerlySerializedAs("keepPressed")]
    private bool _keepPressed;

    public bool keepPressed 
    {
        get { return _keepPressed; }
        set 
        { 
            // Assigning the current value again does nothing, so the state is re-applied only on a
            // real change.
            if (_keepPressed == value) return;
            _keepPressed = value;
            if (value)
            {
                // Re-applying the current state through ApplyState turns Normal or Hover into
                // Pressed.
                ApplyState(_state);
            }
            else if (_state == PPButtonState.Pressed)
            {
                // RemovePressed decides whether a touch that is still held keeps the button
                // Pressed.
                RemovePressed();
            }
        }
    }

    /// <summary>
    /// Retained from the moment the touch begins until it ends, and released as soon as the button
    /// stops being touchable.
    /// </summary>
    private PPTouchInfo currentTouch;
    protected PPSprite visual;
    /// <summary>
    /// This class only ever sets it to false, so the Hover state shows the normal sprite.
    /// </summary>
    private bool _supportsHover;
    private bool _supportsDisable;
    /// <summary>
    /// Holds the last IsEnabled value seen, so changes to the public field are detected between
    /// frames.
    /// </summary>
    private bool _isEnabled;
    private PPButtonState _state;
    private bool _parentEnabled = true;

    protected override void Awake()
    {
        base.Awake();
        visual = GetComponent<PPSprite>();
	}

    /// <summary>
    /// Start this instance.
    /// </summary>
    public void Start()
    {
        if (OpacityController != null)
        {
            OpacityController.Register(this);
        }
        // Missing names default from the start sprite; for example, "play" gives "play_tap",
        // "play_hover" and "play_disabled".
        if (string.IsNullOrEmpty(NormalState))
        {
            NormalState = visual.startSprite;
        }        
        if (string.IsNullOrEmpty(PressedState))
        {
            PressedState = NormalState + "_tap";
        }
        if (string.IsNullOrEmpty(HoverState))
        {
            HoverState = NormalState + "_hover";
        }
        if (string.IsNullOrEmpty(DisabledState))
        {
            DisabledState = NormalState + "_disabled";
        }
        _supportsHover = false;
        // Disabled art is used only if the sprite really has it.
        _supportsDisable = visual.HasSprite(DisabledState);
        _isEnabled = IsEnabled;
        ApplyState(_isEnabled ? PPButtonState.Normal : PPButtonState.Disabled);
    }

    /// <summary>
    /// Gets the state.
    /// </summary>
    public PPButtonState state
    {
        get
        {
            return _state;
        }
    }

    public void Update()
    {
        // Stays true only during the frame in which a tap fires.
        this.fireAction = false;
        var newState = PPButtonState.Unknown;
        var touchable = IsEnabled && _parentEnabled && ShouldReceiveInput;
        // Dropping the touch here means a finger that is already down cannot finish a tap once
        // input is blocked.
        if (!touchable && currentTouch != null)
        {
            currentTouch.Release();
            currentTouch = null;
        }
        if (IsEnabled != _isEnabled)
		{
			_isEnabled = IsEnabled;
            newState = IsEnabled ? PPButtonState.Normal : PPButtonState.Disabled;
        }
        // While disabled, only a pending switch to Disabled is applied and touch handling is
        // skipped.
        if (!IsEnabled)
        {
            if (newState != PPButtonState.Unknown)
            {
                ApplyState(newState);
            }
            return;
        }
        var fireAction = false;
        // With TriggerOnCancel set, a cancel on the touch layer fires the tap even when no touch
        // is on this button.
        if (touchable && TriggerOnCancel && TouchLayer.Canceled)
        {
            fireAction = true;
        }
        if (currentTouch != null)
        {
            switch (currentTouch.State)
            {
                case PPTouchState.Canceled:
                    currentTouch.Release();
                    currentTouch = null;
                    newState = PPButtonState.Normal;
                    break;
                case PPTouchState.Ended:
                    try
                    {
                        if (CheckPosition(currentTouch.Position))
                        {
                            fireAction = true;
                            currentTouch.Cancel();
                        }
                    }
                    finally
                    {
                        currentTouch.Release();
                        currentTouch = null;
                        newState = PPButtonState.Normal;
                    }
                    break;
                case PPTouchState.Moved:
                    {
                        // Inside the rectangle requests Pressed and outside requests Hover, which
                        // is drawn with the normal sprite.
                        var isHover = CheckPosition(currentTouch.Position);
                        newState = isHover ? PPButtonState.Pressed : PPButtonState.Hover;
                    }
                    break;
            }
        }
        if (currentTouch == null && touchable)
        {
            var touches = TouchLayer.Touches;
            // Checks the newest touches first and takes the first one that began inside the
            // rectangle.
            for (var i = touches.Count - 1; i >= 0; --i)
            {
                var touch = touches[i];
                if (touch.State != PPTouchState.Began) continue;
                if (CheckPosition(touch.Position))
                {
                    currentTouch = touch.Retain();
                    newState = PPButtonState.Pressed;
                    break;
                }
            }
        }
        if (fireAction)
        {
            this.fireAction = true;
            DoTap();
            // A Tap handler may disable the button, and Disabled is applied now instead of waiting
            // for next frame's change check.
            if (!IsEnabled)
            {
                touchable = false;
                _isEnabled = false;
                newState = PPButtonState.Disabled;
            }
        }
        if (newState != PPButtonState.Unknown)
        {
            ApplyState(newState);
        }
    }

    public void ChangeScale(Vector2 scale)
    {
        visual.scale = scale;
        // The touch rectangle follows the resized sprite area, so hit-testing matches the new art.
        TouchArea = visual.GetSpriteArea();
    }

    private void RemovePressed()
    {
        if (currentTouch != null)
        {
            // A held touch inside the rectangle keeps the button Pressed; a touch outside it, or
            // no touch at all, returns the button to Normal.
            var isHover = CheckPosition(currentTouch.Position);
            if (!isHover)
            {
                ApplyState(PPButtonState.Normal);
            }
            return;
        }
        ApplyState(PPButtonState.Normal);
    }
    private void ApplyState(PPButtonState newState)
    {
        if (keepPressed)
        {
            if (newState == PPButtonState.Normal || newState == PPButtonState.Hover)
            {
                newState = PPButtonState.Pressed;
            }
        }
        ChangeState(newState);
    }
    /// <summary>
    /// Changes the sprite.
    /// </summary>
    /// <param name="normal">Normal.</param>
    /// <param name="pressed">Pressed.</param>
    /// <param name="hover">Hover.</param>
    /// <param name="disabled">Disabled.</param>
    public void ChangeSprite(string normal, string pressed=null, string hover=null, string disabled=null)
    {
        // Null arguments become empty and then take suffixed defaults from the new normal name.
        // Unlike Start, an empty normal name is not replaced by the start sprite.
        NormalState = normal ?? string.Empty;
        PressedState = pressed ?? string.Empty;
        HoverState = hover ?? string.Empty;
        DisabledState = disabled ?? string.Empty;
        if (string.IsNullOrEmpty(PressedState))
        {
            PressedState = NormalState + "_tap";
        }
        if (string.IsNullOrEmpty(HoverState))
        {
            HoverState = NormalState + "_hover";
        }
        if (string.IsNullOrEmpty(DisabledState))
        {
            DisabledState = NormalState + "_disabled";
        }
        _supportsHover = false;
        // Plays the sprite for the current state straight away, so the new art shows without any
        // change of state.
        switch (_state)
        {
            case PPButtonState.Pressed:
                visual.Play(PressedState);
                break;
            case PPButtonState.Hover:
                visual.Play(HoverState);
                break;
            case PPButtonState.Disabled:
                visual.Play(DisabledState);
                break;
            case PPButtonState.Normal:
            default:
                visual.Play(NormalState);
                break;
        }
        // Since _supportsHover was just cleared, a button left in Hover drops back to Normal.
        if (_state == PPButtonState.Hover && !_supportsHover)
        {
            ChangeState(PPButtonState.Normal);
        }
    }

    public void EnableRenderers(bool value)
    {
        foreach(var rnd in GetComponentsInChildren<Renderer>())
        {
            rnd.enabled = value;
        }
    }

    protected override void OnDestroy()
    {
        if (OpacityController != null)
        {
            OpacityController.Unregister(this);
        }
        base.OnDestroy();
    }

    private void ChangeState(PPButtonState state)
    {
        // Asking for the same state again neither replays the sprite nor resends messages.
        if (_state == state) return; // Already in this state
        var prevState = _state;
        _state = state;
        switch (state)
        {
            case PPButtonState.Normal:
                visual.TryPlay(NormalState);
                break;
            case PPButtonState.Pressed:
                visual.TryPlay(PressedState);
                break;
            case PPButtonState.Disabled:
                // Without disabled art, the normal sprite is replayed only when coming from a
                // state other than Normal, because Normal already shows it.
                if (_supportsDisable)
                {
                    visual.TryPlay(DisabledState);
                }
                else if (prevState != PPButtonState.Normal)
                {
                    visual.TryPlay(NormalState);
                }
                break;
            case PPButtonState.Hover:
                if (_supportsHover)
                {
                    visual.TryPlay(HoverState);
                }
                else if (prevState != PPButtonState.Normal)
                {
                    visual.TryPlay(NormalState);
                }
                break;
        }
        if (SendStateMessages)
        {
            // When moving between two states that are not Normal, receivers first get
            // OnButtonStateNormal so they can undo the earlier effect; for example, Pressed to
            // Disabled sends Normal and then Disabled.
            if (state != PPButtonState.Normal && prevState != PPButtonState.Normal)
            {
                SendMessage("OnButtonStateNormal", this, SendMessageOptions.DontRequireReceiver);
            }
            switch (state)
            {
                case PPButtonState.Normal:
                    SendMessage("OnButtonStateNormal", this, SendMessageOptions.DontRequireReceiver);
                    break;
                case PPButtonState.Pressed:
                    SendMessage("OnButtonStatePressed", this, SendMessageOptions.DontRequireReceiver);
                    break;
                case PPButtonState.Disabled:
                    SendMessage("OnButtonStateDisabled", this, SendMessageOptions.DontRequireReceiver);
                    break;
                case PPButtonState.Hover:
                    SendMessage("OnButtonStateHover", this, SendMessageOptions.DontRequireReceiver);
                    break;
            }
        }
    }


    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        // Any positive opacity allows input again, while zero or below blocks it.
        _parentEnabled = value > 0;
    }
}
