/*
 * Sprite button bound to a battle action. Refresh hides the button when no action is set.
 * Otherwise it enables the button only when it is not disabled and the action is available.
 * Selection is cleared whenever the button is hidden or disabled.
 */
using UnityEngine;

public class ActionButton : PPSpriteButton
{
    [System.NonSerialized]
    public ActionBase action;

    [System.NonSerialized]
    public bool isDisabled;

    public bool isSelected
    {
        get { return keepPressed; }
        set { keepPressed = value; }
    }

    public void Refresh(out YieldInstruction yi)
    {
        // The output is always null here.
        yi = null;

        var visible = action != null;
        if (gameObject.activeSelf != visible)
            gameObject.SetActive(visible);

        if (!visible)
        {
            isSelected = false;
            return;
        }

        IsEnabled = !isDisabled && action.IsAvailable();
        if (!IsEnabled)
            isSelected = false;
    }
}
