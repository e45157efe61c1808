/*
 * Popup that summarizes a finished battle from the static BattleResult: title, gold, xp, an
 * optional PvP rating change, item resources, and a healing notice unless noHealing is set. OK is
 * invoked once, when the popup closes.
 */
using System;
using System.Linq;
using BravelandOnline;
using RalteNex;
using UnityEngine;

public class BattleEndPopup : Popup
{
    public PPTextMesh titleLabel;
    public PPTextMesh goldLabel;
    public PPTextMesh xpLabel;
    public PPTextMesh ratingLabel;
    public PPTextMesh resourcesLabel;
    public GameObject healing;
    public PPButtonBase okButton;

    [NonSerialized]
    public Action OK;

    [NonSerialized]
    public bool isPvpBattle;

    [NonSerialized]
    public bool noHealing;

    protected override void OnConfigure()
    {
        titleLabel.text = Localization.GetMessage(BattleResult.win ? "BattleEndPopup.Victory" : "BattleEndPopup.Defeat");
        goldLabel.text = BattleResult.gold.ToString();
        xpLabel.text = BattleResult.xp.ToString();

        if (ratingLabel)
        {
            // The label is shown only for PvP battles that have a rating change; otherwise it is
            // hidden.
            ratingLabel.gameObject.SetActive(isPvpBattle && BattleResult.ratingDelta != null);
            // The format +0;-0;0 always shows a sign: 5 becomes +5, −3 becomes −3 and 0 stays 0.
            if (isPvpBattle && BattleResult.ratingDelta != null)
                ratingLabel.text = BattleResult.ratingDelta.Value.ToString("+0;-0;0");
        }

        if (resourcesLabel && BattleResult.itemResources != null)
            resourcesLabel.text = string.Join(", ", BattleResult.itemResources.Select(r => Localization.GetMessage("ItemResources." + r.id + ".Title") + " x" + r.count));

        if (healing)
            healing.SetActive(!noHealing);

        okButton.Tap = b =>
        {
            // Disabled first so a second tap cannot close the popup again.
            okButton.IsEnabled = false;
            Close();
        };
    }

    protected override void OnClose()
    {
        // Cleared before the call so the callback runs at most once, even if OnClose is reached
        // again.
        var ok = OK;
        OK = null;
        if (ok != null)
            ok();
    }
}
