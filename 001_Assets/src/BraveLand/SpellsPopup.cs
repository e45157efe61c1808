/*
 * Popup listing spells as slots cloned from a prototype, laid out in a row centred on the slots
 * parent. Tapping an enabled slot records its spell and closes the popup. OnClose hands the chosen
 * spell, or null when none was chosen, to onResult once.
 */
using System;
using UnityEngine;

public class SpellsPopup : Popup
{
    public Transform slots;
    public SpellsSlotBase slotPrototype;
    public float slotSpacing = 90f;
    public PPButtonBase closeButton;

    [NonSerialized]
    public Action<Spell> onResult;

    private Spell _chosen;

    public static SpellsPopup Open(SpellsPopup prototype, BattlePlayerBase player, Spell[] spells)
    {
        var popup = (SpellsPopup)Spawn(prototype);
        for (var i = 0; spells != null && i < spells.Length; i++)
        {
            var slot = Instantiate(popup.slotPrototype, popup.slots);
            slot.name = spells[i].className;
            slot.gameObject.SetActive(true);
            // Slots are centred on zero: with 3 spells and spacing 90, x is -90, 0 and 90.
            slot.transform.localPosition = new Vector3((i - (spells.Length - 1) * 0.5f) * popup.slotSpacing, 0f, 0f);
            slot.spell = spells[i];

            var button = slot.GetComponent<PPButtonBase>();
            if (button)
            {
                // Declared inside the loop body so each Tap lambda captures its own spell rather
                // than the shared index.
                var spell = spells[i];
                // Spells costing more runes than the player has stay visible but disabled unless
                // unlimitedSpells is set.
                button.IsEnabled = spell.runeCost <= player.runes || BattlePlayerBase.unlimitedSpells;
                button.Tap = b => popup.Choose(spell);
            }
        }

        return popup;
    }

    protected override void OnConfigure()
    {
        if (closeButton)
            closeButton.Tap = CloseHandler;
    }

    private void Choose(Spell spell)
    {
        _chosen = spell;
        Close();
    }

    protected override void OnClose()
    {
        // onResult is cleared before it is invoked, so closing again can't report a second time.
        var result = onResult;
        onResult = null;
        if (result != null)
            result(_chosen);
    }
}
