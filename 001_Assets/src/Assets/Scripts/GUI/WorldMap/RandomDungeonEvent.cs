/*
 * Dungeon event that spawns the random-dungeon start popup loaded from Resources and passes it
 * randomData. Its battle configuration is built from the dungeon and this event.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class RandomDungeonEvent : DungeonNodeEvent
    {
        public RandomDungeonData randomData;

        protected override BattleStartPopup SpawnPopup()
        {
            // The prefab is loaded from Resources on every spawn, and the cast needs its root to
            // carry a RandomDungeonBattleStartPopup.
            var popup = (RandomDungeonBattleStartPopup)Popup.Spawn(Resources.Load<RandomDungeonBattleStartPopup>("Prefabs/RandomDungeonBattleStartPopup"));
            popup.data = randomData;
            return popup;
        }

        protected override BattleConfiguration CreateConfiguration()
        {
            return new RandomDungeonBattleConfiguration(dungeon, this, null);
        }
    }
}
