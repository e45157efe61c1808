/*
 * Displays one army slot: icon, count, level and shade, all hidden when no creature is given. Set
 * records the creature so subclasses can use it later, and it only lets the button take input when
 * the slot is clickable and holds a creature. Each visual part is optional and is skipped when
 * unassigned.
 */
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
    public class BattleStartUnit : MonoBehaviour
    {
        public PPOpacityController opacityController;
        public PPSprite icon;
        public PPTextMesh countLabel;
        public PPTextMesh starLabel;
        public PPSprite shadeSprite;
        public PPButtonBase button;
        /// <summary>
        /// Assigned by the owning panel to match the slot's array position.
        /// </summary>
        public int index;

        public CreatureMetadata creature { get; private set; }

        public virtual void Set(CreatureMetadata creature, int count, bool clickable)
        {
            this.creature = creature;

            if (icon)
            {
                if (creature && creature.iconSpriteBundle != null)
                    icon.ChangeBundle(creature.iconSpriteBundle, creature.iconSprite);
                icon.opacity = creature ? 1f : 0f;
            }
            if (countLabel)
                countLabel.text = creature ? count.ToString() : string.Empty;
            if (starLabel)
                starLabel.text = creature ? creature.level.ToString() : string.Empty;
            if (shadeSprite)
                shadeSprite.opacity = creature ? 1f : 0f;
            if (button)
                button.ShouldReceiveInput = clickable && creature;
        }
    }
}
