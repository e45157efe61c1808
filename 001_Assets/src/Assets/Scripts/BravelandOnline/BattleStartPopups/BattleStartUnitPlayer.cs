using BravelandOnline.Core;

namespace BravelandOnline
{
    /// <summary>A slot of the player's army in a battle start popup: a tap on its unit tells what the unit is.</summary>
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
