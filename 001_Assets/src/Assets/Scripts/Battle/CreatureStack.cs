/*
 * Models one battle stack: a count of identical creatures where only the top one can be wounded,
 * the child Creature visual, its active effects and per-turn flags. Effective attributes are
 * cached and rebuilt from the creature's base attributes plus active effects whenever marked
 * dirty. Action damage passes through effect hooks on source and target, first on the input and
 * then on the computed value, before ApplyDamage converts the remaining total hit points back into
 * count and top hit points, plays visuals through BattleScene, notifies effects and calls Die at
 * zero. Healing and resurrection use the same total-hit-point arithmetic, and Revive undoes Die's
 * tile and army bookkeeping.
 */
using System;
using System.Collections.Generic;
using BravelandOnline.Field;
using RalteNex;
using UnityEngine;

public class CreatureStack : FieldObject, IBattleSceneActor
{
	/// <summary>
	/// Multiplier applied in ComputeDamage when a hit is critical.
	/// </summary>
	public const float CriticalFactor = 1.5f;

	/// <summary>
	/// Upper bound on defense as a percentage, so defense removes at most 75% of damage.
	/// </summary>
	public const int MaxDefense = 75;

	/// <summary>
	/// When set, each TakeActionDamage logs its roll and result.
	/// </summary>
	public static bool debugDamage;

	/// <summary>
	/// Caps resurrection in TakeHealing at max(startCount, 1) full creatures.
	/// </summary>
	[NonSerialized]
	public int startCount;

	[NonSerialized]
	public int? originalIndex;

	[NonSerialized]
	public bool isDead;

	[NonSerialized]
	public bool isWaiting;

	[NonSerialized]
	public bool skipTurn;

	[NonSerialized]
	public bool hasFinishedTurn;

	[NonSerialized]
	public int actionPointsSpent;

	/// <summary>
	/// Incremented by every ApplyDamage that deals damage and reset in InitializeTurn.
	/// </summary>
	[NonSerialized]
	public int consequentDamagesTaken;

	[NonSerialized]
	public List<CreatureStackEffect> effects;

	public readonly Dictionary<string, object> scriptData = new Dictionary<string, object>();

	/// <summary>
	/// Cleared at the start of each turn in StartTurn.
	/// </summary>
	public readonly Dictionary<string, object> perActionData = new Dictionary<string, object>();

	/// <summary>
	/// Maps each running effect visual to the cookie its StartVisualization returned, which is
	/// handed back to StopVisualization.
	/// </summary>
	private readonly Dictionary<CreatureStackEffectVisual, object> _visuals = new Dictionary<CreatureStackEffectVisual, object>();

	private Creature _creature;

	private int _count;

	/// <summary>
	/// Hit points of the top creature only; every other creature in the stack is at full health.
	/// </summary>
	private int _hitPoints;

	/// <summary>
	/// Keeps BindCreature from overwriting a value given through the setter with the creature's
	/// maximum.
	/// </summary>
	private bool _hitPointsSet;

	private readonly CreatureAttributes _attributes = new CreatureAttributes();

	/// <summary>
	/// Starts dirty so the first GetEffectiveAttributes builds the cache.
	/// </summary>
	private bool _attributesDirty = true;

	/// <summary>
	/// Set by Retaliate and cleared by NewTurn; while set, CheckRetaliate with checkConsumed
	/// refuses unless the alwaysRetaliate custom flag is on.
	/// </summary>
	private bool _retaliated;

	private bool _actionsInitialized;

	private bool _indicationVisible = true;

	private bool _barVisible;

	public BattlePlayerBase player { get; set; }

	public BattlePlayerBase startPlayer { get; set; }

	public CreatureStackIndication indication { get; private set; }

	public Creature creature
	{
		get
		{
			if (!_creature)
				BindCreature();
			return _creature;
		}
	}

	public int count
	{
		get { return _count; }
		set
		{
			// Negative counts are clamped to zero.
			_count = Mathf.Max(0, value);
			SetAttributesDirty();
			RefreshIndication();
		}
	}

