/*
 * Exchange operation that records one chest opening: the chest kind, cost, lib, offer id and the
 * results rolled. It converts to and from JSON. Apply charges the cost when there is no offer and
 * grants the results.
 */
using System.Collections.Generic;
using LitJson;

namespace BravelandOnline.Core
{
    public class ChestOperation : ExchangeOperation
    {
        public ChestType chestType { get; private set; }

        public GameCost cost { get; private set; }

        public int lib { get; private set; }

        public int offerId { get; private set; }

        public List<ChestResult> results { get; private set; }

        public ChestOperation(long timestamp, ChestType chestType, GameCost cost, int lib, int offerId, List<ChestResult> results)
            : base(timestamp)
        {
            this.chestType = chestType;
            this.cost = cost;
            this.lib = lib;
            this.offerId = offerId;
            this.results = results;
        }

        public ChestOperation(JObject json) : base(json)
        {
            chestType = (ChestType)json.Int("chest");
            cost = GameCost.FromJson(json.Value("cost"));
            lib = json.Int("lib");
            // A missing offerId reads as -1, which makes Apply charge the cost.
            offerId = json.Int("offerId", -1);
            // A missing array stays null rather than empty; ToJson then omits it and Apply grants
            // nothing.
            results = json.Array("results") == null ? null : ChestResult.FromJson(json.Array("results"));
        }

        public override string type
        {
            get { return "chest"; }
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            json.Add("chest", (int)chestType);
            json.Add("cost", cost.ToJson());
            json.Add("lib", lib);
            // offerId is always written, including -1.
            json.Add("offerId", offerId);
            if (results != null)
            {
                var array = new JArray(results.Count);
                foreach (var result in results)
                    array.Add(result.ToJson());
                json.Add("results", array);
            }
            return json;
        }

        public override void Apply()
        {
            // Only a negative offerId charges the cost; an opening with an offer id spends nothing
            // here.
            if (offerId < 0)
                Player.current.Spend(cost, "Chest", chestType.ToString());
            if (results != null)
                foreach (var result in results)
                    result.Apply();
        }
    }
}
