/*
 * Provides the restricted-squad dungeon battle start popup and a player slot that can be locked.
 * After the base panel setup, after each change of picked units and after each preset change,
 * every slot is passed to LockSlots, which locks the slots that data marks as unavailable. The
 * refill text states how many squads may be used.
 */
using BravelandOnline.Core;
using RalteNex;
using System;
using UnityEngine;

namespace BravelandOnline
{
    public class RestrictedSquadBattleStartUnitPlayer : BattleStartUnitPlayer
    {
        public PPSprite lockLabel;

        public override void Set(CreatureMetadata creature, int count, bool clickable)
        {
            // Set hides the lock label, so a reused slot starts unlocked and LockSlots locks it
            // again if it is still unavailable.
            base.Set(creature, count, clickable);
            lockLabel.opacity = 0f;
        }

        /// <summary>
        /// Shows the lock, hides the shade and removes the tap handler so the slot cannot be used.
        /// </summary>
        public void Lock()
        {
            lockLabel.opacity = 1;
            shadeSprite.opacity = 0;
            button.ShouldReceiveInput = false;
            button.Tap = null;
        }        
    }

    public class RestrictedSquadDungeonBattleStartPopup : BattleStartPopup
    {
        [NonSerialized]
        public RestrictedSquadDungeonData data;

        protected override void ConfigurePlayerPanel()
        {
            base.ConfigurePlayerPanel();
            _playerPanel.UpdateSlots(LockSlots);
        }

        protected override void ConfigureRefillText()
        {
            // Five or more squads use the message without a count; below that, the count is shown
            // with the noun declined to match it.
            if (data.amountSquad >= 5)
            {
                refillText.text = String.Format(Localization.GetMessage("RestrictedSquadDungeonBattleStartPopup.WinUsingAll"));
            }
            else
            {
                refillText.text = String.Format(Localization.GetMessage("RestrictedSquadDungeonBattleStartPopup.WinUsingOnly"), data.amountSquad, PPText.Decline(data.amountSquad, Localization.GetMessage("Common.Squad"), Localization.GetMessage("Common.SquadGenitive"), Localization.GetMessage("Common.SquadGenitivePlural")));
            }
        }

        protected override void ConfigureRewardLabel()
        {
            if (data != null)
            {
                rewardLabel.text = String.Format(Localization.GetMessage("RestrictedSquadDungeonBattleStartPopup.GoldPercent"), Mathf.RoundToInt(data.coeffBonusGold * 100));
            }
        }

        protected override void OnUnitsPickedChanged(Player player)
        {
            base.OnUnitsPickedChanged(player);
            _playerPanel.UpdateSlots(LockSlots);
        }

        protected override void OnChangePreset()
        {
            base.OnChangePreset();
            _playerPanel.UpdateSlots(LockSlots);
        }        

        void LockSlots(BattleStartUnit slot)
        {
            var rsp = slot as RestrictedSquadBattleStartUnitPlayer;
            // Slots of other types cast to null and are left alone.
            if (rsp && !data.IsAvailableSlot(rsp.index))
            {
                rsp.Lock();
            }
        }
    }
}
