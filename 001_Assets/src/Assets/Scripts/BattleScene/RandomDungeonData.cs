/*
 * Serializable random dungeon settings: shooter amount, gold bonus coefficient and a conflict
 * exclusion flag.
 */
using System;

namespace BravelandOnline
{
    [Serializable]
    public class RandomDungeonData
    {
        public int amountPlayerShooter = 2;
        public float coeffBonusGold = 1f;
        public bool excludeConflict;
    }
}
