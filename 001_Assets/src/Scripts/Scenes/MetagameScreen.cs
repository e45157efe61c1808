/*
 * Screen base that saves the player through SaveManager. Offline players skip saving and get a
 * null result, so callers must handle null.
 */
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class MetagameScreen : GameScreen
    {
        public static new MetagameScreen current
        {
            get { return GameScreen.current as MetagameScreen; }
        }

        public void Save(out ISaveManagerSaveResult result, bool wait)
        {
            if (!player.isOnline)
            {
                result = null;
                return;
            }
            result = SaveManager.current.Save(player, wait);
        }
    }
}
