/*
 * Button that shows the player's rune count and stays pressed while selected; UpdatePlayer
 * refreshes the label and disables the button for any side other than the user's or when the
 * special button isn't available.
 */
using UnityEngine;

public class SpellsButton : PPSpriteButton
{
    public PPTextMesh runesLabel;

    public bool isSelected
    {
        get { return keepPressed; }
        set { keepPressed = value; }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Enable()
    {
        IsEnabled = true;
    }

    public void Disable()
    {
        // Disabling also clears the selection, so the button never stays pressed while disabled.
        IsEnabled = false;
        isSelected = false;
    }

    public void Unselect()
    {
        isSelected = false;
    }

    public void UpdatePlayer(BattlePlayerBase player)
    {
        if (runesLabel)
            runesLabel.text = player.runes.ToString();

        if (player.side != PlayerSide.Player || !player.isSpecialButtonAvailable)
            Disable();
    }
}
