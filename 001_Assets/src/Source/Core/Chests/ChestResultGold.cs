using LitJson;

namespace BravelandOnline.Core
{
    public class ChestResultGold : ChestResult
    {
        public int value { get; private set; }

        public ChestResultGold(int value)
        {
            this.value = value;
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

        public override JObject ToJson()
        {
            var json = base.ToJson();
            json.Add("value", value);
            return json;
        }
    }
}
