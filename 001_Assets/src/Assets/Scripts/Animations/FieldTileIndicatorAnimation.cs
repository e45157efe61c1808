/*
 * Adds an indicator to the target tile, using it directly when active in the hierarchy or an
 * activated clone otherwise, and holds it until Stop or ReleaseAnimationSequence, which decide
 * when it is finished.
 */
using UnityEngine;

public class FieldTileIndicatorAnimation : AnimationBase
{
	public FieldTileIndicator indicator;

	public bool useDeadCreatureHeight;

	protected FieldTileIndicator _effectiveIndicator;

	public override string currentEvent => null;

	public override bool isFinished => _effectiveIndicator == null;

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	public override void Play()
	{
		if (indicator.gameObject.activeInHierarchy)
		{
			_effectiveIndicator = indicator;
		}
		else
		{
			_effectiveIndicator = UnityEngine.Object.Instantiate(indicator);
			_effectiveIndicator.gameObject.SetActive(true);
		}
		CreatureStack creatureStack = target.creature;
		// On an empty tile, useDeadCreatureHeight falls back to the top dead creature so the
		// indicator sits at its height; with neither creature the height is 0.
		if (!creatureStack && useDeadCreatureHeight)
		{
			creatureStack = target.GetTopDeadCreature();
		}
		target.AddIndicator(_effectiveIndicator, creatureStack ? creatureStack.creature.visualHeight : 0f);
	}

	public override void Stop()
	{
		_effectiveIndicator = null;
	}
}
