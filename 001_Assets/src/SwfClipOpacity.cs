/*
 * Combines its own opacity with a value pushed by an opacity controller and writes the result into
 * the alpha of the clip's tint. Before Start, values are only stored. Start registers with the
 * controller and applies them.
 */
using UnityEngine;

[RequireComponent(typeof(FTRuntime.SwfClip))]
public class SwfClipOpacity : MonoBehaviour, IPPOpacityControllable, IPPOpaque
{
    bool _started;
    FTRuntime.SwfClip _clip;

    public PPOpacityController opacityController;

    float _opacity = 1.0f;
    float _parentOpacity = 1.0f;
    float _effectiveOpacity = 1.0f;

    public float opacity
    {
        get { return _opacity; }
        set
        {
            // Clamped to 0..1; before Start the value is only recorded.
            _opacity = Mathf.Clamp01(value);
            if (!_started)
                return;

            RecalculateOpacity();
        }
    }

    void Start()
    {
        // A second Start call returns here instead of registering with the controller twice.
        if (_started)
            return;
        _started = true;

        _clip = GetComponent<FTRuntime.SwfClip>();

        if (opacityController)
            opacityController.Register(this);

        RecalculateOpacity();
    }

    void OnDestroy()
    {
        if (opacityController)
            opacityController.Unregister(this);
    }

    void RecalculateOpacity()
    {
        // PPUtilities.Mul01 merges the controller's value with the local one. Both start at 1.
        _effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
        if (_clip != null)
        {
            var color = _clip.tint;
            color.a = _effectiveOpacity;
            _clip.tint = color;
        }
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        _parentOpacity = value;
        if (_started)
            RecalculateOpacity();
    }
}
