/*
 * Moves a stack's health bar fill between two fractions, clamped to 0–1; with the instant flag it
 * finishes on its first update.
 */
using UnityEngine;

public class CreatureHitAnimation : CreatureIndicationAnimation
{
	private float _from;

	private float _to;

	public void Configure(CreatureStack stack, float from, float to, bool instant)
	{
		Configure(stack, instant);
		_from = from;
		_to = to;
	}

	protected override void Show(float t)
	{
		CreatureStackIndication indication = owner ? owner.indication : null;
		if (indication && indication.barFill)
		{
			indication.barFill.localScale = new Vector3(Mathf.Clamp01(Mathf.Lerp(_from, _to, t)), 1f, 1f);
		}
	}
}
