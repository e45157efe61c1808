using BravelandOnline.Core;

namespace BravelandOnline
{
    /// <summary>A screen of the metagame (the city, the world map), from which the game can be saved to the server.</summary>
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
