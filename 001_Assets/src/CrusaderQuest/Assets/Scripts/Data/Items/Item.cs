/*
 * Item definition loaded from Resources under Items/ by name, with icon sprites chosen per level
 * and child ItemEffect components filtered by level range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class Item : MonoBehaviour
    {
        public const string ResourcePath = "Items/";

        /*****************************************************************************/
        public PPSpriteBundle iconBundle;

        [PPSpriteProperty("@iconBundle")]
        public string[] iconSprites;

        /*****************************************************************************/
        public static Item Find(string name)
        {
            // An empty or null name returns null without touching Resources.
            return string.IsNullOrEmpty(name) ? null : Resources.Load<Item>(ResourcePath + name);
        }

        /*****************************************************************************/
        public string GetIconSprite(PlayerItemData itemData, int level)
        {
            if (iconSprites == null || iconSprites.Length == 0)
            {
                return null;
            }
            // A negative level means the item data's level, or 1 without data.
            if (level < 0)
            {
                level = itemData != null ? itemData.level : 1;
            }
            // Levels are 1-based and clamped into the sprite list: level 0 and 1 give the first
            // sprite, and with 3 sprites level 5 gives index 2.
            return iconSprites[Mathf.Clamp(level - 1, 0, iconSprites.Length - 1)];
        }

        /*****************************************************************************/
        public void GetEffects(int level, List<ItemEffect> effects)
        {
            // Inactive children are included; matching effects are appended, and the list isn't
            // cleared first.
            foreach (var effect in GetComponentsInChildren<ItemEffect>(true))
            {
                // An effect applies from activatableLevelFrom up to activatableLevelTo inclusive;
                // a To of 0 or less means no upper bound.
                if (effect.activatableLevelFrom <= level &&
                    (effect.activatableLevelTo <= 0 || level <= effect.activatableLevelTo))
                {
                    effects.Add(effect);
                }
            }
        }
    }
}
