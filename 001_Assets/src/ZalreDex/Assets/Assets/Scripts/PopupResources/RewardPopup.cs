/*
 * Shows a reward message with an image, a creature portrait, an item icon or a SWF clip, plus an
 * optional info hint button. Each static Create overload spawns the shared prefab and fills in one
 * kind of content. The reward sound is requested in OnConfigure, played in OnOpen and released in
 * OnDestroy, and the OK button gains a close handler when the popup opens.
 */
using System;
using BravelandOnline.Core;
using FTRuntime;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class RewardPopup : Popup
    {
        public PPButtonBase okButton;
        public TextMesh text;
        /// <summary>
        /// Vertical offset applied to the image by OffsetImageToCenter, used for item icons.
        /// </summary>
        public float imageCenterOffset;
        public PPSprite image;
        public PPOpacityController imageTextOpacityController;
        public SwfClip clip;
        public TextMesh imageText;
        public PPSprite hintSprite;
        public PPSpriteButton hintButton;
        [PPSoundAlias]
        public string sound;
        private Action<RewardPopup> _onHint;
        private PPSound _sound;

        public static RewardPopup Create(string message, PPSpriteBundle spriteBundle, string sprite)
        {
            RewardPopup rewardPopup = (RewardPopup) Spawn(Resources.Load<Popup>("Prefabs/RewardPopup"));
            rewardPopup.SetText(message ?? string.Empty);
            rewardPopup.SetImage(spriteBundle, sprite);
            return rewardPopup;
        }

        public static RewardPopup Create(CreatureMetadata creature, string message, string comment)
        {
            RewardPopup rewardPopup = Create(message, creature.iconSpriteBundle, creature.iconSprite);
            // Creature icons turn on the image's UnitSpriteScaler; the other overloads leave it as
            // the prefab sets it.
            rewardPopup.image.GetComponent<UnitSpriteScaler>().enabled = true;
            // An empty or null comment leaves the image caption as the prefab sets it.
            if (!string.IsNullOrEmpty(comment))
                rewardPopup.SetImageText(comment);
            rewardPopup.SetHint(p => CommonUI.current.MakeUnitInfoPopup(creature));
            return rewardPopup;
        }

        public static RewardPopup Create(string text, Item item, int itemLevel)
        {
            PlayerItemData itemData = GlobalSingleton<Player>.current.GetItem(item);
            RewardPopup rewardPopup = Create(text, item.iconBundle, item.GetIconSprite(itemData, -1));
            rewardPopup.OffsetImageToCenter();
            rewardPopup.SetHint(p => CommonUI.current.MakeItemInfoPopup((RalteNex.DraggingObject) null, item, itemLevel, true));
            // This overload activates the popup object itself; the image-only overload does not.
            rewardPopup.gameObject.SetActive(true);
            return rewardPopup;
        }

        public static RewardPopup Create(string text, SwfClipAsset clipAsset)
        {
            RewardPopup rewardPopup = (RewardPopup) Spawn(Resources.Load<Popup>("Prefabs/RewardPopup"));
            rewardPopup.SetText(text ?? string.Empty);
            // The clip overload turns on the clip object and sets no image or hint.
            rewardPopup.clip.gameObject.SetActive(true);
            rewardPopup.clip.clip = clipAsset;
            return rewardPopup;
        }

        public void SetText(string text)
        {
            // The text is wrapped at 38 characters.
            this.text.text = PPText.Wrap(text, 38);
        }

        public void SetImage(PPSpriteBundle spriteBundle, string sprite)
        {
            this.image.ChangeBundle(spriteBundle);
            this.image.Play(sprite);
        }

        /// <summary>
        /// A non-null callback shows and enables the hint button, while null hides it, disables it
        /// and clears its Tap. So OnHintTap is wired only when _onHint is set.
        /// </summary>
        public void SetHint(Action<RewardPopup> callback)
        {
            if (callback != null)
            {
                this._onHint = callback;
                this.hintSprite.opacity = 1f;
                this.hintButton.IsEnabled = true;
                this.hintButton.Tap = new Action<PPButtonBase>(this.OnHintTap);
            }
            else
            {
                this._onHint = null;
                this.hintSprite.opacity = 0.0f;
                this.hintButton.IsEnabled = false;
                this.hintButton.Tap = null;
            }
        }

        public void SetImageText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                this.imageTextOpacityController.opacity = 0.0f;
            }
            else
            {
                this.imageText.text = text;
                this.imageTextOpacityController.opacity = 1f;
            }
        }

        public void OffsetImageToCenter()
        {
            this.image.offset = new Vector2(0.0f, this.imageCenterOffset);
        }

        protected override void OnConfigure()
        {
            // Any earlier sound request is released before a new one, so configuring again does
            // not leave an extra request held.
            if (this._sound != null)
                GlobalSingleton<PPSoundManager>.current.ReleaseSound(this._sound);
            this._sound = GlobalSingleton<PPSoundManager>.current.RequestSound(this.sound);
        }

        protected override void OnOpen()
        {
            base.OnOpen();
            // += keeps any Tap handler a subclass assigned in OnConfigure, so OK both runs that
            // handler and closes.
            this.okButton.Tap += new Action<PPButtonBase>(this.CloseHandler);
            GlobalSingleton<PPSoundManager>.current.PlaySound(this._sound);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The sound request taken in OnConfigure is released here, and the hint callback is
            // dropped.
            GlobalSingleton<PPSoundManager>.current.ReleaseSound(this._sound);
            this._sound = null;
            this._onHint = null;
        }

        private void OnHintTap(PPButtonBase button)
        {
            this._onHint(this);
        }
    }
}
