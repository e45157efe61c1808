/*
 * XP reward that adds its value to the current player's XP. The premium flag only changes the icon
 * and is kept in JSON.
 */
using LitJson;

namespace BravelandOnline.Core
{
    public class ChestResultXP : ChestResultValue
    {
        /// <summary>
        /// True when the reward came from Chest.AddPremiumXPResult.
        /// </summary>
        public bool premium { get; private set; }

        public ChestResultXP(int value, bool premium) : base(value)
        {
            this.premium = premium;
        }

        public override string type
        {
            get { return "xp"; }
        }

        public override string iconSprite
        {
            get { return premium ? "xp_premium" : "xp"; }
        }

        public override string GetText()
        {
            return value + " " + RalteNex.Localization.GetMessage("Common.XP");
        }

        public override void Apply()
        {
            Player.current.AddXP(value);
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            json.Add("premium", premium);
            return json;
        }
    }
}
