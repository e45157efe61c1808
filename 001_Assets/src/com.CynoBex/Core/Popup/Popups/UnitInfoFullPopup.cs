/*
 * Shows a detailed unit card on top of the short popup's icon, passives and abilities. OnConfigure
 * builds two copies of the creature's attributes, one with only Mechanics stack effects applied
 * and one with every effect type, then derives damage and defense from each. The second copy is
 * what is displayed, and comparing the two picks the buff, debuff or mixed color for each stat.
 * Stack effects with descriptions become tappable icons. The base class's CheckTooltips coroutine
 * also serves the attribute and effect tooltips.
 */
using System;
using RalteNex;
using UI = CynoBex.UI;
using UnityEngine;

public class UnitInfoFullPopup : UnitInfoShortPopup {
    [NonSerialized]
    public Action<UnitInfoFullPopup> onClose = null;
    [SerializeField]
    private Color _debuffColor;
    [SerializeField]
    private Color _buffColor;
    /// <summary>
    /// Used on the damage label when the all-effects range is higher at one end and lower at the
    /// other.
    /// </summary>
    [SerializeField]
    private Color _mixedColor;
    [SerializeField]
    private PPTextMesh _damageText;
    [SerializeField]
    private PPTextMesh _hpText;
    [SerializeField]
    private PPTextMesh _physDefText;
    [SerializeField]
    private PPTextMesh _magDefText;
    [SerializeField]
    private PPTextMesh _speedText;
    [SerializeField]
    private PPTextMesh _initiativeText;
    [SerializeField]
    private PPTextMesh _leadershipText;
    [SerializeField]
    private PPSprite rarenessIcon;
    /// <summary>
    /// Each button's Tag is passed to Localization.GetMessage for its tooltip text.
    /// </summary>
    [SerializeField]
    private PPButtonBase[] _attributeButtons;
    [SerializeField]
    private Transform _effectsContainer;
    /// <summary>
    /// Horizontal distance between spawned effect icons.
    /// </summary>
    [SerializeField]
    private float _effectsSpacing;
    [SerializeField]
    private PPTextMesh _effectsTitle;
    [SerializeField]
    private UnitInfoFullPopupEffect _effectsPrototype;

