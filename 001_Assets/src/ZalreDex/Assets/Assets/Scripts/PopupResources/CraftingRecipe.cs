/*
 * Recipe asset that pairs an item with parallel lists of resource names and amounts.
 * GetResourcesText lists them as localized text: amounts [3, 1] give "3 <first title>, 1 <second
 * title>", and null resources give an empty string.
 */
using System.Text;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class CraftingRecipe : ScriptableObject
    {
        public const string ResourcePath = "Recipes/";

        public Item item;
        public string[] resources;
        public int[] amounts;

        public string GetResourcesText()
        {
            StringBuilder text = new StringBuilder();
            // amounts must be at least as long as resources.
            for (int i = 0; resources != null && i < resources.Length; i++)
            {
                if (i > 0)
                {
                    text.Append(", ");
                }
                text.Append(amounts[i]).Append(' ').Append(Localization.GetMessage("ItemResources." + resources[i] + ".Title"));
            }
            return text.ToString();
        }
    }
}
