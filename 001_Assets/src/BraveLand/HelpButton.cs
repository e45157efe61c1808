/*
 * Toggle button: each fired tap flips its kept-pressed state and, when prefsKey is set, stores the
 * new state in PlayerPrefs as 1 or 0.
 */
using UnityEngine;

public class HelpButton : PPSpriteButton
{
    public string prefsKey;

    private bool _lastSelected;

    public bool isSelected
    {
        get { return keepPressed; }
        set { keepPressed = value; }
    }

    private void LateUpdate()
    {
        // The flip is skipped when isSelected already differs from last frame's value, so a state
        // changed elsewhere in the same frame isn't flipped back.
        if (fireAction && isSelected == _lastSelected)
        {
            isSelected = !isSelected;
            if (!string.IsNullOrEmpty(prefsKey))
                PlayerPrefs.SetInt(prefsKey, isSelected ? 1 : 0);
        }

        _lastSelected = isSelected;
    }
}
