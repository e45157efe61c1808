using System;

namespace BravelandOnline
{
    /// <summary>The army slots of a battle start popup, in slot order.</summary>
    public class BattleStartArmyPanel : UnityEngine.MonoBehaviour
    {
        public BattleStartUnit[] slots;

        /// <summary>Calls update on each slot, as after the slots were set.</summary>
        public void UpdateSlots(Action<BattleStartUnit> update)
        {
            for (int i = 0; slots != null && i < slots.Length; i++)
            {
                if (slots[i])
                {
                    slots[i].index = i;
                    update(slots[i]);
                }
            }
        }
    }
}
