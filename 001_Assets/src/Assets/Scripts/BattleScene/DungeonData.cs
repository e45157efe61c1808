using System;

namespace BravelandOnline
{
    /// <summary>A dungeon battle of a campaign: its names for the log, its scene and the enemy's army.</summary>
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
