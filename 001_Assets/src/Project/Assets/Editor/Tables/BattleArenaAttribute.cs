/*
 * Fills an editor string selector with one entry per battle arena scene, keyed by the scene's file
 * name without extension.
 */
using System.Collections.Generic;
using BravelandOnline.Editor;
using RalteNex;

namespace BravelandOnline
{
    public class BattleArenaAttribute : StringSelectAttribute
    {
        public BattleArenaAttribute()
        {
        }

        public override void FillItems(List<KeyValuePair<string, string>> items)
        {
            foreach (string scenePath in EditorTablesCache.GetBattleArenaScenes())
            {
                string arena = PPIoUtilities.GetFilenameWithoutExtension(scenePath);
                // The label drops the first seven characters and turns dots into slashes, so
                // battle.forest.night shows as forest/night. A name under seven characters makes
                // Substring throw.
                items.Add(new KeyValuePair<string, string>(arena, arena.Substring("battle.".Length).Replace('.', '/')));
            }
        }
    }
}
