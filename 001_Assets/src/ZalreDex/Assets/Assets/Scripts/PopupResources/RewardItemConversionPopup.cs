/*
 * Shows a reward popup for a recipe item that can also be converted through the recipe. Create
 * spawns the prefab, fills in the item's icon and info hint, and stores the recipe. The OK button
 * and the convert button both report through onResult, which fires at most once. Conversion needs
 * two Yes answers before ApplyConversion runs, after which result is true.
 */
using System;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class RewardItemConversionPopup : RewardPopup
    {
        public PPButtonBase button;
        [NonSerialized]
        public CraftingRecipeItemTriggered recipe;

        public bool result { get; private set; }

        public Action<RewardItemConversionPopup> onResult { get; set; }

        public static RewardItemConversionPopup Create(string message, CraftingRecipeItemTriggered recipe, int itemLevel)
        {
            RewardItemConversionPopup rewardItemConversionPopup = (RewardItemConversionPopup)Spawn(Resources.Load<Popup>("Prefabs/RewardItemConversionPopup"));
            rewardItemConversionPopup.SetText(message ?? string.Empty);
            // With no item on the recipe the popup keeps only its text, with no image or hint.
            if (recipe.item != null)
            {
                PlayerItemData itemData = GlobalSingleton<Player>.current.GetItem(recipe.item);
                rewardItemConversionPopup.SetImage(recipe.item.iconBundle, recipe.item.GetIconSprite(itemData, -1));
                rewardItemConversionPopup.OffsetImageToCenter();
                rewardItemConversionPopup.SetHint(p => CommonUI.current.MakeItemInfoPopup((DraggingObject)null, recipe.item, itemLevel, true));
            }
            rewardItemConversionPopup.gameObject.SetActive(true);
            rewardItemConversionPopup.recipe = recipe;
            return rewardItemConversionPopup;
        }

        protected override void OnConfigure()
        {
            this.result = false;
            // Tap is assigned here with =, while RewardPopup.OnOpen appends its CloseHandler with
            // +=. This handler reports result false.
            this.okButton.Tap = b =>
            {
                this.result = false;
                if (this.onResult != null)
                {
                    // The callback is cleared before it is invoked, so a later tap or the
                    // conversion path cannot report a second time.
                    Action<RewardItemConversionPopup> onResult = this.onResult;
                    this.onResult = null;
                    onResult(this);
                }
            };
            this.button.Tap = b =>
            {
                if (this.recipe == null)
                    return;
                // Two prompts are chained, and answering anything but Yes to either one stops the
                // conversion with no callback.
                PromptPopup.Create(this.recipe.MessageConversion1(), 1f, 1f).onResult = (Action<PromptPopup>)(p =>
                {
                    if (p.result != PromptPopupResult.Yes)
                        return;
                    PromptPopup.Create(this.recipe.MessageConversion2(), 1f, 1f).onResult = (Action<PromptPopup>)(pop =>
                    {
                        if (pop.result != PromptPopupResult.Yes)
                            return;
                        // result is set before ApplyConversion and before the callback, so the
                        // handler sees true; the popup closes after reporting.
                        this.result = true;
                        this.recipe.ApplyConversion();
                        if (this.onResult != null)
                        {
                            Action<RewardItemConversionPopup> onResult = this.onResult;
                            this.onResult = null;
                            onResult(this);
                        }
                        this.Close();
                    });
                });
            };
            // The base call runs last and requests the reward sound.
            base.OnConfigure();
        }
    }
}
