/*
 * Like ActionRangedMiss, but the miss roll only counts when the target is farther than
 * proximityAccurate tiles from the shooter and the shooter is not next to an enemy. The apply
 * sound is requested in Awake and released in OnDestroy, and it plays for successful shots that
 * are not in proximity.
 */
using UnityEngine;

public class ActionRangedMissProximity : ActionRanged
{
	public int proximityAccurate = 3;

	public float missChance;

	[PPSoundAlias]
	public string applySound;

	private PPSound _applySound;

	private void Awake()
	{
		_applySound = GlobalSingleton<PPSoundManager>.current.RequestSound(applySound);
	}

	private void OnDestroy()
	{
		GlobalSingleton<PPSoundManager>.current.ReleaseSound(_applySound);
	}

	protected override void BeforeAction(FieldTile target, ref ActionState state)
	{
		// Distance is measured from the target creature's tile, so this needs a creature on the
		// target.
		int distance = SingletonBehaviour<BattleScene>.current.GetDistance(target.creature.tile.index, owner.tile.index);
		// Example: with proximityAccurate 3, a successful miss roll at distance 3 still hits,
		// while at distance 4 it misses.
		if (!inProximity && missChance > 0f && (missChance >= 1f || SingletonBehaviour<BattleScene>.current.random.value < missChance) && distance > proximityAccurate)
		{
			state.result = ActionResult.Miss;
		}
		if (state.result == ActionResult.Success && !inProximity)
		{
			GlobalSingleton<PPSoundManager>.current.PlaySound(_applySound);
		}
	}

	public override float GetAverageDamage(CreatureStack enemy)
	{
		// Ignores proximityAccurate: missChance 0.4 reports 60% of the base damage at any
		// distance.
		return (1f - Mathf.Clamp01(missChance)) * base.GetAverageDamage(enemy);
	}
}
