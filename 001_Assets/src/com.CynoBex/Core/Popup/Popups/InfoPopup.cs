/*
 * Info popup whose non-serialized fields are set after Spawn and read in OnConfigure. Missing
 * texts show as empty, and the description is wrapped at wrap.
 */
using System;
using FTRuntime;
using RalteNex;

public class InfoPopup : Popup {
    public PPTextMesh titleLabel;
    public PPTextMesh descriptionLabel;
    public PPTextMesh commentLabel;
    public PPTextMesh manaLabel;
    public PPSprite manaIcon;
    public PPSprite image;
    public SwfClip clip;
    public PPButtonBase okButton;
    public int wrap = 40;

    [NonSerialized] public string title;
    [NonSerialized] public string description;
    [NonSerialized] public string comment;
    [NonSerialized] public PPSpriteBundle iconSpriteBundle;
    [NonSerialized] public string iconSprite;
    [NonSerialized] public string costMana;
    [NonSerialized] public string iconMana;
    [NonSerialized] public string creatureSwf;
    [NonSerialized] public string assetName;

    protected override void OnConfigure() {
        titleLabel.text = title ?? string.Empty;
        descriptionLabel.text = PPText.WrapRich(description ?? string.Empty, wrap);
        commentLabel.text = comment ?? string.Empty;
        // The mana cost and icon appear only when a cost is given. The icon animates only when a
        // mana icon name is given as well.
        bool mana = !string.IsNullOrEmpty(costMana);
        manaLabel.text = mana ? costMana : string.Empty;
        manaIcon.opacity = mana ? 1f : 0f;
        if (mana && !string.IsNullOrEmpty(iconMana)) {
            manaIcon.Play(iconMana);
        }

        // When the swf and the named asset are both found, a creature clip replaces the image.
        // Otherwise the image uses the optional bundle and sprite, and is hidden when there is no
        // sprite name.
        var swf = string.IsNullOrEmpty(creatureSwf) ? null : CreatureSwf.Find(creatureSwf);
        var asset = swf ? swf.FindClipAsset(assetName) : null;
        if (asset != null) {
            image.opacity = 0f;
            clip.gameObject.SetActive(true);
            clip.clip = asset.asset;
        } else {
            clip.gameObject.SetActive(false);
            if (iconSpriteBundle) {
                image.ChangeBundle(iconSpriteBundle);
            }
            if (!string.IsNullOrEmpty(iconSprite)) {
                image.Play(iconSprite);
            } else {
                image.opacity = 0f;
            }
        }
        okButton.Tap = CloseHandler;
    }
}
