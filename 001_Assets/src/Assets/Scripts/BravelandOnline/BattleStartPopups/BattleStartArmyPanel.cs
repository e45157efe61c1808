/*
 * Holds a row of unit slots. UpdateSlots stamps each non-null slot with its array index before
 * passing it to the callback, so callers can map it to army data.
 */
using System;

namespace BravelandOnline
{
    public class BattleStartArmyPanel : UnityEngine.MonoBehaviour
    {
        public BattleStartUnit[] slots;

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
