using System.Collections;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    /// <summary>The adventure map's story: the coroutines its triggers run.</summary>
    public class AdventureMapScript : WorldMapScript
    {
        private IEnumerator OpenMap(string trigger)
        {
            map.UnlockMap();
            yield break;
        }

        private IEnumerator TellNews(string trigger)
        {
            Player.current.variables[trigger] = false;
            Player.current.Save(false);
            yield return map.ShowMessage(Localization.GetMessage("AdventureMapScript." + trigger));
        }
    }
}
