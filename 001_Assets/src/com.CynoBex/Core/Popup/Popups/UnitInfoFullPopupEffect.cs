using System;
using UnityEngine;

/// <summary>
/// One spawned stack-effect icon; its description and cached tooltip message are set only at
/// runtime.
/// </summary>
public class UnitInfoFullPopupEffect : MonoBehaviour {
    public PPButtonBase button;
    public PPSprite icon;
    public PPOpacityController opacityController;
    [NonSerialized]
    public CreatureStackEffectDescription description;
    [NonSerialized]
    public string message;
}
