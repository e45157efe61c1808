/*
 * Sets up the random dungeon battle start popup: it keeps the current squad composition, says a
 * squad will be created, and shows the bonus gold percent from data (a coefficient of 0.25 shows
 * as 25).
 */
using BravelandOnline.Core;
using RalteNex;
using System;
using UnityEngine;

namespace BravelandOnline
{
    public class RandomDungeonBattleStartPopup : BattleStartPopup
    {
        public RandomDungeonData data = null;

        protected override void ConfigurePlayerPanel()
        {
            // overwrite canceled to save squad composition
        }

        protected override void ConfigureRefillText()
        {
            refillText.text = Localization.GetMessage("RandomDungeonBattleStartPopup.SquadWillCreated");
        }

        protected override void ConfigureRewardLabel()
        {
            // Without data the reward label keeps its existing text.
            if (data != null)
            {
                rewardLabel.text = String.Format(Localization.GetMessage("RandomDungeonBattleStartPopup.GoldPercent"), Mathf.RoundToInt(data.coeffBonusGold * 100));
            }
        }
    }
}
