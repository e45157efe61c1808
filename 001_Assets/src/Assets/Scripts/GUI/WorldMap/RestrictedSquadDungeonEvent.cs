using System.Collections;
using LitJson;
using UnityEngine;

namespace BravelandOnline
{
    /// <summary>
    /// A restricted-squad dungeon at a node: its start popup locks the slots that may not fight; starting it fights
    /// the dungeon with the preset's units in the open slots. A won battle finishes the event.
    /// </summary>
    public class RestrictedSquadDungeonEvent : NodeEvent
    {
        public const string PopupPath = "Prefabs/RestrictedSquadDungeonBattleStartPopup";

        public DungeonData dungeon;
        public RestrictedSquadDungeonData restricteSquadData;

        public override IEnumerator Fire()
        {
            if (isDone)
                yield break;

            var popup = (RestrictedSquadDungeonBattleStartPopup)Popup.Spawn(Resources.Load<RestrictedSquadDungeonBattleStartPopup>(PopupPath));
            popup.data = restricteSquadData;
            popup.enemy = dungeon.enemy;
            var start = false;
            popup.onStart = () => start = true;
            while (popup)
                yield return null;

            if (start)
                map.LoadBattle(new RestrictedSquadDungeonBattleConfiguration(dungeon, this, null));
        }

        public override IEnumerator ProcessNotification(JValue notification)
        {
            if (notification.Bool("win"))
                Finish();
            return null;
        }
    }
}
