/*
 * Dungeon battle setup that keeps the player's own squad but lets only some slots take part, as
 * RestrictedSquadDungeonData.IsAvailableSlot decides. Gold uses the dungeon data's bonus
 * coefficient, and a win is logged to PlatformExtrasManager. When node and event names are set,
 * the world map gets the round count and win flag. Battle start and end are written to the player
 * action log under the restricted squad keys.
 */
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline
{
    public class RestrictedSquadDungeonBattleConfiguration : DungeonBattleConfiguration
    {
        private RestrictedSquadDungeonData _restrictedSquadDungeonData;

        public RestrictedSquadDungeonBattleConfiguration(DungeonData data, RestrictedSquadDungeonEvent ev, List<BattleSlotConfiguration> savedEnemy)
            : base(data, ev, savedEnemy)
        {
            _restrictedSquadDungeonData = ev.restricteSquadData;
        }

        /// <summary>
        /// Asks the base for the slot first; when the base has one but the index is not allowed, it
        /// returns false, and the out slot still holds the base value, so callers must check the
        /// result.
        /// </summary>
        public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
        {
            bool together_func = base.GetPlayerSlot(index, out slot);
            if (!together_func)
                return together_func;

            if (!_restrictedSquadDungeonData.IsAvailableSlot(index))
            {
                return false;
            }

            return together_func;
        }
        public override void ConfigureBattleResult(BattleScene scene)
        {
            BattleConfiguration.ConfigureBattleResultBase(scene, _restrictedSquadDungeonData.coeffBonusGold, 1f);

            if (BattleResult.win)
            {
                PlatformExtrasManager.current.LogWinDungeon(_campaign, _battle);
            }

            // The notification needs a live battle scene and both names; the payload is the
            // current round and the win flag.
            if (SingletonBehaviour<BattleScene>.current != null &&
                !string.IsNullOrEmpty(nodeName) && !string.IsNullOrEmpty(eventName))
            {
                string currNodeName = nodeName;
                string currEventName = eventName;

                JObject data = new JObject(2);
                data.Add("countRound", SingletonBehaviour<BattleScene>.current.currentRound);
                data.Add("win", BattleResult.win);

                WorldMap.NotifyEvent(currNodeName, currEventName, data);
            }
        }

        public override void BattleStart(BattleScene scene)
        {
            JObject log = new JObject(4);
            log.Add("campaign", _campaign);
            log.Add("dungeon", _battle);
            // Logs the player's configured army, because this mode does not replace it.
            log.Add("army", BattleConfiguration.GetPlayerArmyLog());
            log.Add("enemyArmy", GetEnemyArmyLog());
            Player.current.LogAction("battle.restrictedSquad_dungeon.start", log);
        }

        public override void BattleEnd(BattleScene scene, bool win)
        {
            JObject log = new JObject();
            log.Add("campaign", _campaign);
            log.Add("dungeon", _battle);
            BattleConfiguration.FillBattleEndLog(scene, log);
            Player.current.LogAction("battle.restrictedSquad_dungeon.end", log);
            // The same two player flags are set as in the random dungeon, after the end log is
            // written.
            Player.current.needCheckNode = true;
            Player.current.lastBattleWin = win;
        }
    }
}
