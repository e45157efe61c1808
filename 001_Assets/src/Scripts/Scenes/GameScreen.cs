/*
 * Base screen that waits for the player to load and locks controls while any popup is open.
 */
using System.Collections;
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class GameScreen : SingletonBehaviour<GameScreen>
    {
        private bool _lockedByPopups;

        public Player player
        {
            get { return Player.current; }
        }

        public bool controlsLocked { get; protected set; }

        protected virtual IEnumerator Start()
        {
            while (!player.isLoaded)
                yield return null;
        }

        protected virtual void Update()
        {
            bool popups = PopupBase.popupsCount > 0;
            // Only a lock made here is tracked. If controls were already locked when a popup
            // opened, this code neither locks nor later unlocks them. For example, Leave locks,
            // then a popup opens and closes, and controls stay locked.
            if (popups && !_lockedByPopups && CheckIdle())
            {
                _lockedByPopups = true;
                LockControls();
            }
            else if (!popups && _lockedByPopups)
            {
                _lockedByPopups = false;
                UnlockControls();
            }
        }

        protected virtual bool CheckIdle()
        {
            return !controlsLocked;
        }

        protected virtual void LockControls()
        {
            controlsLocked = true;
        }

        protected virtual void UnlockControls()
        {
            controlsLocked = false;
        }
    }
}