	public int hitPoints
	{
		get
		{
			// Binding first loads the default maximum hit points before the value is read.
			if (!_creature)
				BindCreature();
			return _hitPoints;
		}
		set
		{
			_hitPoints = value;
			_hitPointsSet = true;
			RefreshIndication();
		}
	}

	public int totalHitPoints
	{
		// Example: count 5, max hit points 10, top creature at 7 gives 4 * 10 + 7 = 47.
		get { return count > 0 ? (count - 1) * GetEffectiveAttributes().maxHitPoints + hitPoints : 0; }
	}

	public int power
	{
		get { return count * creature.metadata.leadership; }
	}

	public bool hasEffects
	{
		get { return effects != null && effects.Count > 0; }
	}

	public BattleSceneActorType type
	{
		get { return BattleSceneActorType.Creature; }
	}

	public bool expired
	{
		get { return isDead; }
	}

	public int initiative
	{
		get { return GetEffectiveAttributes().initiative; }
	}

	public bool isWaitingOrder
	{
		get { return isWaiting; }
	}

	public int speedOrder { get; private set; }

	public int powerOrder { get; private set; }

	public int randomOrder { get; private set; }

	private static BattleScene scene
	{
		get { return SingletonBehaviour<BattleScene>.current; }
	}

	private static IRandom random
	{
		// Falls back to DefaultRandom when there is no scene or the scene has no random source.
		get { return scene && scene.random != null ? scene.random : DefaultRandom.instance; }
	}

	private void BindCreature()
	{
		// The true argument includes inactive children in the search.
		_creature = GetComponentInChildren<Creature>(true);
		if (!_creature)
			return;

		_creature.stack = this;
		if (!_hitPointsSet)
			_hitPoints = _creature.attributes.maxHitPoints;

		var battle = scene;
		// The indication is created once from the scene's prototype and placed one unit toward
		// negative z from the stack.
		if (!indication && battle && battle.creatureStackIndicationPrototype)
		{
			var go = Instantiate(battle.creatureStackIndicationPrototype, transform);
			go.name = "Indication";
			go.transform.localPosition = new Vector3(0f, 0f, -1f);
			go.SetActive(true);
			indication = go.GetComponent<CreatureStackIndication>();
			RefreshIndication();
		}
	}

	private void Start()
	{
		InitializeActions();
	}

	private void InitializeActions()
	{
		// Runs at most once, and only after a creature is found.
		if (_actionsInitialized || !creature)
			return;

		_actionsInitialized = true;
		if (creature.defaultAction)
			creature.defaultAction.Initialize();
		for (var i = 0; creature.specialActions != null && i < creature.specialActions.Length; ++i)
		{
			if (creature.specialActions[i])
				creature.specialActions[i].Initialize();
		}
	}

	public CreatureAttributes GetEffectiveAttributes()
	{
		// Rebuilds only when dirty and a creature exists; otherwise the last cached instance is
		// returned, and the same instance is refilled in place each time.
		if (_attributesDirty && creature)
		{
			_attributesDirty = false;
			_attributes.Assign(creature.attributes);
			ApplyEffectsToAttributes(_attributes, CreatureStackEffectType.All);
		}
		return _attributes;
	}

	public void SetAttributesDirty()
	{
		_attributesDirty = true;
	}

	public void ApplyEffectsToAttributes(CreatureAttributes attributes, CreatureStackEffectType types)
	{
		if (effects == null)
			return;

		for (var i = 0; i < effects.Count; ++i)
		{
			// An effect applies when its type bits overlap the requested types and it is active.
			if ((effects[i].type & types) != 0 && effects[i].isActive)
				effects[i].Affect(attributes);
		}
	}

