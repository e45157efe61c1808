using System.Collections;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    /// <summary>The adventure map's story: the coroutines its triggers run, each given the variable that set it off.</summary>
    public class AdventureMapScript : WorldMapScript
    {
        /// <summary>Opens every node of the map.</summary>
        private IEnumerator OpenMap(string trigger)
        {
            map.UnlockMap();
            yield break;
        }

        /// <summary>Tells the player the story's news once: the message of the variable, which is then cleared.</summary>
        private IEnumerator TellNews(string trigger)
        {
            Player.current.variables[trigger] = false;
            yield return map.ShowMessage(Localization.GetMessage("AdventureMapScript." + trigger));
        }
    }
}
