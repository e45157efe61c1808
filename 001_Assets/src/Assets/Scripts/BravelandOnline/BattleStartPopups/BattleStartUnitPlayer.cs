/*
 * Player-side slot that opens a unit info popup for its creature on tap. The tap handler is
 * cleared when the slot is not clickable, is empty or has no popup prototype.
 */
using BravelandOnline.Core;

namespace BravelandOnline
{
    public class BattleStartUnitPlayer : BattleStartUnit
    {
        public UnitInfoShortPopup unitInfoPopupPrototype;

        public override void Set(CreatureMetadata creature, int count, bool clickable)
        {
            base.Set(creature, count, clickable);

            if (button)
                button.Tap = clickable && creature && unitInfoPopupPrototype ? (b => ShowInfo()) : (System.Action<PPButtonBase>)null;
        }

        private void ShowInfo()
        {
            var popup = (UnitInfoShortPopup)Popup.Spawn(unitInfoPopupPrototype);
            popup.creature = creature;
        }
    }
}
