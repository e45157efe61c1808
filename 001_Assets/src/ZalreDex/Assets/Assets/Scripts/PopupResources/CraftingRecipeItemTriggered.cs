/*
 * Recipe found by item name under the recipes resource path, used to convert an item into
 * resources. The two messages fill localized templates with the item title, and the first also
 * adds the resource list. ApplyConversion gives the current player each resource amount and then
 * logs the conversion.
 */
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class CraftingRecipeItemTriggered : CraftingRecipe
    {
        public static CraftingRecipeItemTriggered Find(string itemName)
        {
            // Null or empty names return null without loading anything.
            return string.IsNullOrEmpty(itemName) ? null : Resources.Load<CraftingRecipeItemTriggered>(ResourcePath + itemName);
        }

        public string MessageConversion1()
        {
            return string.Format(Localization.GetMessage("CraftingRecipe.Conversion1"), Localization.GetMessage("Items." + item.name + ".Title"), GetResourcesText());
        }

        public string MessageConversion2()
        {
            return string.Format(Localization.GetMessage("CraftingRecipe.Conversion2"), Localization.GetMessage("Items." + item.name + ".Title"));
        }

        public void ApplyConversion()
        {
            Player player = Player.current;
            // Unlike GetResourcesText, this loop needs resources to be non-null.
            for (int i = 0; i < resources.Length; i++)
            {
                player.AddItemResource(resources[i], amounts[i]);
            }
            player.LogAction("item.convert", new JObject { { "item", item.name }, { "resources", GetResourcesText() } });
        }
    }
}
