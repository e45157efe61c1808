/*
 * Serialized trigger list that WorldMapSceneBuilder copies into its own triggers field in Awake.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class WorldMapScriptTriggers: MonoBehaviour
    {
        public ScriptTrigger[] triggers;
    }
}
