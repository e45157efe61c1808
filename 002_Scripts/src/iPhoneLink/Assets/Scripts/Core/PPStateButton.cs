/*
 * Uses the same touch tracking as the sprite button but changes no sprites: each state change is
 * only broadcast as an OnButtonState message to components on the same GameObject. State changes
 * at once at each step of Update rather than being collected for the end. Hover and Disabled are
 * entered only when SupportsHover or SupportsDisable is set; otherwise the button falls back to
 * Normal.
 */
using UnityEngine;

[RequireComponent(typeof(PPSprite))]
public class PPStateButton : PPButtonBase, IPPOpacityControllable
{
    public bool SupportsHover;
    public bool SupportsDisable;
    public PPOpacityController OpacityController;

    private PPTouchInfo currentTouch;
    private bool _isEnabled;
    private PPButtonState _state;    
    private bool _parentEnabled = true;
    /// <summary>
    /// While on, Update forces Pressed at the end of each enabled frame in which no tap fired.
    /// </summary>
    public bool keepPressed = false;

    /// <summary>
    /// Start this instance.
    /// </summary>
    public void Start()
    {
        if (OpacityController != null)
        {
            OpacityController.Register(this);
        }
        _isEnabled = IsEnabled;
        // Without SupportsDisable, a disabled button still starts in Normal.
        ChangeState(_isEnabled || !SupportsDisable ? PPButtonState.Normal : PPButtonState.Disabled);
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
        this.fireAction = false;
        var touchable = IsEnabled && _parentEnabled && ShouldReceiveInput;
        // Releasing here keeps a held finger from finishing a tap once input is blocked.
        if (!touchable && currentTouch != null)
        {
            currentTouch.Release();
            currentTouch = null;
        }
        if (IsEnabled != _isEnabled)
		{
			_isEnabled = IsEnabled;
			ChangeState(IsEnabled || !SupportsDisable ? PPButtonState.Normal : PPButtonState.Disabled);
        }
        if (!IsEnabled)
        {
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
                    ChangeState(PPButtonState.Normal);
                    break;
                case PPTouchState.Ended:
                    try
                    {
                        // Unlike the sprite button, the touch is not cancelled after a hit; it is
                        // released and the state returns to Normal either way.
                        if (CheckPosition(currentTouch.Position))
                        {
                            fireAction = true;
                        }
                    }
                    finally
                    {
                        currentTouch.Release();
                        currentTouch = null;
                        ChangeState(PPButtonState.Normal);
                    }
                    break;
                case PPTouchState.Moved:
                    {
                        var isInside = CheckPosition(currentTouch.Position);
                        ChangeState(isInside ? PPButtonState.Pressed : (SupportsHover ? PPButtonState.Hover : PPButtonState.Normal));
                    }
                    break;
            }
        }
        if (currentTouch == null && touchable)
        {
            var touches = TouchLayer.Touches;
            // Checks the newest touches first and retains the first one that began inside the
            // rectangle.
            for (var i = touches.Count - 1; i >= 0; --i)
            {
                var touch = touches[i];
                if (touch.State != PPTouchState.Began) continue;
                if (CheckPosition(touch.Position))
                {
                    currentTouch = touch.Retain();
                    ChangeState(PPButtonState.Pressed);
                    break;
                }
            }
        }
        if (fireAction)
        {
            this.fireAction = true;
            DoTap();
            // A Tap handler that disables the button is handled now. Without SupportsDisable, the
            // button keeps whatever state it already had.
            if (!IsEnabled)
            {
                touchable = false;
                _isEnabled = false;
                if (SupportsDisable)
                {
                    ChangeState(PPButtonState.Disabled);
                }
            }
        }

        // On the frame a tap fires, forcing Pressed is skipped, so the state set by the Ended case
        // stays until the next frame.
        if (keepPressed && !fireAction)
        {
            if (this.state != PPButtonState.Pressed)
            {
                this.ChangeState(PPButtonState.Pressed);
            }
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

    protected virtual void ChangeState(PPButtonState state)
    {
        if (_state == state) return; // Already in this state
        var prevState = _state;
        _state = state;
        // When moving between two states that are not Normal, listeners first get
        // OnButtonStateNormal to undo the earlier effect; for example, Pressed to Hover sends
        // Normal and then Hover.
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

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        _parentEnabled = value > 0;
    }
}