	public void AddEffectToList(CreatureStackEffect effect)
	{
		if (effect == null)
			return;

		if (effects == null)
			effects = new List<CreatureStackEffect>(3);

		// The target is reassigned even for an effect already in the list, which is never added
		// twice.
		effect.target = this;
		if (!effects.Contains(effect))
			effects.Add(effect);
		SetAttributesDirty();
	}

	public CreatureStackEffect FindEffect(string id)
	{
		if (effects == null)
			return null;

		for (var i = 0; i < effects.Count; ++i)
		{
			// The first effect with a matching id wins.
			if (effects[i].id == id)
				return effects[i];
		}
		return null;
	}

	public void SetEffectivePlayer(BattlePlayerBase effectivePlayer)
	{
		// A null player falls back to startPlayer, restoring the original owner.
		if (!effectivePlayer)
			effectivePlayer = startPlayer;
		if (player == effectivePlayer)
			return;

		player = effectivePlayer;
		// LookDefault is called only when the owner actually changes.
		if (creature)
			creature.LookDefault();
	}

	public void RefreshEffectIndication()
	{
		// Effects may change attributes, so the cache is invalidated first.
		SetAttributesDirty();

		var result = CreatureStackEffectIndication.None;
		var wanted = new List<CreatureStackEffectVisual>();
		// A dead stack collects nothing, so all its visuals are stopped and its marks cleared.
		for (var i = 0; !isDead && effects != null && i < effects.Count; ++i)
		{
			var effect = effects[i];
			if (!effect.isActive)
				continue;

			var visual = effect.GetVisualization();
			if (visual && !wanted.Contains(visual))
				wanted.Add(visual);

			var value = effect.GetIndication();
			if (value == CreatureStackEffectIndication.None || value == result)
				continue;
			// The first non-None value becomes the result and a different one later turns it into
			// Both; for example Positive then Negative gives Both, while Positive twice stays
			// Positive.
			result = result == CreatureStackEffectIndication.None ? value : CreatureStackEffectIndication.Both;
		}

		// Keys are copied because entries are removed while iterating.
		foreach (var visual in new List<CreatureStackEffectVisual>(_visuals.Keys))
		{
			if (wanted.Contains(visual))
				continue;
			var cookie = _visuals[visual];
			_visuals.Remove(visual);
			// The entry is removed even for a destroyed visual; StopVisualization is called only
			// on a live one.
			if (visual)
				visual.StopVisualization(cookie, this);
		}

		for (var i = 0; i < wanted.Count; ++i)
		{
			// Visuals already running keep their cookie; only new ones are started.
			if (!_visuals.ContainsKey(wanted[i]))
				_visuals[wanted[i]] = wanted[i].StartVisualization(this);
		}

		if (indication)
			indication.SetEffects(result);
	}

	public void NewTurn()
	{
		_retaliated = false;
		isWaiting = false;
		hasFinishedTurn = false;

		if (!creature)
			return;

		// Every CreatureScript under the creature gets OnNewTurn before the actions refresh.
		var scripts = creature.GetComponentsInChildren<CreatureScript>();
		for (var i = 0; i < scripts.Length; ++i)
			scripts[i].OnNewTurn();

		if (creature.defaultAction)
			creature.defaultAction.NewTurn();
		for (var i = 0; creature.specialActions != null && i < creature.specialActions.Length; ++i)
		{
			if (creature.specialActions[i])
				creature.specialActions[i].NewTurn();
		}
	}

	public void ResetTurn()
	{
		isWaiting = false;
		hasFinishedTurn = false;
		// Snapshots the ordering keys for this round; randomOrder is drawn from 0 up to 1 << 20
		// (1048576).
		speedOrder = GetEffectiveAttributes().effectiveSpeed;
		powerOrder = power;
		randomOrder = random.Range(0, 1 << 20);
	}

	public void InitializeTurn()
	{
		actionPointsSpent = 0;
		consequentDamagesTaken = 0;
		skipTurn = false;
	}

	public void StartTurn()
	{
		perActionData.Clear();
		if (indication)
			indication.SetCurrent(true);
	}

