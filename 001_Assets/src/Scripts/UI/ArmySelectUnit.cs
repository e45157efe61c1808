/*
 * Army slot view: Set fills the slot from a creature, or clears it, and rebinds the tap.
 */
using System;
using UnityEngine;

namespace BravelandOnline.GUI
{
	public class ArmySelectUnit : MonoBehaviour
	{
		public PPOpacityController opacityController;
		public PPSprite icon;
		public PPTextMesh countLabel;
		public PPSprite starSprite;
		public PPTextMesh starLabel;
		public PPSprite shadeSprite;
		public PPButtonBase button;

		[NonSerialized]
		public Action<ArmySelectUnit> selected;

		public CreatureMetadata creature { get; private set; }

		public void Set()
		{
			Set(null);
		}

		public void Set(CreatureMetadata creature)
		{
			this.creature = creature;

			// The icon is optional. An empty slot hides it with opacity 0 and keeps the old
			// sprite.
			if (icon)
			{
				if (creature && creature.iconSpriteBundle != null)
					icon.ChangeBundle(creature.iconSpriteBundle, creature.iconSprite);
				icon.opacity = creature ? 1f : 0f;
			}
			countLabel.text = string.Empty;
			starLabel.text = creature ? creature.level.ToString() : string.Empty;
			// Each Set replaces the handler. Selected is read at tap time, so it may be assigned
			// after Set.
			button.Tap = b =>
			{
				if (selected != null)
					selected(this);
			};
		}
	}
}