    protected override void OnConfigure() {
        // Without a creature nothing is set up, including the base class's part.
        if (creature == null) {
            return;
        }
        base.OnConfigure();

        // Replaces the text the base class wrapped at 35 with a wider wrap of 50.
        _descriptionText.text = creature.description.Wrap(50);

        // attributes gets Mechanics effects only and attributes2 gets every effect; the
        // differences between the two decide the label colors below.
        CreatureAttributes attributes = new CreatureAttributes();
        attributes.Assign(creature.creature.attributes);

        CreatureAttributes attributes2 = new CreatureAttributes();
        attributes2.Assign(attributes);

        CreatureStack stack = null;
        Transform parent = creature.transform.parent;
        // Effects apply only when the creature's parent has a CreatureStack. Otherwise both copies
        // stay unmodified and stack stays null, so ModifyDamage skips every effect step.
        if (parent) {
            stack = parent.GetComponent<CreatureStack>();
            if (stack) {
                stack.ApplyEffectsToAttributes(
                    attributes, CreatureStackEffectType.Mechanics);
                stack.ApplyEffectsToAttributes(
                    attributes2, CreatureStackEffectType.All);
                ConfigureEffects(stack);
            }
        }

        // A creature with no default action keeps a default ActionDamage.
        ActionDamage def = new ActionDamage();
        CreatureAction action = creature.creature.defaultAction;
        if (action) {
            def = creature.creature.defaultAction.GetDamageDisplayInfo();
        }
        float ptMin, ptMax, pAllMin, pAllMax;
        ActionDamage damageAll = def;
        ModifyDamage(ref def, attributes, stack, action,
            CreatureStackEffectType.Mechanics, out ptMin, out ptMax);
        ModifyDamage(ref damageAll, attributes2, stack, action,
            CreatureStackEffectType.All, out pAllMin, out pAllMax);

        float magicalPartial, physicalPartial;
        // ModifyDefense also writes the scaled defense back into the attributes it is given, so it
        // must run before the defense labels read attributes2 below.
        ModifyDefense(attributes,
            out magicalPartial, out physicalPartial);

        float magDefAll, phyDefAll;
        ModifyDefense(attributes2,
            out magDefAll, out phyDefAll);

        // The color stays at its prefab default when both ranges match. With a Mechanics-only
        // range of 10-20, an all-effects range of 12-25 is a buff, 8-18 is a debuff and 12-18 is
        // mixed.
        if (ptMin != pAllMin || ptMax != pAllMax) {
            if (pAllMin >= ptMin && pAllMax >= ptMax) {
                _damageText.color = _buffColor;
            } else if (pAllMin <= ptMin && pAllMax <= ptMax) {
                _damageText.color = _debuffColor;
            } else {
                _damageText.color = _mixedColor;
            }
        }

        // A zero or negative maximum from the Mechanics-only pass shows "0". Otherwise the
        // all-effects range is shown, collapsed to one number when min equals max.
        if (def.maxValue <= 0) {
            _damageText.text = "0";
        } else if (damageAll.maxValue == damageAll.minValue) {
            _damageText.text = damageAll.maxValue.FormatK(1000, 2);
        } else {
            _damageText.text = damageAll.minValue.FormatK(1000, 2) + "-" +
                damageAll.maxValue.FormatK(1000, 2);
        }
        SetAttribute(_hpText,
            attributes.maxHitPoints, attributes2.maxHitPoints,
            attributes2.maxHitPoints.FormatK(1000, 2));
        // Displayed defense is capped at 75 percent, while the color compares the uncapped values.
        SetAttribute(_physDefText,
            physicalPartial, phyDefAll,
            Mathf.Min(75, attributes2.physicalDefense) + "%");
        SetAttribute(_magDefText,
            magicalPartial, magDefAll,
            Mathf.Min(75, attributes2.magicalDefense) + "%");
        SetAttribute(_speedText,
            attributes.speed, attributes2.speed,
            attributes2.speed.ToString());
        SetAttribute(_initiativeText,
            attributes.initiative, attributes2.initiative,
            attributes2.initiative.ToString());
        // The same value is passed twice, so the leadership label is never recolored.
        SetAttribute(_leadershipText,
            creature.leadership, creature.leadership,
            creature.leadership.FormatK(1000, 2));
        SetColorRareness();
    }

    protected override void OnOpen() {
        _okButton.Tap = (b) => {
            Close();
            if (onClose != null) {
                onClose(this);
            }
        };

        // Started by name so the base OnClose can stop it with StopCoroutine("CheckTooltips").
        StartCoroutine("CheckTooltips");
    }

    /// <summary>
    /// Rareness values other than these four leave the icon color unchanged.
    /// </summary>
    private void SetColorRareness() {
        if (creature.rareness == CreatureRareness.Common) {
            rarenessIcon.color = new Color32(255, 255, 255, 255);
        } else if (creature.rareness == CreatureRareness.Rare) {
            rarenessIcon.color = new Color32(130, 167, 253, 255);
        } else if (creature.rareness == CreatureRareness.Elite) {
            rarenessIcon.color = new Color32(255, 23, 239, 255);
        } else if (creature.rareness == CreatureRareness.Legend) {
            rarenessIcon.color = new Color32(255, 154, 0, 255);
        }
    }

