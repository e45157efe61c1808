/*
 * Defines target rules and the common turn flow for battle actions attached under a creature.
 * Logic runs StartAction to resolve the target and acquire a fresh animation sequence, then
 * PreAnimate to turn the owner and notify its effects. The start animation then plays until its
 * hit event or its end. TryApply lets both sides' effects turn the result into a miss or evasion
 * before Apply runs. FinishAction returns the owner to idle and releases the sequence. Sequence
 * and target fields hold values only between StartAction and FinishAction.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public enum ActionTargetType
{
	None,
	Enemy,
	Ally,
	AnyCreature
}

public enum ActionTargetCheckInfo
{
	None,
	Action,
	ActionHalf
}

public enum ActionResult
{
	Success,
	/// <summary>
	/// Hit shares Success's value, so either name compares equal.
	/// </summary>
	Hit = Success,
	Miss,
	Evasion
}

public enum ActionFilterTargetReason
{
	None,
	Immune
}

public enum ActionExtraParameter
{
	Extra1,
	Extra2
}

public struct ActionState
{
	public ActionResult result;
}

public struct ActionTarget
{
	public CreatureStack stack;

	public int distanceToAct;

	public FieldTile positionToAct;
}

public abstract class ActionBase : MonoBehaviour
{
	public string className;

	public PPSpriteBundle iconSpriteBundle;

	[PPSpriteProperty("@iconSpriteBundle")]
	public string iconSprite;

	public ActionTargetType targetType = ActionTargetType.Enemy;

	public AnimationBase actionAnimation;

	public string actionAnimationEvent;

	/// <summary>
	/// Runtime-only state, not saved with the asset; IsAvailable and the description methods read
	/// it.
	/// </summary>
	[System.NonSerialized]
	public bool isLocked;

	protected AnimationSequence animationSequence;

	protected FieldTile targetTile;

	protected IAnimation startActionAnimation;

	private CreatureStack _owner;

	private BattlePlayerBase _player;

	public CreatureStack owner
	{
		get
		{
			// Found lazily from the nearest Creature up the hierarchy and cached; SetOwner wins,
			// and without a creature the search repeats on every call.
			if (!_owner)
			{
				var creature = gameObject.GetComponentInParent<Creature>();
				if (creature)
					_owner = creature.stack;
			}
			return _owner;
		}
	}

	public BattlePlayerBase player
	{
		get
		{
			// An explicitly set player overrides the owner stack's player.
			if (_player)
				return _player;
			var stack = owner;
			return stack ? stack.player : null;
		}
	}

	public virtual bool isTouchAttack => false;

	public void SetOwner(CreatureStack stack)
	{
		_owner = stack;
	}

	public void SetPlayer(BattlePlayerBase battlePlayer)
	{
		_player = battlePlayer;
	}

	public virtual void Initialize()
	{
	}

	public virtual void NewTurn()
	{
	}

	public virtual bool Consume()
	{
		return true;
	}

	public virtual void UpdateState()
	{
	}

	public virtual bool IsAvailable()
	{
		return !isLocked;
	}

	public virtual bool WillBeAvailableOnCreatureTurn()
	{
		return IsAvailable();
	}

	public virtual bool HasAvailabilityDescription()
	{
		return isLocked;
	}

	public virtual string GetAvailabilityDescription()
	{
		return isLocked ? Localization.GetMessage("Actions.Locked") : null;
	}

	public virtual bool CanTarget(FieldTile target)
	{
		// Any result other than None, including ActionHalf, counts as targetable.
		return MarkTarget(target, false) != ActionTargetCheckInfo.None;
	}

	public virtual bool CanRetaliate()
	{
		return false;
	}

	public virtual bool CanProvokeRetaliation(CreatureStack retaliator)
	{
		return false;
	}

	public virtual ActionTargetCheckInfo MarkTarget(FieldTile target, bool retaliation)
	{
		// Untargeted actions are valid for normal use but never for retaliation.
		if (targetType == ActionTargetType.None)
			return retaliation ? ActionTargetCheckInfo.None : ActionTargetCheckInfo.Action;
		if (!target || !target.creature || target.creature.isDead)
			return ActionTargetCheckInfo.None;
		return IsTargetType(target.creature) ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
	}

	public virtual int GetDistanceToAct(FieldTile tile, out FieldTile from)
	{
		var stack = owner;
		// Reports the owner's own tile at distance zero; from is null without an owner.
		from = stack ? stack.tile : null;
		return 0;
	}

	public virtual IEnumerable<ActionTarget> EnumerateCreatureTargets()
	{
		var creatures = SingletonBehaviour<BattleScene>.current.aliveCreatures;
		for (var i = 0; i < creatures.Count; i++)
		{
			var stack = creatures[i];
			// Skips dead stacks and untargetable tiles while yielding lazily, so results reflect
			// the scene at enumeration time.
			if (stack.isDead || !CanTarget(stack.tile))
				continue;
			FieldTile from;
			var distance = GetDistanceToAct(stack.tile, out from);
			yield return new ActionTarget
			{
				stack = stack,
				distanceToAct = distance,
				positionToAct = from
			};
		}
	}

	public virtual ActionDamage GetDamageDisplayInfo()
	{
		return new ActionDamage();
	}

	public virtual DamageInput GetDamageInput(FieldTile target)
	{
		return GetDamageDisplayInfo().CreateDamageInput(1f);
	}

	public virtual float GetAverageDamage(CreatureStack enemy)
	{
		var input = GetDamageInput(enemy.tile);
		// No positive maximum damage means a zero average without calculating.
		if (input.maxValue <= 0)
			return 0f;
		var stack = owner;
		// A missing owner counts as one creature.
		return CreatureStack.CalculateDamageDataWithEffects(enemy, stack, stack ? stack.count : 1, this, input).average;
	}

	public virtual void StartWaitingState(WaitingForPlayerActionState state)
	{
	}

	public virtual IEnumerator Logic(FieldTile target)
	{
		StartAction(target);
		PreAnimate(targetTile);
		if (startActionAnimation != null)
		{
			animationSequence.Play(startActionAnimation, owner, targetTile);
			if (!string.IsNullOrEmpty(actionAnimationEvent))
			{
				// Waits until the hit event fires or every animation finishes; without an event
				// name the action applies as soon as the animation starts.
				while (!(animationSequence.ScanEvents() && animationSequence.currentEvents.Contains(actionAnimationEvent)) && !animationSequence.CheckFinished())
					yield return null;
			}
		}
		TryApply(targetTile);
		// Waits for every animation, including any monitored during Apply, before cleanup.
		while (!animationSequence.CheckFinished())
		{
			yield return null;
			// each further action event of the animation (a volley's next shot) applies the action again
			if (!string.IsNullOrEmpty(actionAnimationEvent) && animationSequence.ScanEvents() && animationSequence.currentEvents.Contains(actionAnimationEvent))
				TryApply(targetTile);
		}
		FinishAction();
	}

	protected virtual void StartAction(FieldTile target)
	{
		// Subclasses may redirect the target before it is stored.
		ProcessTarget(ref target);
		targetTile = target;
		// A new sequence for each run; FinishAction releases it.
		animationSequence = AnimationSequence.Acquire();
		startActionAnimation = ResolveAnimation();
	}

	protected virtual void ProcessTarget(ref FieldTile target)
	{
	}

	protected virtual IAnimation ResolveAnimation()
	{
		return AnimationBase.GetAnimation(actionAnimation);
	}

	protected virtual void PreAnimate(FieldTile target)
	{
		var stack = owner;
		if (!stack)
			return;
		// Turns toward the target by comparing x positions; acting on the owner's own tile keeps
		// the facing.
		if (target && target != stack.tile)
			stack.creature.Look(target.transform.position.x < stack.tile.transform.position.x);
		if (stack.effects == null)
			return;
		for (var i = 0; i < stack.effects.Count; i++)
			stack.effects[i].OnActionAnimationStart(this, animationSequence);
	}

	protected virtual void BeforeAction(FieldTile target, ref ActionState state)
	{
	}

	protected virtual bool TryApply(FieldTile target)
	{
		var scene = SingletonBehaviour<BattleScene>.current;
		var stack = owner;
		var creature = target ? target.creature : null;
		// Starts as a hit; BeforeAction, then the owner's effects, then the target's effects may
		// each change it, and the last change wins.
		var state = new ActionState { result = ActionResult.Success };
		BeforeAction(target, ref state);
		if (stack && stack.effects != null)
		{
			for (var i = 0; i < stack.effects.Count; i++)
				stack.effects[i].BeforeSendAction(this, creature, ref state);
		}
		// Target effects are skipped when the owner targets itself.
		if (creature && creature != stack && creature.effects != null)
		{
			for (var i = 0; i < creature.effects.Count; i++)
				creature.effects[i].BeforeReceiveAction(stack, this, ref state, animationSequence);
		}
		if (state.result == ActionResult.Miss || state.result == ActionResult.Evasion)
		{
			// Miss and evasion show different feedback and skip Apply; an empty tile shows
			// nothing.
			if (creature && state.result == ActionResult.Miss)
				scene.ShowMiss(creature, animationSequence);
			else if (creature)
				scene.ShowEvasion(creature, animationSequence);
			return false;
		}
		Apply(target);
		return true;
	}

	protected abstract void Apply(FieldTile target);

	protected virtual void FinishAction()
	{
		var stack = owner;
		// Dead owners are not set back to idle.
		if (stack && !stack.isDead)
			stack.creature.SetIdle();
		if (animationSequence != null)
			animationSequence.Release();
		// Cleared so a later call cannot reuse the released sequence.
		animationSequence = null;
		startActionAnimation = null;
	}

	public bool IsTargetType(CreatureStack stack)
	{
		var scene = SingletonBehaviour<BattleScene>.current;
		switch (targetType)
		{
			case ActionTargetType.Enemy:
				return scene.IsEnemy(owner, player, stack);
			case ActionTargetType.Ally:
				return scene.IsAlly(owner, player, stack);
			case ActionTargetType.AnyCreature:
				return true;
		}
		// None and unknown target types match no stack.
		return false;
	}
}
