/*
 * Diamond reward that keeps a source string, passes it to AddDiamonds and saves it in JSON. Its
 * text pairs the count with the localized diamond word.
 */
using LitJson;

namespace BravelandOnline.Core
{
    public class ChestResultDiamonds : ChestResultValue
    {
        public string source { get; private set; }

        public ChestResultDiamonds(int value, string source) : base(value)
        {
            this.source = source;
        }

        public override string type
        {
            get { return "diamonds"; }
        }

        public override string iconSprite
        {
            get { return "diamond"; }
        }

        public override string GetText()
        {
            // The count chooses among the three localized diamond word forms passed to Decline.
            return value + " " + RalteNex.PPText.Decline(value, RalteNex.Localization.GetMessage("Common.Diamond"),
                RalteNex.Localization.GetMessage("Common.DiamondGenitive"), RalteNex.Localization.GetMessage("Common.DiamondGenitivePlural"));
        }

        public override void Apply()
        {
            Player.current.AddDiamonds(value, "Chest", source);
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            // Added after the type and value fields written by the base classes.
            json.Add("source", source);
            return json;
        }
    }
}
