/*
 * Gold reward. It shows the amount with the localized gold word, uses the coin sprite and adds the
 * value to the current player's gold.
 */
namespace BravelandOnline.Core
{
    public class ChestResultGold : ChestResultValue
    {
        public ChestResultGold(int value) : base(value)
        {
        }

        public override string type
        {
            get { return "gold"; }
        }

        public override string iconSprite
        {
            get { return "coin"; }
        }

        public override string GetText()
        {
            return value + " " + RalteNex.Localization.GetMessage("Common.Gold");
        }

        public override void Apply()
        {
            Player.current.AddGold(value);
        }
    }
}
