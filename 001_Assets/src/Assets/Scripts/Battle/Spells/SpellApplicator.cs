/*
 * Base for components that add extra behaviour when a composite spell lands.
 */
using UnityEngine;

public abstract class SpellApplicator : MonoBehaviour
{
	public abstract void Apply(BravelandOnline.CompositeTargetedSpell spell, FieldTile target, AnimationSequence animationSequence);
}
