/*
 * Serializable description of a dungeon battle: campaign, battle, a scene defaulting to "arena",
 * and enemy units given as a type name and count.
 */
using System;

namespace BravelandOnline
{
    [Serializable]
    public class DungeonData
    {
        [Serializable]
        public struct Unit
        {
            public string type;
            public int count;
        }

        public string campaign;
        public string battle;
        public string scene = "arena";
        public Unit[] enemy;
    }
}
