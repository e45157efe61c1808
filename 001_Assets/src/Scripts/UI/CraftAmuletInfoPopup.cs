/*
 * Item info popup for amulet crafting: it shows the item at the result level with every effect,
 * and a label carrying both the craft level and the result level.
 */
using System;
using RalteNex;

namespace BravelandOnline
{
	public class CraftAmuletInfoPopup : ItemInfoPopup
	{
		public PPTextMesh craftLabel;

		[NonSerialized] public int itemLevelCraft;
		[NonSerialized] public int itemLevelResult;

		protected override void OnConfigure()
		{
			itemLevel = itemLevelResult;
			onlyBaseEffect = false;
			base.OnConfigure();
			craftLabel.text = string.Format(Localization.GetMessage("CraftAmuletInfoPopup.Levels"), itemLevelCraft, itemLevelResult);
		}
	}
}
