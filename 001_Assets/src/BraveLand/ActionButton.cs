using UnityEngine;

/// <summary>
/// The button of a special action of the stack whose turn it is; the user's player selects the action with it.
/// </summary>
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

    /// <summary>Shows the action, usable only when the button is not disabled and the action is available.</summary>
    public void Refresh(out YieldInstruction yi)
    {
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
