/*
 * Fills a short unit popup from the CreatureMetadata assigned to creature before configure. It
 * builds ability icons, creature and profession icons, the title, the wrapped description, passive
 * buttons and level stars, all instantiated from prototypes. OnOpen starts the CheckTooltips
 * coroutine, which runs every frame until OnClose stops it. Each frame the coroutine closes the
 * open tooltip when a touch ends, then asks CheckTooltipsFire whether a button wants one.
 * Subclasses override CheckTooltipsFire to add their own buttons and call ShowTooltip, which keeps
 * at most one tooltip tracked in _tooltip.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UI = CynoBex.UI;
using UnityEngine;

public class UnitInfoShortPopup : Popup {
    [SerializeField]
    protected PPButtonBase _okButton;
    [SerializeField]
    private PPSprite _creatureIcon;
    [SerializeField]
    private PPSprite _professionIcon;
    [SerializeField]
    private TextMesh _titleText;
    [SerializeField]
    protected TextMesh _descriptionText;
    [SerializeField]
    private Transform _passivesAnchor;
    [SerializeField]
    private GameObject _passiveHelcynoBex;
    [SerializeField]
    private float _passiveSpacing;
    [SerializeField]
    private Transform _stars;
    [SerializeField]
    private float _starsSpacing;
    [SerializeField]
    private GameObject _starPrototype;
    [SerializeField]
    private Tooltip _toolticynoBex;
    [SerializeField]
    private PPOpacityController _ablilityOpacity;
    [SerializeField]
    private PPButtonBase _abilityButton;
    [SerializeField, PPSpriteProperty("@_abilityBackground")]
    private string _unlockedAbilityBackground;
    [SerializeField]
    private PPSprite _abilityBackground;
    [SerializeField]
    private GameObject _abilityPrototype;
    [SerializeField]
    private Transform _abilityTransform;
    [SerializeField]
    private int _abilityOffset;
    [SerializeField]
    private InfoPopup _infoPopucynoBex;

    /// <summary>
    /// Passive description components found on the creature; each may rewrite a passive's tooltip
    /// text in turn. Set only when the creature has passives.
    /// </summary>
    private CreaturePassiveDescription[] _descriptions;
    /// <summary>
    /// Spawned passive buttons, polled by CheckTooltipsFire.
    /// </summary>
    private List<PPButton> _buttons = new List<PPButton>();
    private Tooltip _tooltip;

    public CreatureMetadata creature { get; set; }

    protected override void OnClose() {
        // Uses the same name string that was used to start the coroutine, which is required for
        // the stop to match.
        StopCoroutine("CheckTooltips");
        if (_tooltip) {
            _tooltip.Close();
            _tooltip = null;
        }
        base.OnClose();
    }

    protected override void OnConfigure() {
        if (creature == null) {
            return;
        }

        var creature_ = creature.creature;
        if (creature_.specialActions != null &&
            creature_.specialActions.Length > 0) {
            // Ability icons are laid out left to right from _abilityTransform, _abilityOffset
            // apart and one unit nearer in z; null entries take no slot.
            float shiftX_ = 0.0f;

            for (int i = 0; i < creature_.specialActions.Length; ++i) {
                var action_ = creature_.specialActions[i];
                if (action_ == null) {
                    continue;
                }

                var ability = Instantiate(
                    _abilityPrototype, Vector3.zero, Quaternion.identity
                );
                ability.transform.AttachTo(
                    _abilityTransform, new Vector3(shiftX_, 0.0f, -1.0f)
                );
                shiftX_ += _abilityOffset;

                // A matching UnlockCreatureSpecialAction component overrides the action's own lock
                // flag, and the first match wins.
                var locked = action_.isLocked;
                var unlockAbilities = creature_.GetComponents<
                    UnlockCreatureSpecialAction>();
                foreach (var ua in unlockAbilities) {
                    if (ua.action == action_) {
                        locked = ua.GetIsLocked();
                        break;
                    }
                }

                // Index i is stored on the button so OnHintUnlockedTap can find the action again.
                AbilityConfigure(ability, locked, action_, i);
            }
        }

        _creatureIcon.ChangeBundle(
            creature.iconSpriteBundle, creature.iconSprite
        );
        // profession is used as an index into ProfessionIcons.
        _professionIcon.Play(CreatureMetadata.ProfessionIcons[(int)creature.profession]);
        _titleText.text = creature.title.IfWhiteSpace(
            creature.className
        );
        _descriptionText.text = creature.description.Wrap(35);


        if (creature.passives.Length > 0) {
            _descriptions = creature.GetComponents
                <CreaturePassiveDescription>();
            // The first passive starts at the anchor, one spacing lower for a single passive and
            // half a spacing lower for two; each next passive goes one spacing further down.
            Vector3 passivesPos = _passivesAnchor.position;
            if (creature.passives.Length == 2) {
                passivesPos.y -= _passiveSpacing / 2.0f;
            }
            if (creature.passives.Length == 1) {
                passivesPos.y -= _passiveSpacing;
            }
            foreach (var passive in creature.passives) {
                GameObject go = Instantiate(
                _passiveHelcynoBex,
                passivesPos,
                Quaternion.identity);
                go.transform.parent = _passivesAnchor;
                go.SetActive(true);
                go.transform.Find("Passive").GetComponent<TextMesh>().text = passive.GetTitle();
                passivesPos.y -= _passiveSpacing;
                // Tag holds the passive id, which later builds the key
                // "Passives.<id>.Description".
                go.GetComponent <PPButton>().Tag = passive.id;

                _buttons.Add (go.GetComponent <PPButton>());
            }
        }

        if (creature.level > 0) {
            Vector3 starsPos = _stars.position;
            // Centers the row of stars on _stars. With level 3 and a spacing of 20, the stars sit
            // at x offsets -20, 0 and 20.
            starsPos.x -= (0.5f * _starsSpacing * (creature.level - 1));
            for (int i = 0; i < creature.level; ++i) {
            GameObject go = Instantiate(
                _starPrototype,
                starsPos,
                Quaternion.identity);
            go.transform.parent = _stars;
            go.SetActive(true);
            starsPos.x += _starsSpacing;
            }
        }
    }

    /// <summary>
    /// Opens an info popup for the unlocked ability at the button's stored Index, 5 units nearer
    /// than this popup in z.
    /// </summary>
    private void OnHintUnlockedTap(PPButtonBase button) {
        var a = creature.creature.specialActions[button.Index];
        var pos = transform.position;
        pos.z -= 5.0f;
        var popup = Instantiate(
            _infoPopucynoBex, pos, Quaternion.identity
        );
        popup.title = Localization.GetMessage("Actions." + a.className + ".Title");
        popup.description = a.GetDescription(creature, null);
        popup.iconSpriteBundle = a.iconSpriteBundle;
        popup.iconSprite = a.iconSprite;
        popup.gameObject.SetActive(true);
    }

    /// <summary>
    /// Opens the same kind of info popup for locked abilities, using the generic locked texts and
    /// the ability background sprite as its icon.
    /// </summary>
    private void OnHintLockedTap(PPButtonBase button) {
        var pos = transform.position;
        pos.z -= 5.0f;
        var popup = Instantiate(
            _infoPopucynoBex, pos, Quaternion.identity
        );
        popup.title = Localization.GetMessage("Popups.AbilityLocked.Title");
        popup.description = Localization.GetMessage("Popups.AbilityLocked.Text");
        popup.iconSpriteBundle = _abilityBackground.spriteBundle;
        popup.iconSprite = _abilityBackground.startSprite;
        popup.gameObject.SetActive(true);
    }

    protected override void OnOpen() {
        _okButton.Tap = CloseHandler;
        StartCoroutine("CheckTooltips");
    }

    /// <summary>
    /// Loops forever. Each pass closes the tooltip if any touch has ended, then lets
    /// CheckTooltipsFire open a new one; yield return null waits one frame.
    /// </summary>
    private IEnumerator CheckTooltips() {
        while (true) {

            if (_tooltip) {
                PPTouchLayer.TouchesCollection collection = touchLayer.Touches;
                for (int i = 0; i < collection.Count; ++i) {
                    if (collection[i].State == PPTouchState.Ended) {
                        _tooltip.Close();
                        _tooltip = null;
                        break;
                    }
                }
            }
            CheckTooltipsFire();

            yield return null;
        }
    }

    /// <summary>
    /// Shows the first firing passive button's description 60 units above it, after passing the
    /// text through every description component. Returns true when a tooltip was shown so overrides
    /// can stop there.
    /// </summary>
    protected virtual bool CheckTooltipsFire() {
        foreach (var b in _buttons) {
            if (b.fireAction) {
                Vector3 pos = b.transform.position;
                pos.z -= 2.0f;
                pos.y += 60.0f;
                string descriptionText = Localization.GetMessage("Passives." + b.Tag + ".Description");
                for (int i = 0; i < _descriptions.Length; ++i) {
                    descriptionText = _descriptions[i].ProcessDescription(b.Tag, descriptionText);
                }
                ShowTooltip(pos, descriptionText);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Closes any open tooltip first, so only the latest one stays tracked.
    /// </summary>
    protected void ShowTooltip(Vector3 position, string text) {
        if (_tooltip) {
            _tooltip.Close();
        }
        _tooltip = Instantiate(_toolticynoBex, position, Quaternion.identity);
        _tooltip.text = text;
        _tooltip.gameObject.SetActive(true);
    }

    /// <summary>
    /// Chains the spawned icon's opacity to the popup and enables its button. Unlocked abilities
    /// get the unlocked background and their own icon, and tapping opens the description. Locked
    /// abilities keep the prototype look, and tapping opens the locked notice.
    /// </summary>
    private void AbilityConfigure(GameObject ability, bool locked, CreatureAction a, int index) {
        var ablilityOpacity = ability.GetComponent<PPOpacityController>();
        ablilityOpacity.opacityController = opacityController;
        ablilityOpacity.opacity = 1.0f;

        var abilityButton = ability.GetComponent<PPButton>();
        abilityButton.IsEnabled = true;

        // These shared fields are reset on every call, not once per icon.
        _ablilityOpacity.opacity = 1.0f;
        _abilityButton.IsEnabled = true;

        if (!locked) {
            ability.GetComponent<PPSprite>().Play(_unlockedAbilityBackground);

            var icon = ability.transform.Find("Icon").GetComponent<PPSprite>();
            icon.ChangeBundle(a.iconSpriteBundle);
            icon.Play(a.iconSprite);

            abilityButton.Tap = OnHintUnlockedTap;
            abilityButton.Index = index;
        } else {
            abilityButton.Tap = OnHintLockedTap;
        }
    }
}
