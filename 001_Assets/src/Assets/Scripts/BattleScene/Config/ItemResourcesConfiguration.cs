/*
 * Parses a weighted loot table from JSON and draws one item resource from it by weight. FromJson
 * checks the min/max counts and maps each entry's id to an index in Tables item resources. It
 * keeps only entries with a positive weight, and it returns null instead of an empty table.
 * GenerateLoot then draws over that list and returns a resource index, or -1. The minItems and
 * maxItems values are stored, but GenerateLoot does not read them.
 */
using BravelandOnline.Core;
using LitJson;
using System.Collections.Generic;

namespace BravelandOnline
{
    public class ItemResourcesConfiguration
    {
        /// <summary>
        /// Stores the given list as-is; the public constructor passes a new empty list, so items is
        /// not null after either constructor.
        /// </summary>
        private ItemResourcesConfiguration(List<ItemResourcesConfigurationItem> items)
        {
            this.items = items;
        }

        public ItemResourcesConfiguration()
            : this(new List<ItemResourcesConfigurationItem>())
        {
        }

        public int minItems
        {
            get;
            set;
        }

        public int maxItems
        {
            get;
            set;
        }

        public List<ItemResourcesConfigurationItem> items
        {
            get;
            private set;
        }

        public static ItemResourcesConfiguration FromJson(JObject loot)
        {
            if (loot == null)
            {
                return null;
            }

            int minItems = loot.Int("minItems");
            int maxItems = loot.Int("maxItems");
            // Rejects bad ranges: min 2 with max 1 fails, min 0 with max 0 fails, and min 0 with
            // max 1 passes.
            if (minItems < 0 || maxItems <= 0 || maxItems < minItems)
            {
                return null;
            }

            JArray itemsArray = loot.Array("items");
            if (itemsArray == null || itemsArray.Count == 0)
            {
                return null;
            }

            // Stays null until the first valid entry, so an array whose entries are all unusable
            // gives null at the check below, not an empty table.
            List<ItemResourcesConfigurationItem> items = null;

            for (int i = 0; i < itemsArray.Count; i++)
            {
                JObject item = itemsArray[i].Object();
                if (item == null)
                {
                    continue;
                }

                // Entries whose id has no table index (negative result) are skipped.
                int itemResourceIndex = Tables.FindItemResourceIndex(item.String("id"));
                if (itemResourceIndex < 0)
                {
                    continue;
                }

                int weight = item.Int("weight");
                if (weight <= 0)
                {
                    continue;
                }

                if (items == null)
                {
                    items = new List<ItemResourcesConfigurationItem>(itemsArray.Count);
                }

                items.Add(new ItemResourcesConfigurationItem
                {
                    itemResourceIndex = itemResourceIndex,
                    weight = weight
                });
            }

            if (items == null)
            {
                return null;
            }

            return new ItemResourcesConfiguration(items)
            {
                minItems = minItems,
                maxItems = maxItems
            };
        }

        /// <summary>
        /// Draws an index in proportion to weight; for example, weights 3 and 1 give a sum of 4,
        /// roll 0 to 2 picks the first and roll 3 picks the second.
        /// </summary>
        public int GenerateLoot()
        {
            int weightsSum = 0;

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].weight > 0)
                {
                    weightsSum += items[i].weight;
                }

            }

            // An empty list, or one with no positive weights, cannot be drawn from.
            if (weightsSum == 0)
            {
                return -1;
            }

            // The integer Range excludes its upper bound, so roll lies in 0 to weightsSum - 1.
            int roll = UnityEngine.Random.Range(0, weightsSum);
            int itemIndex = -1;
            weightsSum = 0;

            for (int i = 0; i < items.Count; i++)
            {
                ItemResourcesConfigurationItem item = items[i];
                // Zero-weight items add nothing to the running sum, so they are never the item
                // that the roll falls inside.
                if (item.weight == 0)
                {
                    continue;
                }

                weightsSum += item.weight;
                itemIndex = i;

                if (roll < weightsSum)
                {
                    break;
                }
            }

            return itemIndex < 0 ? -1 : items[itemIndex].itemResourceIndex;
        }
    }
}
