/*
 * Keeps the charged animation playing while the action is nearly ready: its cooldown is at most
 * one turn and GetChargesLeft is not zero. Animate runs after initialization, on each new turn and
 * after each use. It starts the animation once and holds on to it, and it stops and releases the
 * animation when the condition no longer holds.
 */
using RalteNex;
using UnityEngine;

public class ActionRangedChargeAnimated : ActionRanged
{
	public AnimationBase chargedAnimation;

	private AnimationBase _animation;

	public override void Initialize()
	{
		base.Initialize();
		Animate();
	}

	public override void NewTurn()
	{
		base.NewTurn();
		Animate();
	}

	public override bool Consume()
	{
		bool result = base.Consume();
		Animate();
		return result;
	}

	private void Animate()
	{
		if (cooldownTurnsLeft <= 1 && GetChargesLeft() != 0)
		{
			if (_animation == null)
			{
				_animation = AnimationBase.GetAnimation(chargedAnimation);
				if (_animation != null)
				{
					_animation.Play();
				}
			}
		}
		else if (_animation != null)
		{
			_animation.Stop();
			_animation.Release();
			_animation = null;
		}
	}
}
