using System;

namespace BravelandOnline
{
    /// <summary>A restricted-squad dungeon: only the first amountSquad slots of the player's army fight.</summary>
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
