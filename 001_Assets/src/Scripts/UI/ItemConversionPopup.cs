/*
 * Item info popup with an extra label built from the recipe's resources text. The label is left
 * empty when no recipe is set.
 */
using System;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
	public class ItemConversionPopup : ItemInfoPopup
	{
		public PPTextMesh conversionLabel;

		[NonSerialized] public CraftingRecipe recipe;

		protected override void OnConfigure()
		{
			base.OnConfigure();
			conversionLabel.text = recipe ? string.Format(Localization.GetMessage("ItemConversionPopup.Converts"), recipe.GetResourcesText()) : string.Empty;
		}
	}
}
