/*
 * Exchange operation for a raid boss cooldown, carrying a cooldown, a diamond cost and a creation
 * flag. It can be built from values or from JSON, and it writes those same three keys on top of
 * the base JSON. It reports its type as raidbossCooldown. Applying it spends the cost in diamonds
 * from the current player.
 */
using BravelandOnline.Core;
using LitJson;

namespace BravelandOnline
{
    public class RaidbossCooldownOperation : ExchangeOperation
    {
        public int cooldown { get; private set; }

        public int cost { get; private set; }

        public bool isCreate { get; private set; }

        public RaidbossCooldownOperation(long timestamp, int cooldown, int cost, bool isCreate)
            : base(timestamp)
        {
            this.cooldown = cooldown;
            this.cost = cost;
            this.isCreate = isCreate;
        }

        public RaidbossCooldownOperation(JObject json) : base(json)
        {
            cooldown = json.Int("cooldown");
            cost = json.Int("cost");
            isCreate = json.Bool("isCreate");
        }

        public override string type
        {
            get { return "raidbossCooldown"; }
        }

        public override JObject ToJson()
        {
            var json = base.ToJson();
            json.Add("cooldown", cooldown);
            json.Add("cost", cost);
            json.Add("isCreate", isCreate);
            return json;
        }

        public override void Apply()
        {
            Player.current.SpendDiamonds(cost, "RaidbossCooldown");
        }
    }
}
