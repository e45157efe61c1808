/*
 * Holds one battle side's army lists, rune counts and spell clones, plus overridable hooks that
 * battle code calls for decisions, wins and damage. Configure reads the rune limits and spell list
 * from the player, or from the hero-less NoHero when no player is set, and clones each spell under
 * this object. Initialize then acts only on those clones. LoadArmy builds stacks either from
 * builder children or from the scene configuration's slots, then records each stack's starting
 * count. Within this class, only AddCreature fills the army lists. Runes stay between zero and
 * maxRunes, except that refills may exceed the maximum.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;

/// <summary>
/// User and Left share Player's value 0, so a switch on side treats them as Player.
/// </summary>
public enum PlayerSide
{
    Player,
    Enemy,
    Ally,
    Neutral,
    User = Player,
    Left = Player
}

/// <summary>
/// Only Right and LeftBottom change where slots start in GetSlotTile.
/// </summary>
public enum PlayerLocation
{
    Left,
    LeftBottom,
    Right,
    Center
}

/// <summary>
/// One side of a battle: its army, its hero with runes and spells, and how its stacks decide their turns.
/// </summary>
public class BattlePlayerBase : MonoBehaviour
{
    /// <summary>
    /// LoadArmy tries at least this many slots. GetSlotTile spreads slot indices over the rows
    /// using this count.
    /// </summary>
    public const int SlotCount = Player.PresetSlots;

    /// <summary>
    /// This is static, so it applies to every side: while it is set, ConsumeSpell changes neither
    /// runes nor consumedRunes.
    /// </summary>
    public static bool unlimitedSpells;

    public PlayerSide side;
    public PlayerLocation location;

    /// <summary>
    /// Every stack passed to AddCreature; aliveArmy gets only those that were not dead when added.
    /// Adding a stack twice lists it twice.
    /// </summary>
    [System.NonSerialized]
    public List<CreatureStack> totalArmy = new List<CreatureStack>();
    [System.NonSerialized]
    public List<CreatureStack> aliveArmy = new List<CreatureStack>();

    /// <summary>
    /// AddRunes adds one entry per refill, holding the runes actually added.
    /// </summary>
    [System.NonSerialized]
    public List<int> refillMana = new List<int>();
    [System.NonSerialized]
    public List<int> refillDiamonds = new List<int>();

    /// <summary>
    /// The clones made by Configure; this is null until Configure runs, and the loops below allow
    /// for that.
    /// </summary>
    protected Spell[] availableSpells;
    /// <summary>
    /// Set by InitializeHero; until then CastSpellAnimation does nothing.
    /// </summary>
    protected BattleHeroSpot _hero;

    public IPlayerProvider player { get; set; }

    /// <summary>The action the user picked for the stack's next tap on a tile; null for its default action.</summary>
    public ActionBase selectedAction { get; internal set; }

    public SpellsPopup currentSpellsPopup { get; internal set; }

    /// <summary>
    /// Never null: without a player it falls back to NoHero's zero runes and empty spell list.
    /// </summary>
    public IPlayerProvider spellProvider
    {
        get { return player ?? NoHero.instance; }
    }

    public int maxRunes { get; set; }

    public int runes { get; set; }

    /// <summary>
    /// The running total of rune costs, counted in full even when fewer runes were left. For
    /// example, with 2 runes a spell costing 5 leaves 0 runes and adds 5 here.
    /// </summary>
    public int consumedRunes { get; set; }

    public int startDiamonds { get; set; }

    /// <summary>
    /// The base side has no special button and no AI battle support; subclasses override these.
    /// </summary>
    public virtual bool isSpecialButtonAvailable
    {
        get { return false; }
    }

    public virtual bool hasSpecialButton
    {
        get { return false; }
    }

    public virtual bool isAiBattleSupported
    {
        get { return false; }
    }

    /// <summary>
    /// Runes start at the provider's runes capped by maxRunes; for example, a max of 5 with 7
    /// stored gives 5.
    /// </summary>
    public virtual void Configure()
    {
        maxRunes = spellProvider.GetMaxRunes();
        runes = Mathf.Min(maxRunes, spellProvider.runes);
        InstantiateSpells(spellProvider, this, out availableSpells);
    }

    /// <summary>
    /// The base version ignores specialButton. Destroyed spell objects test false and are skipped.
    /// </summary>
    public virtual void Initialize(SpellsButton specialButton)
    {
        for (var i = 0; availableSpells != null && i < availableSpells.Length; i++)
        {
            if (availableSpells[i])
            {
                availableSpells[i].SetPlayer(this);
                availableSpells[i].Initialize();
            }
        }
    }

    /// <summary>Makes the spells of the provider's hero, children of the player's object.</summary>
    protected static void InstantiateSpells(IPlayerProvider provider, BattlePlayerBase owner, out Spell[] spells)
    {
        // A missing provider or spell list gives an empty array, not null.
        var data = provider != null ? provider.spells : null;
        var list = new List<Spell>(data != null ? data.Count : 0);
        for (var i = 0; data != null && i < data.Count; i++)
        {
            // Null entries and names that Spell.Find cannot resolve are dropped, so spells can be
            // shorter than data and its indices may not match data's.
            var prototype = data[i] != null ? Spell.Find(data[i].name) : null;
            if (!prototype)
            {
                continue;
            }

            // Resetting the name removes Unity's "(Clone)" suffix.
            var spell = Instantiate(prototype, owner.transform);
            spell.name = prototype.name;
            // Each clone keeps its own data entry, which carries the level the hero knows the
            // spell at.
            spell.data = data[i];
            list.Add(spell);
        }

        spells = list.ToArray();
    }

    /// <summary>
    /// Returns the field itself, which is null before Configure runs.
    /// </summary>
    public Spell[] GetAvailableSpells()
    {
        return availableSpells;
    }

    /// <summary>
    /// Matches on className, not on the object name. The first match wins; null when nothing
    /// matches.
    /// </summary>
    public virtual Spell FindSpell(string name)
    {
        for (var i = 0; availableSpells != null && i < availableSpells.Length; i++)
        {
            if (availableSpells[i] && availableSpells[i].className == name)
            {
                return availableSpells[i];
            }
        }

        return null;
    }

    public virtual void ConsumeSpell(Spell spell)
    {
        if (unlimitedSpells)
        {
            return;
        }

        runes = Mathf.Max(0, runes - spell.runeCost);
        consumedRunes += spell.runeCost;
    }

    /// <summary>Adds runes; bought (refill) runes may pass the maximum and are noted for the battle's report.</summary>
    public void AddRunes(int value, bool refill, AnimationSequence animations)
    {
        // A normal gain fills only up to maxRunes: 3 runes of 5 plus 4 adds 2. After a refill has
        // passed the maximum, the gap is negative and normal gains are dropped.
        if (!refill)
        {
            value = Mathf.Min(maxRunes - runes, value);
        }

        // Zero and negative amounts stop here too, so runes never fall in this method and no empty
        // refill is logged.
        if (value <= 0)
        {
            return;
        }

        runes += value;
        if (refill)
        {
            refillMana.Add(value);
        }

        // The rage button is refreshed only when runes were actually added.
        RefreshSpecialButton();
    }

    public virtual void RefreshSpecialButton()
    {
        // Does nothing when there is no current scene or the scene has no UI.
        var scene = BattleScene.current;
        if (scene && scene.ui)
        {
            scene.ui.rageButton.UpdatePlayer(this);
        }
    }

    /// <summary>
    /// An empty coroutine that ends at once. The hooks below instead return null, which gives a
    /// caller no enumerator to run.
    /// </summary>
    public virtual IEnumerator StartNewTurn()
    {
        yield break;
    }

    /// <summary>The stacks of the army: those placed in the scene under the player's object, or the configuration's slots.</summary>
    public virtual void LoadArmy()
    {
        // Both lists are cleared first, so a second call rebuilds the army instead of appending to
        // it.
        totalArmy.Clear();
        aliveArmy.Clear();

        // Builder children, inactive ones included, take precedence; the configuration is used
        // only when there are none.
        var placed = GetComponentsInChildren<CreatureStackBuilderBase>(true);
        if (placed.Length > 0)
        {
            for (var i = 0; i < placed.Length; i++)
            {
                placed[i].Build(this);
            }
        }
        else
        {
            var configuration = BattleScene.current.configuration;
            BattleSlotConfiguration slot;
            // A null configuration loads nothing. Otherwise the loop visits every index below
            // SlotCount, even empty ones, and continues past SlotCount while GetSlot still finds a
            // slot.
            for (var i = 0; configuration != null && (i < SlotCount || GetSlot(configuration, i, out slot)); i++)
            {
                // Skips slots with no creature or a count of zero or less. The index still
                // advances, so later slots keep their tiles.
                if (!GetSlot(configuration, i, out slot) || !slot.creature || slot.count <= 0)
                {
                    continue;
                }

                // Slots without a matching tile are dropped without notice.
                var tile = GetSlotTile(i);
                if (tile == null)
                {
                    continue;
                }

                // The creature asset is cloned for each stack, so changes to a stack's creature
                // leave the asset untouched; the name reset removes the clone suffix.
                var creature = Instantiate(slot.creature.creature);
                creature.name = slot.creature.creature.name;
                var stack = CreatureStackBuilderBase.CreateStack(this, creature, slot.count, tile.transform.position);
                // Keeps the configuration slot number, including gaps left by skipped slots.
                stack.originalIndex = i;
            }
        }

        // Runs for both army sources, after every stack is built.
        ProcessLoadedArmy(totalArmy);
    }

    /// <summary>
    /// startCount is the count at load time; overrides can change the army before or after calling
    /// the base version.
    /// </summary>
    protected virtual void ProcessLoadedArmy(List<CreatureStack> army)
    {
        for (var i = 0; i < army.Count; i++)
        {
            army[i].startCount = army[i].count;
        }
    }

    /// <summary>
    /// Neutral has no slots: it returns false with a default slot.
    /// </summary>
    private bool GetSlot(BattleConfiguration configuration, int index, out BattleSlotConfiguration slot)
    {
        switch (side)
        {
            case PlayerSide.Player:
                return configuration.GetPlayerSlot(index, out slot);
            case PlayerSide.Enemy:
                return configuration.GetEnemySlot(index, out slot);
            case PlayerSide.Ally:
                return configuration.GetAllySlot(index, out slot);
        }

        slot = default(BattleSlotConfiguration);
        return false;
    }

    /// <summary>The start tile of slot index: the slots spread over the field's rows, at the side's edge of each row.</summary>
    private FieldTile GetSlotTile(int index)
    {
        var field = BattleScene.current.field;
        var rows = field.tilesHeight;
        // When rows are no more than SlotCount, slots wrap round the rows (index % rows). With
        // more rows they spread evenly: if rows were 9 and SlotCount 7, slot 3 would go to row
        // round(3*8/6.0) = 4.
        var y = rows <= SlotCount ? index % rows : Mathf.RoundToInt(index * (rows - 1) / (float)(SlotCount - 1));
        // Each wrap moves a slot one tile deeper into its row. With 5 rows and SlotCount at least
        // 5, slot 6 becomes the second tile of row 1. LeftBottom moves every slot one tile
        // further.
        var skip = (location == PlayerLocation.LeftBottom ? 1 : 0) + index / rows;

        // Scans the row from the side's edge: the last column for Right, the first column for any
        // other location.
        for (var x = 0; x < field.tilesWidth; x++)
        {
            var tile = field.GetTileAtIndex(location == PlayerLocation.Right ? field.tilesWidth - 1 - x : x, y);
            if (tile == null)
            {
                continue;
            }

            // The post-decrement compares the old value, so a skip of 0 takes the first existing
            // tile; null tiles are not counted.
            if (skip-- == 0)
            {
                return tile;
            }
        }

        // Null when the row has too few existing tiles.
        return null;
    }

    /// <summary>
    /// Sets both player and startPlayer to this side, and reparents the stack while keeping its
    /// world position.
    /// </summary>
    public void AddCreature(CreatureStack stack)
    {
        stack.player = this;
        stack.startPlayer = this;
        stack.transform.SetParent(transform, true);
        totalArmy.Add(stack);
        if (!stack.isDead)
        {
            aliveArmy.Add(stack);
        }
    }

    /// <summary>Adds the player's own effects (the hero's items) to a stack.</summary>
    public virtual void AddCreatureEffects(CreatureStack stack)
    {
        // Each builder that accepts the stack adds one new effect, and null builders are skipped.
        var effects = GetCreatureEffects();
        for (var i = 0; effects != null && i < effects.Count; i++)
        {
            if (effects[i] != null && effects[i].CanAffect(stack))
            {
                stack.AddEffectToList(effects[i].CreateEffect());
            }
        }
    }

    /// <summary>
    /// Null in the base class, so only subclasses add effects.
    /// </summary>
    protected virtual IList<ICreatureStackEffectBuilder> GetCreatureEffects()
    {
        return null;
    }

    public virtual void InitializeHero(BattleHeroSpot spot)
    {
        _hero = spot;
    }

    public void CastSpellAnimation()
    {
        if (_hero)
        {
            _hero.Cast();
        }
    }

    /// <summary>
    /// Loads the given name plus "_" and the faction's enum name. It returns null when there is no
    /// player or the faction is Unknown.
    /// </summary>
    public virtual PPSpriteBundle GetSpriteBundle(string name)
    {
        var provider = player;
        if (provider == null || provider.faction == CreatureFaction.Unknown)
        {
            return null;
        }

        return PPSpriteBundle.Load(name + "_" + provider.faction);
    }

    /// <summary>
    /// The base side always decides through the AI state, whatever requireAi is.
    /// </summary>
    public virtual BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
    {
        return AILogicState.instance;
    }

    public virtual IEnumerator OnPlayerChange(BattlePlayerBase currentPlayerSide)
    {
        return null;
    }

    public virtual IEnumerator OnBeforeProcessCommand(BattleScene scene, BattleStateBase state, BattleImmediateCommand command)
    {
        return null;
    }

    /// <summary>
    /// decision is passed by ref, so an override may change the decision that gets processed.
    /// </summary>
    public virtual IEnumerator OnBeforeProcessDecision(BattleScene scene, BattleStateBase state, ref BattleDecision decision)
    {
        return null;
    }

    public virtual IEnumerator OnBeforeWin(BattleScene scene, BattlePlayerBase winner, BattleWinMode mode)
    {
        return null;
    }

    public virtual IEnumerator OnWin(BattleScene scene, BattlePlayerBase winner)
    {
        return null;
    }

    /// <summary>
    /// Both damage hooks are empty in the base class.
    /// </summary>
    public virtual void OnCreatureDamageDealt(CreatureStack dealer, ActionBase action, CreatureStack receiver, bool critical, AnimationSequence animationSequence)
    {
    }

    public virtual void OnCreatureDamageTaken(CreatureStack receiver, ActionBase action, CreatureStack dealer, bool critical, AnimationSequence animationSequence)
    {
    }

    /// <summary>Keeps the player's state (runes spent, diamonds) on the device at once.</summary>
    protected void LocalSave()
    {
        Player.current.Save(false);
    }

    /// <summary>A side without a hero: no runes, no spells.</summary>
    private class NoHero : IPlayerProvider
    {
        /// <summary>
        /// One shared instance, which holds no state.
        /// </summary>
        public static readonly NoHero instance = new NoHero();

        public CreatureFaction faction
        {
            get { return CreatureFaction.Unknown; }
        }

        public int level
        {
            get { return 0; }
        }

        public int runes
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns a new empty array on every read.
        /// </summary>
        public IList<PlayerSpellData> spells
        {
            get { return new PlayerSpellData[0]; }
        }

        public int GetMaxRunes()
        {
            return 0;
        }

        public int GetMaxRuneRecoveryRound()
        {
            return 0;
        }

        public PlayerSpellData GetAvailableSpell(string name)
        {
            return null;
        }
    }
}
