/*
 * Base for rewards that carry one int amount, written to JSON as "value" beside the type.
 */
using LitJson;

namespace BravelandOnline.Core
{
    public abstract class ChestResultValue : ChestResult
    {
        public int value { get; private set; }

        protected ChestResultValue(int value)
        {
            this.value = value;
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            json.Add("value", value);
            return json;
        }
    }
}
