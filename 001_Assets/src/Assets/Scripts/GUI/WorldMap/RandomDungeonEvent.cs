using System.Collections;
using LitJson;
using UnityEngine;

namespace BravelandOnline
{
    /// <summary>
    /// A random dungeon at a node: its start popup shows the reward and that the squad will be drawn; starting it
    /// fights the dungeon with a squad drawn from the player's units. A won battle finishes the event.
    /// </summary>
    public class RandomDungeonEvent : NodeEvent
    {
        public const string PopupPath = "Prefabs/RandomDungeonBattleStartPopup";

        public DungeonData dungeon;
        public RandomDungeonData randomData;

        public override IEnumerator Fire()
        {
            if (isDone)
                yield break;

            var popup = (RandomDungeonBattleStartPopup)Popup.Spawn(Resources.Load<RandomDungeonBattleStartPopup>(PopupPath));
            popup.data = randomData;
            popup.enemy = dungeon.enemy;
            var start = false;
            popup.onStart = () => start = true;
            while (popup)
                yield return null;

            if (start)
                map.LoadBattle(new RandomDungeonBattleConfiguration(dungeon, this, null));
        }

        public override IEnumerator ProcessNotification(JValue notification)
        {
            if (notification.Bool("win"))
                Finish();
            return null;
        }
    }
}
