using UnityEngine;

/// <summary>
/// A part of a composite spell that acts around the creature the spell hits.
/// </summary>
public abstract class SpellApplicator : MonoBehaviour
{
	public abstract void Apply(BravelandOnline.CompositeTargetedSpell spell, FieldTile target, AnimationSequence animationSequence);
}
