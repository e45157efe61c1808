/*
 * Item resource reward identified by resource id. The int constructor turns an index into
 * Tables.ItemResources into that entry's id.
 */
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    public class ChestResultResources : ChestResultValue
    {
        public string id { get; private set; }

        public ChestResultResources(string id, int value) : base(value)
        {
            this.id = id;
        }

        /// <summary>
        /// resource is an index into Tables.ItemResources, not an id.
        /// </summary>
        public ChestResultResources(int resource, int value) : this(Tables.ItemResources[resource].Id, value)
        {
        }

        public override string type
        {
            get { return "resources"; }
        }

        public override string iconSprite
        {
            // Looks the id up again in Tables.ItemResources each time the icon is read.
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
            // Only the id is stored, so the JSON does not depend on the table's index order.
            json.Add("id", id);
            return json;
        }
    }
}
