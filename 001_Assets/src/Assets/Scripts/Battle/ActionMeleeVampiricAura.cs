/*
 * A melee hit that heals its attacker by a share of the damage it deals, then applies the
 * inherited effects to the target while it lives. The damage is dealt first because its returned
 * amount sets the heal. The heal is skipped when the target's own attributes carry the custom
 * "cantHeal" flag. An optional heal animation is spawned on the attacker's tile and played on the
 * shared animation sequence.
 */
using LitJson;
using UnityEngine;

public class ActionMeleeVampiricAura : ActionMelee
{
	public float factorVampiric;

	public GameObject healEffectPrototype;

	protected override void Apply(FieldTile target)
	{
		CreatureStack creature = target.creature;
		if (!creature || creature.isDead)
		{
			return;
		}
		if (damage.maxValue > 0)
		{
			int val = target.creature.TakeActionDamage(owner, this, damage, 1f, animationSequence);
			if (!creature.GetEffectiveAttributes().custom.Bool("cantHeal"))
			{
				// The heal is round(damage × factorVampiric): for example, 40 damage with a factor
				// of 0.25 heals 10. It is passed with the Resurrect healing mode.
				owner.TakeHealing(null, this, Mathf.RoundToInt((float)val * factorVampiric), CreatureStackHealing.Resurrect, animationSequence);
				if (healEffectPrototype != null)
				{
					Transform transform = owner.tile.transform;
					Vector3 position = transform.position;
					// The depth is taken from the field's z for the tile's row and then shifted by
					// 5, so the effect is layered against the tiles on that row.
					position.z = targetTile.field.GetZForY(position.y) - 5f;
					GameObject gameObject = Object.Instantiate(healEffectPrototype, position, Quaternion.identity) as GameObject;
					gameObject.transform.parent = transform;
					animationSequence.Play(gameObject.GetComponent<AnimationBase>(), owner, targetTile);
				}
			}
		}
		if (effects != null && effects.Length > 0)
		{
			ActionEffect[] array = effects;
			foreach (ActionEffect actionEffect in array)
			{
				// Each effect checks again that the target is alive, because the damage or an
				// earlier effect may have killed it.
				if (creature && !creature.isDead)
				{
					actionEffect.Apply(player, creature, (!(owner != null)) ? 1 : owner.count, animationSequence);
				}
			}
		}
	}
}