	public void FinishTurn()
	{
		hasFinishedTurn = true;
		if (indication)
			indication.SetCurrent(false);
	}

	public void NextCreatureTurn(CreatureStack current)
	{
		if (indication)
			indication.SetCurrent(current == this);
	}

	public int GetActionPoints()
	{
		// Example: effective speed 6 with 4 spent leaves 2; with 8 spent it stays 0.
		return Mathf.Max(0, GetEffectiveAttributes().effectiveSpeed - actionPointsSpent);
	}

	public void ShowIndication()
	{
		_indicationVisible = true;
		// The flag is remembered, but a dead stack's indication stays hidden.
		if (indication && !isDead)
			indication.gameObject.SetActive(true);
	}

	public void HideIndication()
	{
		_indicationVisible = false;
		if (indication)
			indication.gameObject.SetActive(false);
	}

	public void ShowBar()
	{
		_barVisible = true;
		if (indication)
			indication.SetBarVisible(true);
	}

	public void HideBar()
	{
		_barVisible = false;
		if (indication)
			indication.SetBarVisible(false);
	}

	public void SetOrder(string order)
	{
		if (indication)
			indication.SetOrder(order);
	}

	private void RefreshIndication()
	{
		if (!indication)
			return;

		// Passes the top creature's health fraction; Max(1, ...) avoids dividing by zero, and 1 is
		// used before a creature is bound.
		indication.Refresh(_count, _creature ? (float)_hitPoints / Mathf.Max(1, GetEffectiveAttributes().maxHitPoints) : 1f);
		indication.SetBarVisible(_barVisible);
		if (isDead || !_indicationVisible)
			indication.gameObject.SetActive(false);
	}

	public int TakeActionDamage(CreatureStack source, ActionBase action, ActionDamage damage, float factor, AnimationSequence animationSequence)
	{
		// The attacking count defaults to the source's count, or 1 with no source.
		return TakeActionDamage(source, source ? source.count : 1, action, damage, factor, animationSequence);
	}

	public int TakeActionDamage(CreatureStack source, int count, ActionBase action, ActionDamage damage, float factor, AnimationSequence animationSequence)
	{
		if (isDead)
			return 0;

		// Order: effects adjust the input, then the critical chance and damage are rolled, the
		// value is computed, and effects adjust the final value.
		var input = damage.CreateDamageInput(factor);
		ApplyDamageEffects(this, source, action, ref input);

		// Critical when a draw from Range(0, 100) falls below criticalPercent, so 0 never crits.
		var critical = input.criticalPercent > 0 && random.Range(0, 100) < input.criticalPercent;
		// With maxValue not above minValue, maxValue is used without rolling.
		var roll = input.maxValue > input.minValue ? random.Range(input.minValue, input.maxValue + 1) : input.maxValue;
		var value = ComputeDamage(this, source, count, roll, input, critical);
		ApplyDamageValueEffects(this, source, action, critical, input.type, ref value);

		if (debugDamage)
			Debug.Log(name + " takes " + value + " of " + input.type + " damage (" + input.minValue + "-" + input.maxValue + " rolled " + roll + " x" + count + (critical ? ", critical" : "") + ")");

		return ApplyDamage(source, action, value, critical, true, animationSequence, null);
	}

	public int TakeRawDamage(CreatureStack source, ActionBase action, int value, bool showNumber, bool notifyEffects, AnimationSequence animationSequence, GameObject indicatorPrototype)
	{
		if (isDead)
			return 0;

		// Raw damage skips the damage hooks and ComputeDamage; the value is applied as given.
		return ApplyDamage(source, action, value, false, showNumber, animationSequence, indicatorPrototype, notifyEffects);
	}

