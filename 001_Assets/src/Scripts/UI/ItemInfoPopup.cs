/*
 * Base popup that describes an item. It picks the level to show, then fills the title, level, icon
 * and effect text, and closes on OK. Subclasses set itemLevel and onlyBaseEffect before calling
 * base.OnConfigure.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
	public class ItemInfoPopup : Popup
	{
		public PPTextMesh titleLabel;
		public PPTextMesh levelLabel;
		public PPTextMesh descriptionLabel;
		public PPSprite icon;
		public PPButtonBase okButton;

		[NonSerialized] public Item item;
		[NonSerialized] public IPlayerItemData itemData;
		[NonSerialized] public int itemLevel = -1;
		[NonSerialized] public bool onlyBaseEffect = true;

		protected override void OnConfigure()
		{
			base.OnConfigure();
			PlayerItemData data = itemData as PlayerItemData;
			// A non-negative itemLevel wins. Otherwise the player's item level is used, or 1 when
			// itemData is not a PlayerItemData.
			int level = itemLevel >= 0 ? itemLevel : (data != null ? data.level : 1);

			titleLabel.text = Localization.GetMessage("Items." + item.name + ".Title");
			levelLabel.text = string.Format(Localization.GetMessage("ItemInfoPopup.Level"), level);
			if (item.iconBundle)
			{
				icon.ChangeBundle(item.iconBundle);
			}
			icon.Play(item.GetIconSprite(data, level));

			List<ItemEffect> effects = new List<ItemEffect>();
			item.GetEffects(level, effects);
			StringBuilder text = new StringBuilder();
			// With onlyBaseEffect set, only effects[0] is written; e.g. an item with three effects
			// shows one line.
			for (int i = 0; i < effects.Count && (i == 0 || !onlyBaseEffect); i++)
			{
				text.AppendLine(effects[i].GetDescription);
			}
			descriptionLabel.text = text.ToString().TrimEnd();
			okButton.Tap = CloseHandler;
		}
	}
}
