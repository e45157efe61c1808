using System;

namespace BravelandOnline
{
    /// <summary>The army slots of a battle start popup, in slot order.</summary>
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