	private int ApplyDamage(CreatureStack source, ActionBase action, int value, bool critical, bool showNumber, AnimationSequence animationSequence, GameObject indicatorPrototype, bool notifyEffects = true)
	{
		if (isDead || value <= 0)
			return 0;

		var max = GetEffectiveAttributes().maxHitPoints;
		var oldCount = count;
		var oldHitPoints = hitPoints;
		var total = totalHitPoints;
		// Dealt damage is capped at the remaining total, so overkill is not reported.
		var dealt = Mathf.Min(value, total);
		var left = total - dealt;

		// Ceiling division turns the remaining total back into creatures. Example: max 10, total
		// 47, value 15 leaves 32, so count becomes (32 + 9) / 10 = 4 and the top creature has 32 -
		// 30 = 2.
		_count = (left + max - 1) / max;
		_hitPoints = _count > 0 ? left - (_count - 1) * max : 0;
		SetAttributesDirty();
		++consequentDamagesTaken;
		RefreshIndication();

		var battle = scene;
		if (battle && animationSequence != null)
		{
			// An unchanged count shows a plain hit; otherwise the animation also covers creatures
			// lost.
			if (_count == oldCount)
				battle.ShowDamage(this, oldHitPoints, _hitPoints, critical, animationSequence);
			else
				battle.ShowDamageAndDead(this, oldHitPoints, _hitPoints, oldCount, _count, critical, animationSequence);

			if (showNumber)
			{
				// A custom indicator prototype uses the static ShowDamageNumber overload.
				if (indicatorPrototype)
					BattleScene.ShowDamageNumber(this, dealt, indicatorPrototype);
				else
					battle.ShowDamageNumber(this, dealt, critical);
			}
		}

		if (notifyEffects)
		{
			if (battle)
				battle.OnCreatureDamage(this, action, source, critical, animationSequence);

			if (source && source.effects != null)
			{
				// Effects are iterated over array copies, so the lists can change during the
				// callbacks.
				foreach (var effect in source.effects.ToArray())
					effect.OnDamageDealt(action, this, dealt, critical, animationSequence);
			}

			if (effects != null)
			{
				foreach (var effect in effects.ToArray())
					effect.OnDamageTaken(source, action, dealt, critical, animationSequence);
			}
		}

		// Die runs after all notifications, so hooks still see the stack as not dead, though its
		// count is already zero.
		if (_count == 0)
			Die(animationSequence, source, action, null);

		return dealt;
	}

	public static DamageData CalculateDamageDataWithEffects(CreatureStack target, CreatureStack source, int count, ActionBase action, DamageInput input)
	{
		// DamageInput is a struct passed by value, so the effect hooks change only this local
		// copy.
		ApplyDamageEffects(target, source, action, ref input);

		// The preview uses the min and max rolls without critical hits.
		var min = ComputeDamage(target, source, count, input.minValue, input, false);
		var max = ComputeDamage(target, source, count, input.maxValue, input, false);
		ApplyDamageValueEffects(target, source, action, false, input.type, ref min);
		ApplyDamageValueEffects(target, source, action, false, input.type, ref max);

		return new DamageData { minValue = min, maxValue = max };
	}

	public static DamageData CalculateDamageData(CreatureStack target, CreatureStack source, ActionBase action, ActionDamage damage, float factor = 1f)
	{
		return CalculateDamageDataWithEffects(target, source, source ? source.count : 1, action, damage.CreateDamageInput(factor));
	}

	private static void ApplyDamageEffects(CreatureStack target, CreatureStack source, ActionBase action, ref DamageInput input)
	{
		if (source && source.effects != null)
		{
			for (var i = 0; i < source.effects.Count; ++i)
			{
				if (source.effects[i].isActive)
					source.effects[i].AffectDealtDamage(action, target, ref input);
			}
		}

		if (target && target.effects != null)
		{
			for (var i = 0; i < target.effects.Count; ++i)
			{
				if (target.effects[i].isActive)
					target.effects[i].AffectTakenDamage(source, action, ref input);
			}
		}
	}

