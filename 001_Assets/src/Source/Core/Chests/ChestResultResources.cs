using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    /// <summary>An amount of one item resource (Tables.ItemResources).</summary>
    public class ChestResultResources : ChestResult
    {
        public string id { get; private set; }

        public int value { get; private set; }

        public ChestResultResources(string id, int value)
        {
            this.id = id;
            this.value = value;
        }

        /// <summary>The resource at that index of Tables.ItemResources.</summary>
        public ChestResultResources(int resource, int value) : this(Tables.ItemResources[resource].Id, value)
        {
        }

        public override string type
        {
            get { return "resources"; }
        }

        public override string iconSprite
        {
            get { return Tables.ItemResources[Tables.FindItemResourceIndex(id)].Icon; }
        }

        public override string GetText()
        {
            return Localization.GetMessage("ItemResources." + id + ".Title") + " x" + value;
        }

        public override void Apply()
        {
            Player.current.AddItemResource(id, value);
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            json.Add("id", id);
            json.Add("value", value);
            return json;
        }
    }
}
