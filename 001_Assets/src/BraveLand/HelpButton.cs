using UnityEngine;

/// <summary>
/// A toggle of the battle's corner (help, eye, speed, auto battle), kept in the prefs under prefsKey.
/// </summary>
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
        if (fireAction && isSelected == _lastSelected)
        {
            isSelected = !isSelected;
            if (!string.IsNullOrEmpty(prefsKey))
                PlayerPrefs.SetInt(prefsKey, isSelected ? 1 : 0);
        }

        _lastSelected = isSelected;
    }
}