	private static void ApplyDamageValueEffects(CreatureStack target, CreatureStack source, ActionBase action, bool critical, ActionDamageType type, ref int value)
	{
		if (source && source.effects != null)
		{
			for (var i = 0; i < source.effects.Count; ++i)
			{
				if (source.effects[i].isActive)
					source.effects[i].AffectDealtDamageValue(action, target, critical, type, ref value);
			}
		}

		if (target && target.effects != null)
		{
			for (var i = 0; i < target.effects.Count; ++i)
			{
				if (target.effects[i].isActive)
					target.effects[i].AffectTakenDamageValue(source, action, critical, type, ref value);
			}
		}
	}

	private static int ComputeDamage(CreatureStack target, CreatureStack source, int count, int perCreature, DamageInput input, bool critical)
	{
		// Example: 4 per creature, count 10, input factor 1 and source factor 1.2 give 48; a
		// critical makes 72.
		var value = (float)perCreature * Mathf.Max(0, count) * input.damageFactor;
		if (source)
			value *= source.GetEffectiveAttributes().damageFactor;
		if (critical)
			value *= CriticalFactor;

		if (target)
		{
			var attributes = target.GetEffectiveAttributes();
			var defense = 0f;
			if (input.type == ActionDamageType.Physical)
				defense = attributes.physicalDefense * attributes.physicalDefenseFactor;
			else if (input.type == ActionDamageType.Magical)
				defense = attributes.magicalDefense * attributes.magicalDefenseFactor;

			// Only Physical and Magical damage meet defense. Example: defense 40 with 0.25
			// piercing gives 30, so 72 becomes 50.4 and rounds to 50.
			defense = Mathf.Clamp(defense * (1f - Mathf.Clamp01(input.defensePiercing)), 0f, MaxDefense);
			value *= 1f - defense / 100f;
		}

		// Any positive result deals at least 1.
		return value > 0f ? Mathf.Max(1, Mathf.RoundToInt(value)) : 0;
	}

	public int TakeHealing(CreatureStack source, ActionBase action, int value, CreatureStackHealing mode, AnimationSequence animationSequence)
	{
		// A dead stack can only be healed by Resurrect.
		if (value <= 0 || (isDead && mode != CreatureStackHealing.Resurrect))
			return 0;

		// cantHeal blocks healing only while alive, not resurrection of a dead stack.
		if (!isDead && GetEffectiveAttributes().custom.Bool("cantHeal"))
			return 0;

		var max = GetEffectiveAttributes().maxHitPoints;
		var battle = scene;

		if (mode != CreatureStackHealing.Resurrect)
		{
			// Plain healing restores the top creature only, capped at its maximum. Example: max
			// 10, at 7, healed 5 returns 3.
			var from = hitPoints;
			hitPoints = Mathf.Min(max, from + value);
			if (battle && animationSequence != null)
				battle.ShowHealing(this, from, value, animationSequence);
			return hitPoints - from;
		}

		// A dead stack cannot come back while another stack occupies its tile.
		if (isDead && tile && tile.creature && tile.creature != this)
			return 0;

		var oldCount = count;
		var oldTotal = totalHitPoints;
		// Example: startCount 5, max 10, dead stack with total 0 healed 23 gives count 3 with the
		// top creature at 3; healing cannot pass 50.
		var total = Mathf.Min(Mathf.Max(startCount, 1) * max, oldTotal + value);
		if (total <= oldTotal)
			return 0;

		_count = (total + max - 1) / max;
		_hitPoints = total - (_count - 1) * max;
		SetAttributesDirty();

		// Revive runs after the new count is set.
		if (isDead)
			Revive();

		RefreshIndication();
		if (battle && animationSequence != null)
		{
			if (_count != oldCount)
				battle.ShowHealingStack(this, oldCount, _count, total - oldTotal, animationSequence);
			else
				battle.ShowHealing(this, oldTotal - (_count - 1) * max, total - oldTotal, animationSequence);
		}

		return total - oldTotal;
	}