    /// <summary>
    /// Counts effects that have a description, caps the count at 3, and places that many icons
    /// while walking the effect list from its end, so the last effects in the list are the ones
    /// shown. The first icon starts left of the container origin by spacing times (count - 1), and
    /// each next icon moves right by spacing. With 3 icons and a spacing of 40, the icons sit at x
    /// = -80, -40 and 0.
    /// </summary>
    private void ConfigureEffects(CreatureStack stack) {
        if (!stack.hasEffects) {
            return;
        }

        int effectsCount = 0;
        for (int i = stack.effects.Count - 1; i >= 0; --i) {
            if (stack.effects[i].hasDescription) {
                ++effectsCount;
            }
        }

        effectsCount = Mathf.Min(effectsCount, 3);
        if (effectsCount == 0) {
            return;
        }

        _effectsTitle.opacity = 1.0f;
        Vector3 localPosition = Vector3.zero;
        localPosition.x -= _effectsSpacing *  (effectsCount - 1);
        for (int i = stack.effects.Count - 1; i >= 0; --i) {
            if (!stack.effects[i].hasDescription) {
                continue;
            }

            var description = stack.effects[i].GetDescription();
            var UIEffect = (UnitInfoFullPopupEffect)Instantiate(
                _effectsPrototype);
            UIEffect.transform.parent = _effectsContainer;
            UIEffect.transform.localPosition = localPosition;
            localPosition.x += _effectsSpacing;
            UIEffect.description = description;
            // Chains the icon's opacity to this popup's so it fades with the popup.
            UIEffect.opacityController.opacityController = opacityController;
            UIEffect.icon.spriteBundle = description.iconBundle;
            UIEffect.icon.startSprite = description.iconSprite;
            // A zero scale keeps the prototype's own start scale.
            if (description.iconScale != 0.0f) {
                UIEffect.icon.startScale = new Vector2(
                    description.iconScale, description.iconScale);
            }
            // All icons share one handler, which finds its icon through button.ComponentReference.
            UIEffect.button.Tap = OnButtonEffect;
            --effectsCount;
            if (effectsCount == 0) {
                break;
            }
        }
    }

