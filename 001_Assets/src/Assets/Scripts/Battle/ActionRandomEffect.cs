/*
 * Picks one effect from items by weighted random choice and applies it to the target without that
 * effect's own success roll. This action never retaliates and never provokes retaliation. Logic
 * makes the roll and stores the chosen index in _currentItem, which Apply reads later, so the roll
 * has to come before Apply. Logic then starts the action, plays the start animation, waits until
 * the configured animation event shows up or the sequence ends, applies, and waits for the
 * sequence to finish before it finishes the action.
 */
using System.Collections;
using UnityEngine;

public class ActionRandomEffect : TargetedCreatureAction
{
	public ActionEffect[] items;

	/// <summary>
	/// Holds the index chosen in Logic until Apply uses it.
	/// </summary>
	private int _currentItem;

	public override bool CanRetaliate()
	{
		return false;
	}

	public override bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	public override IEnumerator Logic(FieldTile target)
	{
		int probabilitySum = 0;
		for (int index = 0; index < items.Length; index++)
		{
			probabilitySum += items[index].successPercent;
		}
		// Example: weights 20, 30 and 50 give a sum of 100. A roll of 35 passes the cumulative 20,
		// falls below 50 and selects index 1. If the loop never breaks, the last index stays
		// selected.
		float random = SingletonBehaviour<BattleScene>.current.random.Range(0, probabilitySum);
		probabilitySum = 0;
		_currentItem = 0;
		for (int index2 = 0; index2 < items.Length; index2++)
		{
			_currentItem = index2;
			probabilitySum += items[index2].successPercent;
			if (random < (float)probabilitySum)
			{
				break;
			}
		}
		StartAction(target);
		PreAnimate(target);
		if (startActionAnimation != null)
		{
			animationSequence.Play(startActionAnimation, owner, targetTile);
			if (!string.IsNullOrEmpty(actionAnimationEvent))
			{
				do
				{
					bool found;
					if (animationSequence.ScanEvents())
					{
						found = false;
						// Current events are scanned newest first. The do-loop stops once the
						// event is found or the sequence has finished, and otherwise yields a
						// frame.
						for (int eventIndex = animationSequence.currentEvents.Count - 1; eventIndex >= 0; eventIndex--)
						{
							if (animationSequence.currentEvents[eventIndex] == actionAnimationEvent)
							{
								found = true;
								break;
							}
						}
						if (found)
						{
							break;
						}
					}
					yield return null;
				}
				while (!animationSequence.CheckFinished());
			}
		}
		TryApply(targetTile);
		while (!animationSequence.CheckFinished())
		{
			yield return null;
		}
		FinishAction();
	}

	protected override void Apply(FieldTile target)
	{
		// Reads the targetTile field rather than the target parameter.
		CreatureStack creature = targetTile.creature;
		if (creature == null)
		{
			return;
		}
		// Covers an empty items array, where the roll leaves the index at 0.
		if (_currentItem >= items.Length)
		{
			return;
		}
		ActionEffect actionEffect = items[_currentItem];
		actionEffect.ApplyUnconditionally(player, creature, owner.count, animationSequence);
	}

	/// <summary>
	/// Reports no expected damage for this action.
	/// </summary>
	public override float GetAverageDamage(CreatureStack enemy)
	{
		float num = 0f;
		return num;
	}
}