	private void Revive()
	{
		isDead = false;
		// The stack leaves the tile's dead list and becomes its occupant again.
		if (tile)
		{
			tile.RemoveDeadCreature(this);
			tile.creature = this;
		}

		// It rejoins its original player's army.
		if (startPlayer && !startPlayer.aliveArmy.Contains(this))
			startPlayer.aliveArmy.Add(this);

		creature.SetAlive();
		ShowIndication();

		var battle = scene;
		if (battle)
			battle.SetCreatureAlive(this);
	}

	public void Die(AnimationSequence animationSequence, CreatureStack killer, ActionBase action, AfterDeathHandler afterDeath)
	{
		// Repeated calls do nothing once dead.
		if (isDead)
			return;

		isDead = true;
		_count = 0;
		_hitPoints = 0;

		var preventAfterDeath = false;
		var handlers = new List<AfterDeathHandler>(2);
		if (afterDeath != null)
			handlers.Add(afterDeath);

		if (effects != null)
		{
			foreach (var effect in effects.ToArray())
			{
				bool prevent;
				AfterDeathHandler handler;
				// Any effect can veto the after-death handlers and can add its own handler.
				effect.OnDeath(killer, action, animationSequence, out prevent, out handler);
				preventAfterDeath |= prevent;
				if (handler != null)
					handlers.Add(handler);
			}
		}

		var battle = scene;
		if (battle && battle.aliveCreatures != null)
		{
			// Every other living stack's effects hear about this death.
			foreach (var other in battle.aliveCreatures.ToArray())
			{
				if (other == this || !other || other.isDead || other.effects == null)
					continue;
				foreach (var effect in other.effects.ToArray())
					effect.OnGlobalDeath(this, killer, action, animationSequence);
			}
		}

		if (tile)
		{
			// The tile is cleared only if this stack is its occupant, then the stack goes on top
			// of its dead pile.
			if (tile.creature == this)
				tile.creature = null;
			tile.AddDeadCreature(this);
		}

		// Removed from both the current and the original owner's armies.
		if (player)
			player.aliveArmy.Remove(this);
		if (startPlayer && startPlayer != player)
			startPlayer.aliveArmy.Remove(this);

		var dead = creature.SetDead(false);
		if (animationSequence != null && dead != null)
			animationSequence.Monitor(dead);

		// Without a scene the effect visuals are stopped directly, since isDead now makes
		// RefreshEffectIndication drop all of them.
		if (battle)
			battle.SetCreatureDead(this);
		else
			RefreshEffectIndication();
		HideIndication();

		// A veto skips only the handlers and battle scripts; death bookkeeping is already done.
		if (preventAfterDeath)
			return;

		for (var i = 0; i < handlers.Count; ++i)
			handlers[i](this);

		if (battle && battle.scripts != null)
		{
			for (var i = 0; i < battle.scripts.Length; ++i)
			{
				if (battle.scripts[i])
					battle.scripts[i].OnCreatureAfterDeath(this, killer, action, animationSequence);
			}
		}
	}

	public CreatureAction Retaliate(CreatureStack attacker, bool checkConsumed)
	{
		// Only a successful check consumes the retaliation for this turn.
		var action = CheckRetaliate(attacker, checkConsumed, false);
		if (action != null)
			_retaliated = true;
		return action;
	}

	public CreatureAction CheckRetaliate(CreatureStack attacker, bool checkConsumed, bool anyDistance)
	{
		if (isDead || !attacker || attacker.isDead || !creature)
			return null;

		var attributes = GetEffectiveAttributes();
		if (attributes.custom.Bool("cantRetaliate"))
			return null;

		if (checkConsumed && _retaliated && !attributes.custom.Bool("alwaysRetaliate"))
			return null;

		var action = creature.defaultAction;
		if (!action || !action.CanRetaliate())
			return null;

		// Unless anyDistance, the attacker's tile must be a valid target for the default action
		// after refreshing its state.
		if (!anyDistance)
		{
			action.UpdateState();
			if (action.MarkTarget(attacker.tile, true) == ActionTargetCheckInfo.None)
				return null;
		}

		return action;
	}
}
