using System.Collections;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    /// <summary>Gold lying at a node: the hero takes it when he comes, and the event is done.</summary>
    public class RewardNodeEvent : NodeEvent
    {
        public int gold;
        public PPSpriteBundle iconBundle;
        public string icon;

        public override IEnumerator Fire()
        {
            Player.current.AddGold(gold);
            Finish();
            yield return Utilities.WaitForPopup(RewardPopup.Create(string.Format(Localization.GetMessage("RewardNodeEvent.Gold"), gold), iconBundle, icon));
        }
    }
}
