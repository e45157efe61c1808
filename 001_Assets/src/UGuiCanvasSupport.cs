/*
 * Drives a uGUI canvas's CanvasGroup from an opacity that combines its own setting with a value
 * pushed by an opacity controller, and turns interaction off when the result is zero. At Start it
 * initializes the UGuiEventSystem singleton, assigns the canvas a camera and detaches the group
 * from parent groups.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas), typeof(CanvasGroup), typeof(UGuiGraphicRaycaster))]
public class UGuiCanvasSupport : MonoBehaviour, IPPOpacityControllable, IPPOpaque
{
    CanvasGroup _canvasGroup;

    [SerializeField]
    float _opacity = 1f;
    float _effectiveOpacity = 1f;
    float _parentOpacity = 1f;

    CanvasGroup canvasGroup
    {
        get
        {
            // Fetched lazily, so controller callbacks that arrive before Start still find the
            // group.
            return _canvasGroup ? _canvasGroup : _canvasGroup = gameObject.GetComponent<CanvasGroup>();
        }
    }

    public float opacity
    {
        get { return _opacity; }
        set
        {
            value = Mathf.Clamp01(value);
            // Skips recalculation when the clamped value has not changed.
            if (value == _opacity)
                return;

            _opacity = value;
            RecalculateOpacity();
        }
    }

    void Start()
    {
        GlobalSingletonBehaviour<UGuiEventSystem>.Initialize();

        GetComponent<Canvas>().worldCamera = PPGraphicsCore.FindCameraFor(gameObject);
        // Parent CanvasGroups would multiply the alpha again. Parent opacity arrives only through
        // ControllerOpacityChanged.
        canvasGroup.ignoreParentGroups = true;
        RecalculateOpacity();
    }

    void RecalculateOpacity()
    {
        _effectiveOpacity = PPUtilities.Mul01(_parentOpacity, _opacity);
        canvasGroup.alpha = _effectiveOpacity;
        // A fully transparent canvas also stops accepting input.
        canvasGroup.interactable = _effectiveOpacity > 0f;
    }

    void IPPOpacityControllable.ControllerOpacityChanged(float value)
    {
        _parentOpacity = value;
        RecalculateOpacity();
    }
}
