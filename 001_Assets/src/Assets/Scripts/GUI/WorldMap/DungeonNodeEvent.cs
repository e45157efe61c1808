/*
 * Shared flow for dungeon events on a node. Fire skips finished events, asks the subclass for a
 * popup and fills it with the dungeon's enemies. It loads the subclass's battle configuration only
 * if the player starts. A winning notification finishes the event.
 */
using System.Collections;
using LitJson;

namespace BravelandOnline
{
    public abstract class DungeonNodeEvent : NodeEvent
    {
        public DungeonData dungeon;

        protected abstract BattleStartPopup SpawnPopup();

        protected abstract BattleConfiguration CreateConfiguration();

        public override IEnumerator Fire()
        {
            if (isDone)
                yield break;

            var popup = SpawnPopup();
            popup.enemy = dungeon.enemy;
            var start = false;
            popup.onStart = () => start = true;
            yield return Utilities.WaitForPopup(popup);

            if (start)
                map.LoadBattle(CreateConfiguration());
        }

        public override IEnumerator ProcessNotification(JValue notification)
        {
            if (notification.Bool("win"))
                Finish();
            // Returns null rather than a coroutine, so callers get no enumerator to run for a
            // dungeon result.
            return null;
        }
    }
}
