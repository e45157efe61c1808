/*
 * Base for castable spells that are loaded from resources by name and take their level from the
 * attached player data. Initialize resets the cast round and pushes the level into every
 * SpellEffectConfigurator on the object. Consume charges the caster and records the round, which
 * GetCooldownRounds and IsAvailable then use to gate the next cast.
 */
using RalteNex;
using UnityEngine;

public abstract class Spell : ActionBase
{
	public const string ResourcesFolder = "Spells/";

	public int runeCost;

	public int initialCooldown;

	public int cooldown;

	[System.NonSerialized]
	public PlayerSpellData data;

	private int _castRound;

	public int level
	{
		get { return data != null ? data.level : 0; }
	}

	public string title
	{
		get { return Localization.GetMessage("Spells." + className + ".Title"); }
	}

	public static Spell Find(string name)
	{
		return string.IsNullOrEmpty(name) ? null : Resources.Load<Spell>(ResourcesFolder + name);
	}

	public virtual string GetDescription(int level, int playerLevel)
	{
		return Localization.GetMessageFormat("Spells." + className + ".Description", level + 1, playerLevel);
	}

	public override void Initialize()
	{
		_castRound = 0;
		var configurators = GetComponents<SpellEffectConfigurator>();
		for (var i = 0; i < configurators.Length; i++)
			configurators[i].Configure(level);
	}

	public int GetCooldownRounds()
	{
		var round = SingletonBehaviour<BattleScene>.current.currentRound;
		// Before any cast, ready is initialCooldown+1. After a cast in round 4 with cooldown 2,
		// ready is 7, so two rounds remain in round 5.
		var ready = _castRound > 0 ? _castRound + cooldown + 1 : initialCooldown + 1;
		return Mathf.Max(0, ready - round);
	}

	public override bool IsAvailable()
	{
		var caster = player;
		return base.IsAvailable() && caster && GetCooldownRounds() == 0 && (BattlePlayerBase.unlimitedSpells || caster.runes >= runeCost);
	}

	public override bool Consume()
	{
		var caster = player;
		if (caster)
			caster.ConsumeSpell(this);
		_castRound = SingletonBehaviour<BattleScene>.current.currentRound;
		return false;
	}
}
