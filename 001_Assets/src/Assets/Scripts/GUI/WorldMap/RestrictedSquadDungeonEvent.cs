using UnityEngine;

namespace BravelandOnline
{
    /// <summary>
    /// Dungeon event that spawns the restricted-squad start popup from Resources and hands it
    /// restricteSquadData. Its battle is configured from the dungeon and this event.
    /// </summary>
    public class RestrictedSquadDungeonEvent : DungeonNodeEvent
    {
        public RestrictedSquadDungeonData restricteSquadData;

        protected override BattleStartPopup SpawnPopup()
        {
            // Loaded from Resources on each spawn; the prefab must cast to
            // RestrictedSquadDungeonBattleStartPopup.
            var popup = (RestrictedSquadDungeonBattleStartPopup)Popup.Spawn(Resources.Load<RestrictedSquadDungeonBattleStartPopup>("Prefabs/RestrictedSquadDungeonBattleStartPopup"));
            popup.data = restricteSquadData;
            return popup;
        }

        protected override BattleConfiguration CreateConfiguration()
        {
            return new RestrictedSquadDungeonBattleConfiguration(dungeon, this, null);
        }
    }
}
