/*
 * Runs a battle event on a world-map node. Fire scales each configured enemy count by the node's
 * difficulty and shows a battle-start popup with the scaled army. Only if the player presses start
 * does it build battle slots, load the battle and record the node and event names on BattleScene.
 * ProcessNotification later receives the outcome, finishes the event on a win and shows a win or
 * lose message.
 */
using System.Collections;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class BattleNodeEvent : NodeEvent
    {
        public string arena = "arena";
        public DungeonData.Unit[] enemy;

        public override IEnumerator Fire()
        {
            float difficulty = map.GetNodeDifficulty(node);
            var army = new DungeonData.Unit[enemy.Length];
            for (int i = 0; i < enemy.Length; i++)
            {
                army[i].type = enemy[i].type;
                // The count is rounded and never goes below one. For example, 3 × 0.4 = 1.2 rounds
                // to 1, and 1 × 0.2 = 0.2 rounds to 0, which is then raised to 1.
                army[i].count = Mathf.Max(1, Mathf.RoundToInt(enemy[i].count * difficulty));
            }

            var popup = (BattleStartPopup)Popup.Spawn(map.battleStartPopupPrototype);
            popup.enemy = army;
            bool start = false;
            popup.onStart = () => start = true;
            // start stays false unless onStart runs before the popup closes, so dismissing the
            // popup any other way cancels the battle.
            yield return Utilities.WaitForPopup(popup);

            if (!start)
                yield break;

            var slots = new BattleSlotConfiguration[army.Length];
            for (int i = 0; i < army.Length; i++)
            {
                slots[i] = new BattleSlotConfiguration { creature = CreatureMetadata.Find(army[i].type), count = army[i].count };
            }
            map.LoadBattle(new WorldMapBattleConfiguration(arena, slots));
            BattleScene.nodeName = node.name;
            BattleScene.eventName = eventName;
        }

        public override IEnumerator ProcessNotification(JValue notification)
        {
            bool win = notification.Bool("win");
            if (win)
                Finish();
            // The lose text gets the notification's round value as its first format argument.
            yield return map.ShowMessage(win ? Localization.GetMessage("BattleNodeEvent.Win")
                : string.Format(Localization.GetMessage("BattleNodeEvent.Lose"), notification.Int("round")));
        }
    }
}
