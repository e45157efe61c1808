/*
 * Base for a single chest reward, with its type string, icon, text, Apply and JSON form. FromJson
 * maps the type field to a subclass. A unit entry either names a creature, or carries a rareness
 * and a pick number that are resolved against the current player's unlocked creatures. Unknown
 * types and unresolved creatures give null, and the list reader skips them.
 */
using System.Collections.Generic;
using LitJson;

namespace BravelandOnline.Core
{
    public abstract class ChestResult
    {
        public abstract string type { get; }

        public abstract void Apply();

        public virtual PPSpriteBundle iconBundle
        {
            get { return CommonUI.current.commonUIBundle; }
        }

        public abstract string iconSprite { get; }

        public abstract string GetText();

        public virtual JObject ToJson()
        {
            return new JObject { { "type", type } };
        }

        public static ChestResult FromJson(JValue json)
        {
            return FromJson(json, null);
        }

        /// <summary>
        /// taken is null when one result is read alone, so Pick may then return a creature already
        /// used elsewhere.
        /// </summary>
        private static ChestResult FromJson(JValue json, List<CreatureMetadata> taken)
        {
            switch (json.String("type"))
            {
                case "gold":
                    return new ChestResultGold(json.Int("value"));
                case "diamonds":
                    return new ChestResultDiamonds(json.Int("value"), json.String("source"));
                case "resources":
                    return new ChestResultResources(json.String("id"), json.Int("value"));
                case "xp":
                    return new ChestResultXP(json.Int("value"), json.Bool("premium"));
                case "unit":
                case "unitPremium":
                case "unitPremiumSmall":
                    // A named creature takes precedence; otherwise Pick chooses one from the
                    // rareness and pick number.
                    var creature = json.String("creature") != null ? CreatureMetadata.Find(json.String("creature")) : Pick(json.Int("rareness"), json.Int("pick"), taken);
                    if (creature == null)
                        return null;
                    // level defaults to 1 when absent.
                    int level = json.Int("level", 1);
                    if (json.String("type") == "unitPremium")
                        return new ChestResultUnitPremium(creature, level);
                    if (json.String("type") == "unitPremiumSmall")
                        return new ChestResultUnitPremiumSmall(creature, level);
                    return new ChestResultUnit(creature, level);
                default:
                    return null;
            }
        }

        public static List<ChestResult> FromJson(JArray json)
        {
            var results = new List<ChestResult>();
            // Shared across the whole array, so picked creatures are not repeated within one list.
            var taken = new List<CreatureMetadata>();
            if (json != null)
                foreach (var item in json)
                {
                    var result = FromJson(item, taken);
                    if (result != null)
                        results.Add(result);
                }
            return results;
        }

        private static CreatureMetadata Pick(int rareness, int pick, List<CreatureMetadata> taken)
        {
            var player = Player.current;
            // Falls back to lower rareness when a tier has no candidates, and returns null once
            // rareness drops below 0.
            for (; rareness >= 0; rareness--)
            {
                int r = rareness;
                // Candidates must have a minLevel within the player's level, a faction the player
                // has, this exact rareness, and not be taken. They are sorted by className so the
                // same pick maps to the same creature.
                var creatures = CreatureMetadata.FindFilterSortUnlocked(
                    c => c.minLevel <= player.level && player.GetFaction(c.faction) != null && (int)c.rareness == r && (taken == null || !taken.Contains(c)),
                    (a, b) => string.CompareOrdinal(a.className, b.className));
                if (creatures.Count == 0)
                    continue;
                // Clearing the sign bit keeps the index non-negative; e.g. pick -7 becomes
                // 2147483641, which with 4 candidates gives index 1.
                var creature = creatures[(pick & int.MaxValue) % creatures.Count];
                if (taken != null)
                    taken.Add(creature);
                return creature;
            }
            return null;
        }
    }
}
