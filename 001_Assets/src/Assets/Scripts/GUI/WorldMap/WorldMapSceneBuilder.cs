/*
 * In Awake, wires the scene's objects into the WorldMap: builder, script, nodes container and, if
 * not already set, the view and its world camera. It also decides which top bars to use and copies
 * triggers from a WorldMapScriptTriggers on the same object. The rare-animation timing fields are
 * read by WorldMapUnitRare.
 */
using UnityEngine;


namespace BravelandOnline
{
    public class WorldMapSceneBuilder: MonoBehaviour
    {
        public TopBars bars;
        public WorldMap map;
        public WorldMapView view;
        public Camera worldCamera;
        public WorldMapScript script;
        public Transform nodes;

        [System.NonSerialized]
        public ScriptTrigger[] triggers;

        public float minRareTime;
        public float maxRareTime;
        public float rarePlaySpeed = 1.0f;

        #region MonoBehavior

        protected virtual void Awake()
        {
            if(bars)
            {
                // If the map has no active top bars, this scene's bars take over. An inactive
                // reference, such as a prefab, is instantiated first, and the copy keeps its name.
                if(!map.topBars.gameObject.activeInHierarchy)
                {
                    if(!bars.gameObject.activeInHierarchy)
                    {
                        var b = Instantiate(bars);
                        b.name = bars.name;
                        bars = b;
                    }

                    map.topBars = bars;
                }
                else
                {
                    // If the map already has active bars, those are kept, and an active duplicate
                    // from this scene is destroyed so only one set remains.
                    if(bars.gameObject.activeInHierarchy)
                        Destroy(bars.gameObject);

                    bars = map.topBars;
                }
            }

            var t = GetComponent<WorldMapScriptTriggers>();
            if(t)
                triggers = t.triggers;

            map.builder = this;
            map.script = script;
            map.nodesContainer = nodes;

            // An existing view or camera is left in place. These are only filled in when missing.
            if(view && !map.view)
                map.view = view;

            if(view && !view.worldCamera)
                view.worldCamera = worldCamera;
        }

        #endregion
    }
}