    /// <summary>
    /// Passive buttons from the base class take priority. Otherwise the first firing attribute
    /// button shows its tooltip 50 units above it and 2 units nearer in z.
    /// </summary>
    protected override bool CheckTooltipsFire() {
        if (base.CheckTooltipsFire()) {
            return true;
        }
        for (int i = 0; i < _attributeButtons.Length; ++i) {
            var button = _attributeButtons[i];
            if (button.fireAction) {
                Vector3 pos = button.transform.position;
                pos.z -= 2.0f;
                pos.y += 50.0f;
                ShowTooltip(pos, Localization.GetMessage(button.Tag));
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Taps are ignored until isReady. The message is built on the first tap and cached on the
    /// icon: the text alone if there is no title, the title alone if there is no text, and "title.
    /// text" otherwise. An empty result shows no tooltip.
    /// </summary>
    private void OnButtonEffect(PPButtonBase button) {
        var UIEffect = (UnitInfoFullPopupEffect)button.ComponentReference;
        if (isReady) {
            if (UIEffect.message == null) {
                var d = UIEffect.description;
                if (string.IsNullOrEmpty(d.title)) {
                    UIEffect.message = d.text ?? string.Empty;
                } else if (string.IsNullOrEmpty(d.text)) {
                    UIEffect.message = d.title ?? string.Empty;
                } else {
                    UIEffect.message = string.Format(
                        "{0}. {1}",
                        d.title, d.text);
                }
            }

            if (!string.IsNullOrEmpty(UIEffect.message)) {
                Vector3 pos = UIEffect.transform.position;
                pos.z -= 2.0f;
                pos.y += 20.0f;
                ShowTooltip(pos, UIEffect.message);
            }
        }
    }

    /// <summary>
    /// The outputs start at the raw defenses. When a factor is not 1, the attribute is replaced by
    /// the floored, non-negative product, and the output is recomputed from that new attribute
    /// value. The caller therefore sees both the changed attribute and the float.
    /// </summary>
    private void ModifyDefense(
        CreatureAttributes attrs,
        out float magDefense,
        out float phyDefense) {
        magDefense = attrs.magicalDefense;
        phyDefense = attrs.physicalDefense;

        if (attrs.magicalDefenseFactor != 1.0) {
            attrs.magicalDefense = Mathf.Max(
                    0,
                    Mathf.FloorToInt(attrs.magicalDefense *
                                     attrs.magicalDefenseFactor)
                );

            magDefense = Mathf.Max(0.0f, attrs.magicalDefense *
                                   attrs.magicalDefenseFactor);
        }
        if (attrs.physicalDefenseFactor != 1.0) {
            attrs.physicalDefense = Mathf.Max(
                    0,
                    Mathf.FloorToInt(attrs.physicalDefense *
                                     attrs.physicalDefenseFactor)
                );

            phyDefense = Mathf.Max(0.0f, attrs.physicalDefense *
                                   attrs.physicalDefenseFactor);
        }
    }

    /// <summary>
    /// Runs two passes over the stack effects whose type shares a bit with effectTypes; both passes
    /// need a stack, an action and an effects list. In the first pass, each effect adjusts a damage
    /// input built from dam; its min and max are copied back, and its factor is multiplied into
    /// attrs.damageFactor. In the second pass, each effect adjusts the min and max values directly.
    /// The float outputs take the result. If attrs.damageFactor is not 1, dam is scaled and
    /// floored, and the outputs are recomputed from it.
    /// </summary>
    private void ModifyDamage(
        ref ActionDamage dam,
        CreatureAttributes attrs,
        CreatureStack stack,
        ActionBase action,
        CreatureStackEffectType effectTypes,
        out float minDamage, out float maxDamage) {
        if (stack && action && stack.effects != null) {
            var input = dam.CreateDamageInput(1.0f);

            for (int i = 0; i < stack.effects.Count; ++i) {
                if ((stack.effects[i].type & effectTypes) != 0) {
                    stack.effects[i].AffectDealtDamage(
                        action, null, ref input);
                }
            }

            dam.minValue = input.minValue;
            dam.maxValue = input.maxValue;
            if (input.damageFactor != 1.0f) {
                if (attrs.damageFactor == 1.0f) {
                    attrs.damageFactor = input.damageFactor;
                } else {
                    attrs.damageFactor *= input.damageFactor;
                }
            }
        }

        if (stack && action && stack.effects != null) {
            for (int i = 0; i < stack.effects.Count; ++i) {
                if ((stack.effects[i].type & effectTypes) != 0) {
                    stack.effects[i].AffectDealtDamageValue(
                        action, null, false, dam.type, ref dam.minValue);
                    stack.effects[i].AffectDealtDamageValue(
                        action, null, false, dam.type, ref dam.maxValue);
                }
            }
        }
        minDamage = dam.minValue;
        maxDamage = dam.maxValue;

        if (attrs.damageFactor != 1.0) {
            dam.minValue = Mathf.FloorToInt(
                    attrs.damageFactor * dam.minValue
                );
            dam.maxValue = Mathf.FloorToInt(
                    attrs.damageFactor * dam.maxValue
                );
            minDamage = attrs.damageFactor * dam.minValue;
            maxDamage = attrs.damageFactor * dam.maxValue;
        }
    }

    /// <summary>
    /// Colors the label with the buff color when the value rose and the debuff color when it fell;
    /// equal values keep the current color. The float overload below behaves the same way.
    /// </summary>
    private void SetAttribute(
        PPTextMesh label, int oldValue, int curValue, string text) {
        if (curValue > oldValue) {
            label.color = _buffColor;
        } else if (curValue < oldValue) {
            label.color = _debuffColor;
        }
        label.text = text;
    }
    private void SetAttribute(
        PPTextMesh label, float oldValue, float curValue, string text) {
        if (curValue > oldValue) {
            label.color = _buffColor;
        } else if (curValue < oldValue) {
            label.color = _debuffColor;
        }
        label.text = text;
    }
}
