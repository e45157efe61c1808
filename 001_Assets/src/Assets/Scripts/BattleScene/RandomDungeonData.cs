using System;

namespace BravelandOnline
{
    /// <summary>A random dungeon: the player's squad is drawn from the units the player has, with this many shooters.</summary>
    [Serializable]
    public class RandomDungeonData
    {
        public int amountPlayerShooter = 2;
        public float coeffBonusGold = 1f;
        public bool excludeConflict;
    }
}
