/*
 * A ranged shot that can be turned into a miss before it resolves, but only when the shooter is
 * not next to an enemy. A missChance of 1 or more always misses without rolling, and 0 never
 * misses. The apply sound is requested in Awake and released in OnDestroy, and it plays for
 * successful shots that are not in proximity.
 */
using UnityEngine;

public class ActionRangedMiss : ActionRanged
{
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
		if (!inProximity && missChance > 0f && (missChance >= 1f || SingletonBehaviour<BattleScene>.current.random.value < missChance))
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
		// The expected damage is scaled by the hit chance: missChance 0.25 keeps 75%, even when
		// the proximity rule would stop the miss.
		return (1f - Mathf.Clamp01(missChance)) * base.GetAverageDamage(enemy);
	}
}
