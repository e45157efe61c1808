/*
 * Serializable settings for squad-limited dungeons. IsAvailableSlot accepts indices 0 to
 * amountSquad-1, which is 0 to 2 by default.
 */
using System;

namespace BravelandOnline
{
    [Serializable]
    public class RestrictedSquadDungeonData
    {
        public int amountSquad = 3;
        public float coeffBonusGold = 1f;

        public bool IsAvailableSlot(int index)
        {
            return index >= 0 && index < amountSquad;
        }
    }
}
