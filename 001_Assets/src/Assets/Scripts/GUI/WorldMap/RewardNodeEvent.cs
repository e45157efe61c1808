/*
 * Grants the configured gold and finishes the event, then waits for a reward popup with the
 * localized gold text and the given icon.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    public class RewardNodeEvent : NodeEvent
    {
        public int gold;
        public PPSpriteBundle iconBundle;
        public string icon;

        public override IEnumerator Fire()
        {
            Player.current.AddGold(gold);
            // Gold and the done flag are applied before the popup appears, so closing the popup
            // changes neither.
            Finish();
            yield return Utilities.WaitForPopup(RewardPopup.Create(string.Format(Localization.GetMessage("RewardNodeEvent.Gold"), gold), iconBundle, icon));
        }
    }
}
