using System;
using RalteNex;

namespace BravelandOnline
{
	/// <summary>What crafting an amulet gives: the amulet at the level it reaches, from the level it is crafted at.</summary>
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
