/*
 * Chooses what a computer-controlled battle stack does on its turn: it collects weighted candidate
 * actions and then picks one at random, with odds in proportion to their priorities. Logic runs a
 * small coroutine. Decide fills _possibleActions from DecideOffensive (main target chosen through
 * CalculateTargetPriority), DecideSpecial (the creature's special actions), DecideSpell (the CPU
 * player's spells) and an escape move for ranged units. ProcessAction then turns the chosen
 * candidate into one or more scene decisions, pausing after each move. Decide first sets _mover,
 * _moverAttributes, _moverActionPoints, _defaultAction and _enemies, which the helpers read, so
 * helpers only give meaningful results after that. The winning candidate's memorize tile is kept
 * in the mover's script data and can pull DecideOffensive back to the same target on the next
 * turn.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalteNex;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Battle state that keeps its per-turn working data in instance fields. The shared instance is
/// reused from one stack's turn to the next, and its lists are cleared rather than reallocated.
/// </summary>
public class AILogicState: BattleStateBase
{
    /// <summary>
    /// Shared instance. Because turn data sits in fields, two turns must not be decided on it at
    /// the same time.
    /// </summary>
    public static readonly AILogicState instance = new AILogicState();

    /// <summary>
    /// Sentinel that ProcessAction yields after a plain move. Logic treats any non-null yield as a
    /// request to drop the current coroutine and run Decide again within the same call.
    /// </summary>
    private static readonly object marker = new object();

    /// <summary>
    /// A weighted tile for GetRandomTarget. Its chance of being picked is its priority divided by
    /// the sum of all priorities in _possibleTargets.
    /// </summary>
    private struct PossibleTarget
    {
        /// <summary>
        /// Tile the roll would return, usually the tile of a creature stack.
        /// </summary>
        public FieldTile target;
        /// <summary>
        /// Integer weight; entries with 0 are never rolled.
        /// </summary>
        public int priority;
    }

    /// <summary>
    /// Result of CalculateTargetPriority. value is the threat score used to rank and weight
    /// targets; k is the squared kill factor between 0 and 1, which special-action deciders
    /// multiply by 1000 to get a priority.
    /// </summary>
    private struct PriorityPair
    {
        /// <summary>
        /// Threat score; DecideOffensive turns it into a roll weight as ceil(value × 10).
        /// </summary>
        public float value;
        /// <summary>
        /// min(1, hp / damage) squared.
        /// </summary>
        public float k;
    }

    /// <summary>
    /// Selects the branch ProcessAction takes. None means an ordinary move and/or a default or
    /// special action against target.
    /// </summary>
    private enum PossibleActionSpecial
    {
        None,
        /// <summary>
        /// Sends BattleDecision.Wait straight away.
        /// </summary>
        Wait,
        /// <summary>
        /// Sends BattleDecision.Defend straight away.
        /// </summary>
        Defend,
        Escape,
        /// <summary>
        /// Spell candidates carry the player spell in action and are sent as a spell decision with
        /// an optional target tile.
        /// </summary>
        Spell
    }

    /// <summary>
    /// One candidate for this turn. ProcessAction reads special first, then moveTo and target.
    /// action names the special action or spell to use; a null action means the creature's default
    /// action.
    /// </summary>
    private struct PossibleAction
    {
        public PossibleActionSpecial special;
        public FieldTile target;
        /// <summary>
        /// Tile to step to before acting. ProcessAction trims it to the reachable part of the path
        /// and ignores it when it equals the mover's tile.
        /// </summary>
        public FieldTile moveTo;
        public ActionBase action;
        /// <summary>
        /// Tile written to the mover's "memorizedTarget" script entry when this candidate wins.
        /// DecideOffensive prefers it next turn while a live creature still stands there.
        /// </summary>
        public FieldTile memorize;
        /// <summary>
        /// Weight in the roulette pick. A zero weight is never rolled; such an entry can only come
        /// back as the first-element fallback.
        /// </summary>
        public int priority;
        /// <summary>
        /// Free text from the scorer (for example the escape score vector), printed only in debug
        /// output.
        /// </summary>
        public string debug;

        /// <summary>
        /// Builds the debug text logged in Decide, DecideSpell and ProcessAction; it does not
        /// affect any choice.
        /// </summary>
        public override string ToString()
        {
            // Wait, Defend and Escape print only their kind. Spell falls through so its target and
            // spell name are shown.
            if (special != PossibleActionSpecial.None && special != PossibleActionSpecial.Spell)
            {
                return string.Format("{0},  {1}({2})", special, priority, debug);
            }

            // Candidates with a target print "action -> target" when an action is named, otherwise
            // just the target.
            if (target != null)
            {
                // action is null for plain default-action candidates, so only the target name is
                // printed for them.
                var actionName = action != null ? action.className : null;
                if (special == PossibleActionSpecial.Spell && !PPText.IsNullOrWhiteSpace(actionName))
                {
                    // Unity rich-text colour tag, so spell candidates stand out in the console
                    // log.
                    actionName = "<color=blue>" + actionName + "</color>";
                }
                return string.Format("{0}{1},  {2}({3})",
                    !PPText.IsNullOrWhiteSpace(actionName) ? actionName + " -> " : string.Empty,
                    target.creature != null ? target.creature.name : target.name,
                    priority, debug);
            }

            // Pure move candidates have no target, so the destination tile names them.
            if (moveTo != null)
            {
                return string.Format("{0},  {1}({2})", moveTo.name, priority, debug);
            }

            return "nothing";
        }
    }

    /// <summary>
    /// Script-data key. When a stack carries it, Decide removes it and returns a Defend with
    /// priority 1000 without evaluating anything else, so the forced defence lasts one turn.
    /// </summary>
    public const string DefendOnceKey = "defendOnce";

    /// <summary>
    /// Turns on console logs and PPDebug board labels that show the scores; all such output is
    /// gated behind this flag.
    /// </summary>
    public static bool debugAI = false;

    /// <summary>
    /// Global generation counter. Changing it makes the next Logic call whose _currentReset differs
    /// throw away the half-run decision coroutine and start over.
    /// </summary>
    public static int reset;

    /// <summary>
    /// Value of reset seen at the last restart, compared on each Logic call.
    /// </summary>
    private int _currentReset;

    /// <summary>
    /// Candidate targets for DecideOffensive and for the deciders that use GetRandomTarget. Logic
    /// clears it before every new Decide, and some deciders clear it again before use.
    /// </summary>
    private List<PossibleTarget> _possibleTargets = new List<PossibleTarget>();
    /// <summary>
    /// All candidate actions for the current decision. Logic clears it, Decide and its helpers fill
    /// it, and GetRandomAction consumes it.
    /// </summary>
    private List<PossibleAction> _possibleActions = new List<PossibleAction>();
    /// <summary>
    /// Spell candidates gathered by DecideSpell. Only the one picked by weight is copied into
    /// _possibleActions.
    /// </summary>
    private List<PossibleAction> _possibleSpells = new List<PossibleAction>();

    /// <summary>
    /// Stack being decided for. It is set to scene.currentStack at the start of Decide and read by
    /// every helper.
    /// </summary>
    private CreatureStack _mover;
    /// <summary>
    /// Action points the mover had when Decide started. Reach checks compare path distances against
    /// it with a strict less-than.
    /// </summary>
    private int _moverActionPoints;
    /// <summary>
    /// Effective attributes captured once per Decide, used for berserk checks, speed and
    /// initiative.
    /// </summary>
    private CreatureAttributes _moverAttributes;

    /// <summary>
    /// Alive stacks of every player hostile to the mover, rebuilt into the same list on each
    /// Decide.
    /// </summary>
    private List<CreatureStack> _enemies;

    /// <summary>
    /// Mover's default action for this decision. DecideOffensive returns no target when it is null.
    /// </summary>
    private ActionBase _defaultAction;

    /// <summary>
    /// Whether DecideOffensive may give its Wait candidate real weight; set partly at random in
    /// Decide.
    /// </summary>
    private bool _wait;

    /// <summary>
    /// Running ProcessAction enumerator. Null means the next Logic pass must decide afresh.
    /// </summary>
    private IEnumerator _logic;
    /// <summary>
    /// Set once an Escape candidate has been processed, and stays set until a new creature or a
    /// reset. It blocks further escape candidates and enables the interception check in
    /// ProcessAction.
    /// </summary>
    private bool _escaped;
    /// <summary>
    /// Reset to true on each Decide. The jump and ranged-teleport deciders clear it when they
    /// produce a relocation, so Decide does not also add a separate escape move.
    /// </summary>
    private bool _decideEscape;

    /// <summary>
    /// Optional injected random source; read through the random property.
    /// </summary>
    private IRandom _random;
    /// <summary>
    /// Score vectors for DecideRangedEscape, kept as fields so the per-tile scan allocates nothing.
    /// _v holds the tile being scored and _bestV the best so far.
    /// </summary>
    private int[] _v = new int[6];
    private int[] _bestV = new int[6];

    /// <summary>
    /// Scratch list for the deciders that pick a random valid tile; each clears it after picking.
    /// </summary>
    private List<FieldTile> _utilityList = new List<FieldTile>(10);

    /// <summary>
    /// Random source used for every roll here. It falls back to DefaultRandom.instance while
    /// nothing is assigned, and assigning null restores that fallback.
    /// </summary>
    public IRandom random
    {
        get { return _random ?? DefaultRandom.instance; }
        set { _random = value; }
    }

    /// <summary>
    /// Advances the decision by one step per call and then ends. Each call from the battle loop
    /// performs at most one Decide plus the coroutine steps up to the next pause; newCreature marks
    /// the first call for a stack.
    /// </summary>
    public override IEnumerator Logic(bool newCreature)
    {
        // A new creature or a changed reset counter makes any paused coroutine and the escape flag
        // stale, since they belong to the previous stack or board.
        if (newCreature || _currentReset != reset)
        {
            _currentReset = reset;
            _logic = null;
            _escaped = false;
            if (debugAI)
            {
                // Clears the board labels written while scoring the previous stack.
                PPDebug.ClearLabels();
            }
        }

        while (true)
        {
            // Starting a new decision: the candidate lists from the previous pass must be empty
            // before Decide appends to them.
            if (_logic == null)
            {
                _possibleTargets.Clear();
                _possibleActions.Clear();
                if (debugAI)
                {
                    PPDebug.AppendLabel("me", scene.currentStack.tile.transform);
                }
                // Decide runs here, immediately, to produce the argument. ProcessAction only
                // starts executing on the MoveNext below.
                _logic = ProcessAction(Decide());
            }

            // The coroutine finished after setting a final decision, so the next call starts a new
            // one.
            if (!_logic.MoveNext())
            {
                _logic = null;
            }
            else if (_logic.Current != null)
            {
                // A non-null yield is the marker: a move was made without a target, so the turn is
                // re-decided right away from the new position.
                _logic = null;
                continue;
            }

            // Reached after a null yield (a move waiting to be executed) or after completion; a
            // paused coroutine resumes on the next call.
            break;
        }
        yield break;
    }

    /// <summary>
    /// Fallback when a candidate can't be carried out. A stack that has not waited yet waits, and
    /// one already waiting defends.
    /// </summary>
    private void Skip()
    {
        if (scene.currentStack.isWaiting)
        {
            scene.SetDecision(BattleDecision.Defend);
        }
        else
        {
            scene.SetDecision(BattleDecision.Wait);
        }
    }

    /// <summary>
    /// Converts one candidate into scene decisions. Wait, Defend and Spell decide at once.
    /// Otherwise any move is issued first and the coroutine yields null so the move is executed; on
    /// resumption the attack or special action is issued. Skip is the fallback whenever a step
    /// cannot be carried out.
    /// </summary>
    private IEnumerator ProcessAction(PossibleAction action)
    {
        if (debugAI)
        {
            Debug.Log("Action: " + action);
        }

        // An Escape still goes on as a move below; the flag only records that an escape happened.
        if (action.special == PossibleActionSpecial.Escape)
        {
            _escaped = true;
        }

        // Wait and Defend need no board checks, so the coroutine ends right after setting them.
        if (action.special == PossibleActionSpecial.Wait)
        {
            scene.SetDecision(BattleDecision.Wait);
            yield break;
        }

        if (action.special == PossibleActionSpecial.Defend)
        {
            scene.SetDecision(BattleDecision.Defend);
            yield break;
        }


        if (action.special == PossibleActionSpecial.Spell)
        {
            // The target may be null (the Fire.Rain candidate has none), in which case no tile
            // index is passed.
            scene.SetDecision(BattleDecision.SpellAction(action.action.className, action.target ? (IntVector2?)action.target.index : null));
            yield break;
        }

        // Records whether a move was requested before the same-tile case is cleared, so a
        // candidate with no target can tell "moved" from "nothing to do".
        var move = action.moveTo != null;

        // Staying on the current tile is not a move.
        if(action.moveTo == scene.currentStack.tile)
        {
            action.moveTo = null;
        }

        if(action.moveTo != null)
        {
            var tileX = action.moveTo.tileX;
            var tileY = action.moveTo.tileY;
            // TrimPath cuts the destination back to what the current action points can reach and
            // writes the new cell into tileX and tileY. A result of zero or less means no usable
            // path, so the stack skips.
            if (scene.TrimPath(scene.currentStack, ref tileX, ref tileY, scene.currentStack.GetActionPoints()) <= 0)
            {
                if(debugAI)
                {
                    Debug.Log("trim failed");
                    scene.DebugMap();
                }
                Skip();
                yield break;
            }
            // The trimmed cell replaces the planned one.
            action.moveTo = scene.field.GetTileAtIndex(tileX, tileY);
        }

        if (action.moveTo != null)
        {
            // A trimmed destination may be occupied, and no move is attempted onto it.
            if (action.moveTo.IsFreeFor(scene.currentStack))
            {
                scene.SetDecision(BattleDecision.Move(action.moveTo.index));
                // Pauses here so the scene can execute the move. Logic returns and resumes from
                // this point on its next call.
                yield return null;
            }
            else
            {
                Skip();
                yield break;
            }
        }

        // With no target the candidate was only a move. After moving, the marker asks Logic to
        // decide again; with no move either there is nothing to do.
        if (action.target == null)
        {
            if (!move)
            {
                Skip();
            }
            else
            {
                yield return marker;
            }

            yield break;
        }

        var stackSpecials = scene.currentStack.creature.specialActions;
        ActionBase act;
        bool special;
        // The candidate's action is used only if it is one of the creature's own special actions.
        // Any other value, including null, falls back to the default action.
        if (action.action != null && stackSpecials != null && System.Array.IndexOf(stackSpecials, action.action) >= 0)
        {
            act = action.action;
            special = true;
        }
        else
        {
            act = scene.currentStack.creature.GetDefaultAction();
            special = false;
        }

        // An empty tile targeted with the default action is treated as a movement goal and trimmed
        // to this turn's reach. If trimming fails, the stack "moves" to its own tile.
        if (action.target.creature == null && !special)
        {
            if (action.target.IsFreeFor(scene.currentStack))
            {
                var moveToTile = action.target;
                var tileX = moveToTile.tileX;
                var tileY = moveToTile.tileY;
                // Same trimming as above, but failure falls back to the current tile instead of
                // skipping.
                if (scene.TrimPath(scene.currentStack, ref tileX, ref tileY, scene.currentStack.GetActionPoints()) > 0)
                {
                    moveToTile = scene.field.GetTileAtIndex(tileX, tileY);
                }
                else
                {
                    moveToTile = scene.currentStack.tile;
                }
                if (moveToTile != null)
                {
                    scene.SetDecision(BattleDecision.Move(moveToTile.index));
                    yield break;
                }
            }

            Skip();
            yield break;
        }

        // No action means nothing can be done against the target.
        if (act == null)
        {
            Skip();
            yield break;
        }

        // Refreshes the action's cached targeting before asking it for distances.
        act.UpdateState();

        FieldTile from;
        // dist is the number of steps needed before act can hit the target, and from is the tile
        // to act from. A negative value means unreachable.
        var dist = act.GetDistanceToAct(action.target, out from);
        if (dist < 0)
        {
            Skip();
            yield break;
        }

        // Only candidates whose kind is None go through the interception check below.
        if (action.special == PossibleActionSpecial.None)
        {
            // After an escape, a stack that is not yet waiting and cannot reach the target this
            // turn (dist at least its action points) checks whether the target still acts later in
            // the initiative line. If so, and the target cannot be hit right now, the stack waits
            // instead of walking toward it.
            if (_escaped && !scene.currentStack.isWaiting && dist >= scene.currentStack.GetActionPoints())
            {
                var hasInterception = false;

                var enemy = action.target.creature;
                if (enemy.isWaitingOrder == false)
                {
                    // Starts at index 1, so the entry at the front of the line is not counted.
                    for (var i = 1; i < scene.initiativeLine.Count; i++)
                    {
                        if (scene.initiativeLine[i] == enemy)
                        {
                            hasInterception = true;
                            break;
                        }
                    }
                }

                // If the action can already be used on the target from here, there is no reason to
                // wait.
                if (hasInterception && act.IsAvailable() && act.CanTarget(action.target))
                {
                    hasInterception = false;
                }

                if (hasInterception)
                {
                    scene.SetDecision(BattleDecision.Wait);
                    yield break;
                }
            }
        }

        // dist above zero means the stack must move before acting. The move is issued when the
        // target is within reach this turn, or when the action cannot be used or cannot aim at it
        // yet. A target out of reach but already aimable is acted on from the current tile.
        if (dist > 0)
        {
            if (dist < scene.currentStack.GetActionPoints() || !act.IsAvailable() || !act.CanTarget(action.target))
            {
                var tileX = from.tileX;
                var tileY = from.tileY;
                if (scene.TrimPath(scene.currentStack, ref tileX, ref tileY, scene.currentStack.GetActionPoints()) > 0)
                {
                    from = scene.field.GetTileAtIndex(tileX, tileY);
                }
                else
                {
                    // If no path can be trimmed, the Move decision names the stack's own tile.
                    from = scene.currentStack.tile;
                }
                scene.SetDecision(BattleDecision.Move(from.index));
                // Pause so the move happens before the action decision below.
                yield return null;
            }
        }

        if (special)
        {
            // Index of act among the creature's special actions, found by reference. Null slots
            // are skipped, the last match wins, and 0 is used if nothing matches. _mover is the
            // same stack as scene.currentStack here because Decide set it.
            var index = 0;
            var specials = _mover.creature.specialActions;
            if (specials != null)
            {
                for (var i = 0; i < specials.Length; i++)
                {
                    if (!specials[i])
                    {
                        continue;
                    }

                    if (specials[i] == act)
                    {
                        index = i;
                    }
                }
            }
            // Special actions are addressed by slot index, the default action by target alone.
            scene.SetDecision(BattleDecision.SpecialAction(index, action.target.index));
        }
        else
        {
            scene.SetDecision(BattleDecision.DefaultAction(action.target.index));
        }

        // The scene checks the decision against the current board. A rejected decision turns into
        // Wait or Defend through Skip.
        if (scene.decision.Verify(scene))
        {
            yield break;
        }
        Skip();
    }

    /// <summary>
    /// Side checks relative to _mover; the null arguments leave the unused player or stack slot
    /// empty.
    /// </summary>
    private bool IsAlly(CreatureStack stack)
    {
        return scene.IsAlly(_mover, null, stack, null);
    }

    private bool IsEnemy(CreatureStack stack)
    {
        return scene.IsEnemy(_mover, null, stack, null);
    }

    /// <summary>
    /// Player-level check used when building _enemies from whole armies.
    /// </summary>
    private bool IsPlayerEnemy(BattlePlayerBase player)
    {
        return scene.IsEnemy(_mover, null, null, player);
    }

    /// <summary>
    /// Returns the share of power threatened, over alive stacks that enemyCheck accepts. Each such
    /// stack with a default action adds count × leadership to enemyPower. A shooter also adds its
    /// own count × leadership to allyPower once for every target of its default action that
    /// allyCheck accepts. Example: one shooter of 10 units with leadership 5 that can hit two
    /// allies gives 50 and 100, so the ratio is 2. With no qualifying stacks the ratio is 1.
    /// </summary>
    private float ComputeRelativeStrength(System.Func<CreatureStack, bool> enemyCheck, System.Func<CreatureStack, bool> allyCheck)
    {
        var allyPower = 0f;
        var enemyPower = 0f;
        foreach (var enemy in scene.totalCreatures)
        {
            if (enemy.isDead)
            {
                continue;
            }

            if (!enemyCheck(enemy))
            {
                continue;
            }

            var action = enemy.creature.GetDefaultAction();
            if (action == null)
            {
                continue;
            }

            // Only shooters contribute to the threatened side of the ratio.
            if (enemy.creature.isShooter)
            {
                foreach (var target in action.EnumerateCreatureTargets())
                {
                    if (allyCheck(target.stack))
                    {
                        allyPower += enemy.count * enemy.creature.metadata.leadership;
                    }
                }
            }

            // Non-shooters count only toward the total, so a side with no shooters yields a ratio
            // of 0.
            enemyPower += enemy.count * enemy.creature.metadata.leadership;
        }

        // Guard against dividing by zero when no stack qualifies.
        return enemyPower > 0 ? allyPower / enemyPower : 1f;
    }

    /// <summary>
    /// True means attack; false means the turn defaults to Defend. A berserk mover is always
    /// offensive. So is a mover when an enemy melee stack's default action can already reach an
    /// allied shooter, or when enemy shooters threaten more than 0.2 of enemy power. The mover
    /// stays defensive only if none of these fired and allied shooters threaten more than 0.8 of
    /// allied power.
    /// </summary>
    private bool IsOffensive()
    {
        if (_moverAttributes.custom.Bool("berserk"))
        {
            return true;
        }

        // Enemy melee stacks within reach of one of our shooters force an attack.
        foreach (var enemy in scene.totalCreatures)
        {
            if (enemy.isDead)
            {
                continue;
            }

            if (!IsEnemy(enemy) || enemy.creature.isShooter)
            {
                continue;
            }

            var action = enemy.creature.GetDefaultAction();
            if (action == null)
            {
                continue;
            }

            // Refreshes the enemy's targeting so EnumerateCreatureTargets reflects the current
            // board.
            action.UpdateState();

            foreach (var target in action.EnumerateCreatureTargets())
            {
                if (IsAlly(target.stack) && target.stack.creature.isShooter)
                {
                    return true;
                }
            }
        }

        // Enemy shooters aiming at our stacks: a relative strength above 0.2 triggers an attack.
        if (ComputeRelativeStrength(IsEnemy, IsAlly) > 0.2f)
        {
            return true;
        }

        // Our shooters already cover the enemy well, so holding position is preferred.
        if (ComputeRelativeStrength(IsAlly, IsEnemy) > 0.8f)
        {
            return false;
        }

        // All other cases attack.
        return true;
    }

    /// <summary>
    /// Builds the candidate list for the current stack and returns the one picked by weight. The
    /// order matters. Per-turn fields are set first; then come the offensive or defensive core
    /// candidates, special actions, spells and an escape move for ranged units. Finally, candidates
    /// needing movement are pruned for immobile stacks before the roll.
    /// </summary>
    private PossibleAction Decide()
    {
        // Deciders run later may clear this to suppress the separate escape candidate.
        _decideEscape = true;
        // Every helper reads _mover from here on.
        var mover = _mover = scene.currentStack;
        // A forced one-turn defence overrides all scoring and leaves the other per-turn fields as
        // they were.
        if (mover.scriptData.ContainsKey(DefendOnceKey))
        {
            mover.scriptData.Remove(DefendOnceKey);
            return new PossibleAction
            {
                special = PossibleActionSpecial.Defend,
                priority = 1000
            };
        }

        var creature = mover.creature;
        // Cached for DecideOffensive, the splash heuristics and the comparisons against plain
        // attacks.
        _defaultAction = creature.GetDefaultAction();
        _moverAttributes = mover.GetEffectiveAttributes();
        _moverActionPoints = mover.GetActionPoints();
        // Reuses the list between turns; its capacity is sized from all alive creatures on first
        // use.
        if (_enemies == null)
        {
            _enemies = new List<CreatureStack>(scene.aliveCreatures.Count);
        }
        else
        {
            _enemies.Clear();
        }
        // Whole armies of hostile players make up _enemies.
        foreach (var player in scene.players)
        {
            if (IsPlayerEnemy(player))
            {
                _enemies.AddRange(player.aliveArmy);
            }
        }

        if (debugAI)
        {
            Debug.Log("<color=cyan>--- " + mover.name + " ---</color>");
        }
        // Computed before the side totals below, which can still override it.
        var offensive = IsOffensive();
        if (debugAI && !offensive)
        {
            Debug.Log("<color=red>Defensive</color>");
        }

        // These side totals add count and leadership rather than multiply them; e.g. 20 units with
        // leadership 3 contribute 23.
        var ourUnitsNumWithBonus = 0;
        var enemiseNumWithBonus = 0;
        foreach (var unit in scene.totalCreatures)
        {
            if (unit.isDead)
            {
                continue;
            }

            if (IsAlly(unit))
            {
                ourUnitsNumWithBonus += unit.count + unit.creature.metadata.leadership;
            }

            if (IsEnemy(unit))
            {
                enemiseNumWithBonus += unit.count + unit.creature.metadata.leadership;
            }
        }
        // A side facing more than twice its own total always attacks, overriding IsOffensive.
        if (enemiseNumWithBonus > ourUnitsNumWithBonus * 2)
        {
            offensive = true;
        }

        // _wait stays true only when the enemy total is at least 0.8 of ours and the roll is 0.6
        // or more. It decides whether DecideOffensive gives its Wait candidate any weight.
        _wait = true;
        if (enemiseNumWithBonus < ourUnitsNumWithBonus * 0.8f || random.value < 0.6f)
        {
            _wait = false;
        }

        FieldTile mainTarget = null;
        // DecideOffensive adds its own attack, move, Wait and Defend candidates and returns the
        // main target, which may be null.
        if (offensive)
        {
            mainTarget = DecideOffensive();
            if (debugAI)
            {
                if (mainTarget != null && mainTarget.creature != null)
                {
                    Debug.Log("Target: " + mainTarget.creature.name, mainTarget.creature.gameObject);
                }
                else
                {
                    Debug.Log("Target: none");
                }
            }
        }
        else
        {
            // Defensive turns get a Defend candidate with weight 100 and no main target.
            _possibleActions.Add(new PossibleAction
            {
                special = PossibleActionSpecial.Defend,
                priority = 100
            });
        }

        // Special actions are scored in both modes; mainTarget is null when defensive.
        DecideSpecial(mainTarget);

        // Spells are considered only when the current player is the CPU player type.
        var cpuPlayer = SingletonBehaviour<BattleScene>.current.currentPlayer as BravelandOnline.BattleCpuPlayer;
        if (cpuPlayer != null)
        {
            DecideSpell(cpuPlayer, mainTarget);
        }

        // Ranged units whose action has a proximity rule other than Allowed, or an accurate range,
        // look for a better firing spot. They skip this when berserk, already escaped, or when a
        // teleport or jump decider has taken over.
        ActionRanged ranged = _defaultAction as ActionRanged;
        if (!_mover.GetEffectiveAttributes().custom.Bool("berserk"))
        {
            if (_decideEscape && !_escaped && ranged != null)
            {
                if (ranged.proximity != ActionRangedProximity.Allowed || ranged.rangeAccurate > 0)
                {
                    string debugString;
                    var escapeTile = DecideRangedEscape(mainTarget, ranged, _moverActionPoints, null, out debugString);
                    // A result equal to the mover's tile means staying put is best, so no escape
                    // is added.
                    if (escapeTile && escapeTile != _mover.tile)
                    {
                        if (debugAI)
                        {
                            PPDebug.AppendLabel("escape", escapeTile.transform);
                        }
                        var tileX = escapeTile.tileX;
                        var tileY = escapeTile.tileY;
                        // The escape tile is trimmed to this turn's path; an untrimmable tile adds
                        // no candidate.
                        if (scene.TrimPath(scene.currentStack, ref tileX, ref tileY, _moverActionPoints) > 0)
                        {
                            // Weight 500, and the main target is memorized so the unit goes back
                            // to that stack next turn.
                            _possibleActions.Add(new PossibleAction
                            {
                                special = PossibleActionSpecial.Escape,
                                moveTo = scene.field.GetTileAtIndex(tileX, tileY),
                                priority = 500,
                                memorize = mainTarget,
                                debug = debugString
                            });
                        }
                    }
                }
            }
        }

        // A stack with zero effective speed cannot move, so candidates needing movement are
        // dropped: any whose moveTo is not its own tile, every Escape, and plain attacks on
        // targets not actable from where it stands. Wait, Defend and Spell candidates are kept.
        if (_moverAttributes.effectiveSpeed == 0)
        {
            for (var i = _possibleActions.Count - 1; i >= 0; i--)
            {
                var possible = _possibleActions[i];
                // A pending step off the current tile is impossible.
                if (possible.moveTo != null && possible.moveTo != _mover.tile)
                {
                    _possibleActions.RemoveAt(i);
                }
                else
                {
                    // Of the special kinds only Escape involves moving.
                    if (possible.special != PossibleActionSpecial.None)
                    {
                        if (possible.special == PossibleActionSpecial.Escape)
                        {
                            _possibleActions.RemoveAt(i);
                        }
                    }
                    else if (possible.target != null)
                    {
                        // Candidates without an explicit action use the default action for the
                        // distance test.
                        var action = possible.action;
                        if (action == null)
                        {
                            action = _mover.creature.GetDefaultAction();
                        }
                        FieldTile from;
                        // A distance other than 0 means a step would be needed, or the target is
                        // unreachable when negative.
                        if (action != null && action.GetDistanceToAct(possible.target, out from) != 0)
                        {
                            _possibleActions.RemoveAt(i);
                        }
                    }
                }
            }
        }

        // Debug listing of every candidate with its weight.
        if (debugAI)
        {
            var sa = new string[_possibleActions.Count];
            for (var i = 0; i < _possibleActions.Count; i++)
            {
                sa[i] = _possibleActions[i].ToString();
            }
            Debug.Log("Possible: " + string.Join("; ", sa));
        }

        // Weighted roll over everything collected. An empty list yields a blank candidate that
        // ProcessAction turns into Skip.
        var actionResult = GetRandomAction(null);
        // The previous memory is always cleared, so a target is remembered for one turn only
        // unless the new pick memorizes it again.
        _mover.scriptData.Remove("memorizedTarget");
        // FieldTile is a Unity object, so this tests for a live reference.
        if (actionResult.memorize)
        {
            _mover.scriptData["memorizedTarget"] = actionResult.memorize;
            if (debugAI)
            {
                Debug.Log("Memorized: " + actionResult.memorize.creature.name, actionResult.memorize.creature.gameObject);
            }
        }
        return actionResult;
    }

    /// <summary>
    /// Signature for a replacement distance fill used by DecideRangedEscape. It receives the map by
    /// reference and the mover's cell.
    /// </summary>
    private delegate void MarkEscapeDistance(ref UtilityMap map, int x0, int y0, CreatureStack stack);

    /// <summary>
    /// Picks the tile a ranged stack should stand on. It marks distances from the mover, scores
    /// every marked free tile with a six-part vector, and keeps the lexicographically largest; the
    /// first tile found wins ties. The parts are: [0] not next to an enemy, [1] always 1, [2]
    /// reachable within actionPoints, [3] penalty for standing closer than the optimal range, [4]
    /// penalty for standing farther, [5] summed distance to enemy non-shooters. Returns null when
    /// no tile is both marked and free.
    /// </summary>
    private FieldTile DecideRangedEscape(FieldTile target, ActionRanged ranged, int actionPoints, MarkEscapeDistance markDistance, out string debugString)
    {
        // Preferred distance: the larger of the minimum range and the accurate range, or the full
        // range when no accurate range is set. E.g. rangeMin 2, rangeAccurate 0, range 6 gives 6.
        var optimalRange = Mathf.Max(ranged.rangeMin, ranged.rangeAccurate > 0 ? ranged.rangeAccurate : ranged.range);
        FieldTile bestTile = null;
        // Pooled map from the scene, released before returning.
        var map = scene.AcquireUtilityMap();
        // The ranged-teleport decider passes its own fill, which ignores obstacles beyond the
        // first step.
        if(markDistance != null)
        {
            markDistance(ref map, _mover.tile.tileX, _mover.tile.tileY, _mover);
        }
        else
        {
            scene.MarkDistance(map, _mover.tile.tileX, _mover.tile.tileY, _mover);
        }

        // Enumerating a tile yields its neighbouring tiles here. isProximity records whether the
        // mover already stands next to an enemy.
        var isProximity = false;
        foreach (var tile in _mover.tile)
        {
            if (tile.creature != null && IsEnemy(tile.creature))
            {
                isProximity = true;
                break;
            }
        }
        var field = scene.field;
        // Full scan of the field; the mapWidth and mapHeight bounds index the utility map
        // directly.
        for (var i = 0; i < scene.mapWidth; i++)
        {
            for (var j = 0; j < scene.mapHeight; j++)
            {
                // Only tiles the distance fill reached and that the mover may stand on are scored.
                if(!map.map[i, j].marked || !field.GetTileAtIndex(i, j).IsFreeFor(_mover))
                {
                    continue;
                }

                // Defaults: safe, valid, reachable, no range penalty, zero spread.
                _v[0] = 1;
                _v[1] = 1;
                _v[2] = 1;
                _v[3] = 0;
                _v[4] = 0;
                _v[5] = 0;

                var proximity = false;
                var tile = field.GetTileAtIndex(i, j);
                foreach (var nearby in tile)
                {
                    // Adjacency to an enemy matters only when the ranged action's proximity rule
                    // is not Allowed.
                    if (nearby.creature != null && ranged.proximity != ActionRangedProximity.Allowed && IsEnemy(nearby.creature))
                    {
                        // Scoring the mover's own tile can also set isProximity, and the flag then
                        // stays set for the tiles scanned after it.
                        if (tile == _mover.tile)
                        {
                            isProximity = true;
                        }
                        proximity = true;
                        break;
                    }
                }
                // Already engaged: a tile counts as safe only if it has no adjacent enemy and is
                // reachable this turn. When not engaged, adjacency alone decides.
                if (isProximity)
                {
                    if (proximity || map.map[i, j].value >= actionPoints)
                    {
                        _v[0] = 0;
                    }
                }
                else
                {
                    if (proximity)
                    {
                        _v[0] = 0;
                    }
                }

                // Tiles beyond this turn's points lose component 2, so among equally safe spots
                // the reachable ones win.
                if (map.map[i, j].value >= actionPoints)
                {
                    _v[2] = 0;
                }

                // The range penalties apply only when there is a target and the preferred range is
                // above 1.
                if (target != null && optimalRange > 1)
                {
                    var distance = scene.GetDistance(i, j, target.tileX, target.tileY);
                    // Example with optimal range 5. A tile at distance 3 scores [3] = -2 and [4] =
                    // 0; one at distance 7 scores [3] = 0 and [4] = -2. Since [3] is compared
                    // first, standing too far is preferred to standing too close.
                    _v[3] = Mathf.Min(0, distance - optimalRange);
                    _v[4] = Mathf.Min(0, optimalRange - distance);
                }

                // Larger totals mean the tile is farther from melee enemies; enemy shooters are
                // not counted.
                foreach (var enemy in scene.aliveCreatures)
                {
                    if (enemy.creature.isShooter || !IsEnemy(enemy))
                    {
                        continue;
                    }
                    _v[5] += scene.GetDistance(i, j, enemy.tile.tileX, enemy.tile.tileY);
                }

                if (debugAI)
                {
                    PPDebug.AppendLabel(_v.Select(x => x.ToString()).Aggregate((a, b) => a + "," + b) + " - " + map.map[i, j].value, tile.transform, isProximity ? Color.magenta : Color.cyan);
                }

                // The first scored tile seeds the best vector.
                if (bestTile == null)
                {
                    bestTile = tile;
                    System.Array.Copy(_v, _bestV, _v.Length);
                }
                else
                {
                    // Compares component by component: the first differing component decides, and
                    // equal vectors keep the earlier tile.
                    for (var k = 0; k < _v.Length; k++)
                    {
                        if(_v[k] == _bestV[k])
                        {
                            continue;
                        }

                        if(_v[k] > _bestV[k])
                        {
                            bestTile = tile;
                            System.Array.Copy(_v, _bestV, _v.Length);
                        }
                        break;
                    }
                }
            }
        }
        // Hands the pooled map back before returning.
        scene.ReleaseUtilityMap(map);
        // Best vector as "a,b,c,d,e,f", carried into the candidate's debug text.
        debugString = debugAI ? _bestV.Select(x => x.ToString()).Aggregate((a, b) => a + "," + b) : null;
        return bestTile;
    }

    /// <summary>
    /// Scores each spell the CPU player can cast with a spell-specific heuristic that sets a target
    /// tile and an integer priority, and collects these in _possibleSpells. One is rolled by weight
    /// and added to _possibleActions only if the player has enough runes; otherwise the player's
    /// spell turn is skipped. Spells whose names match no heuristic produce no candidate.
    /// </summary>
    private void DecideSpell(BravelandOnline.BattleCpuPlayer player, FieldTile mainTarget)
    {
        // No spells when the special button is unavailable, when the mover is berserk, or when
        // automatic battle is active for a player that supports it.
        if (!player.isSpecialButtonAvailable || _moverAttributes.custom.Bool("berserk") || (player.isAiBattleSupported && scene.aiBattleActivated))
        {
            return;
        }
        // _possibleSpells is rebuilt from scratch for every decision.
        var spells = player.GetAvailableSpells();
        _possibleSpells.Clear();
        for (var spellIndex = 0; spellIndex < spells.Length; spellIndex++)
        {
            // actionPriority, target and from start fresh for each spell. A spell whose heuristic
            // finds nothing leaves target null and adds no candidate.
            var actionPriority = 0;
            FieldTile target = null;
            FieldTile from = null;
            var spell = spells[spellIndex];
            if (spell == null)
                continue;

            // For the faction's hero ability, the cooldown values are copied from the faction
            // table before asking for the remaining cooldown rounds. Any rounds left skip it.
            var spells2 = BravelandOnline.Core.Tables.Factions[(int)player.player.faction];
            if (spell.name == spells2.heroAbility.id)
            {
                spell.initialCooldown = spells2.heroAbility.initialCooldown;
                spell.cooldown = spells2.heroAbility.cooldown;
                if (spell.GetCooldownRounds() != 0)
                    continue;
            }

            // Direct damage: the target with the highest expected average damage wins, and that
            // damage, rounded, becomes the priority.
            if (spell.name == "Fire.Arrow")
            {
                var maxExp = 0f;
                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile))
                        continue;

                    // The spell's composite component supplies the damage input for each candidate
                    // tile.
                    var compositeSpell = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
                    var input = compositeSpell.GetDamageInput(k.stack.tile);
                    // With attacker null and count 1, the spell's damage is estimated on its own,
                    // with the target's effects applied.
                    var exp = CreatureStack.CalculateDamageDataWithEffects(k.stack, null, 1, spell, input).average;
                    if (exp > maxExp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }
                if (target != null)
                {
                    // e.g. an expected 37.6 damage gives priority 38.
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Same scoring as Fire.Arrow.
            if (spell.name == "Courage.Cannon")
            {
                var maxExp = 0f;
                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile))
                        continue;

                    var compositeSpell = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
                    var input = compositeSpell.GetDamageInput(k.stack.tile);
                    var exp = CreatureStack.CalculateDamageDataWithEffects(k.stack, null, 1, spell, input).average;
                    if (exp > maxExp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Damage over time: targets already under this effect are skipped, and the expected
            // damage is doubled in the estimate.
            if (spell.name == "Mystics.Poison")
            {
                var maxExp = 0f;
                // A sample effect is created only to compare its id with effects already on
                // targets.
                var effect = spell.GetComponent<BurnEffect>().CreateEffect();
                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile) || hasEffect(k.stack, effect))
                        continue;

                    var compositeSpell = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
                    var input = compositeSpell.GetDamageInput(k.stack.tile);
                    var exp = 2f * CreatureStack.CalculateDamageDataWithEffects(k.stack, null, 1, spell, input).average;
                    if (exp > maxExp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }
            
            // Defence buff: for each candidate target, every stack hostile to it adds its expected
            // damage, scaled by the level's defence percentages, once for each effect turn in
            // which it could reach the target. The target under the most pressure wins.
            if (spell.name == "Ice.Shield")
            {
                var physAndMagic = spell.GetComponent<SpellDefenseEffectConfigurator>();
                var defense = spell.GetComponent<DefenseEffect>().turns;
                // Starting at -1 lets a target with zero expected pressure still be picked.
                var maxExp = -1f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile))
                        continue;

                    var exp = 0f;
                    foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                    {
                        if (!SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, s))
                            continue;

                        // Turn i + 1 allows movement over i + 1 turns, so farther attackers count
                        // for fewer turns.
                        for (var i = 0; i < defense; i++)
                        {
                            if (CanToAttack(s, k.stack, i + 1))
                            {
                                // Level values are percentages; dividing by 100 turns them into
                                // the factors GetDamage multiplies by.
                                exp += GetDamage(s, k.stack, physAndMagic.levels[spell.data.level].physicalDefense / 100f, physAndMagic.levels[spell.data.level].magicalDefense / 100f);
                            }
                        }                            
                    }

                    if (maxExp < exp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }

                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Retaliation shield: counts only attacks that CanToAttackWithRetaliated accepts, and
            // only physical damage, since the magical factor is 0. The physical factor is the
            // level's backfire value.
            if (spell.name == "Fire.Shield")
            {
                var backfire = spell.GetComponent<SpellBackfireEffectConfigurator>();
                var defense = spell.GetComponent<BackfireEffect>().turns;
                var maxExp = -1f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile))
                        continue;

                    var exp = 0f;
                    foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                    {
                        if (!SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, s))
                            continue;

                        for (var i = 0; i < defense; i++)
                        {
                            if (CanToAttackWithRetaliated(s, k.stack, i + 1))
                            {
                                exp += GetDamage(s, k.stack, backfire.levels[spell.data.level], 0f);
                            }
                        }                            
                    }

                    if (maxExp < exp)
                    {
                        target = k.stack.tile;
                        maxExp = exp;
                    }
                }

                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Curse on a target: every stack that counts the target as an enemy and can reach it
            // during the curse's turns adds its expected damage times the level factor. from is
            // set to the target, so the tile is memorized for the follow-up attack.
            if (spell.name == "Darkness.BlackSpot")
            {
                var maxMultDamageFactor = spell.GetComponent<SpellCurseEffectConfigurator>();
                var effect = spell.GetComponent<CurseEffect>().CreateEffect();
                var defense = spell.GetComponent<CurseEffect>().turns;
                var maxExp = -1f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile) || hasEffect(k.stack, effect))
                        continue;
                    
                    var exp = 0f;
                    foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                    {
                        // Here s is kept when the scene counts the target as an enemy of s, that
                        // is a stack that would attack it.
                        if (!SingletonBehaviour<BattleScene>.current.IsEnemy(s, null, k.stack))
                            continue;

                        for (var i = 0; i < defense; i++)
                        {
                            if (CanToAttack(s, k.stack, i + 1))
                            {
                                exp += GetDamageMultFactor(s, k.stack, maxMultDamageFactor.levels[spell.data.level]);
                            }
                        }                            
                    }

                    if (maxExp < exp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                        // from becomes the memorize tile of the spell candidate.
                        from = target;
                    }
                }

                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Damage-range buff: for each turn of the effect, the gain from raising the stack's
            // minimum damage is averaged over enemies it can reach. Separately, it is averaged
            // over enemies whose attack it would answer with retaliation, and the two averages are
            // added.
            if (spell.name == "Nature.Concentration")
            {
                var maxMultDamageFactor = spell.GetComponent<SpellConcentrationFactorEffectConfigurator>();
                var effect = spell.GetComponent<ConcentrationFactorEffect>().CreateEffect();
                var defense = spell.GetComponent<ConcentrationFactorEffect>().turns;
                var maxExp = -1f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile) || hasEffect(k.stack, effect))
                        continue;

                    var exp = 0f;
                    // One pass per effect turn, each allowing one more turn of movement.
                    for (var i = 0; i < defense; i++)
                    {
                        var countEnemyAttacked = 0;
                        var countEnemyAttackedWithRetaliatedI = 0;
                        var exp_thisStackToEnemy = 0f;
                        var exp_enemyToThisStack = 0f;

                        foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                        {
                            if (!SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, s))
                                continue;

                            // Gain of the buffed stack striking enemy s within i + 1 turns.
                            if (CanToAttack(k.stack, s, i + 1))
                            {
                                exp_thisStackToEnemy += GetDamageConcentration(k.stack, s, maxMultDamageFactor.levels[spell.data.level]);
                                countEnemyAttacked += 1;
                            }

                            // Gain the buffed stack gets against s when s strikes it and draws
                            // retaliation.
                            if (CanToAttackWithRetaliated(s, k.stack, i + 1))
                            {
                                exp_enemyToThisStack += GetDamageConcentration(k.stack, s, maxMultDamageFactor.levels[spell.data.level]);
                                countEnemyAttackedWithRetaliatedI += 1;
                            }
                        }
                        // Averaging keeps each turn's score independent of how many enemies are in
                        // range.
                        if (countEnemyAttacked > 0)
                        {
                            exp += exp_thisStackToEnemy / countEnemyAttacked;
                        }

                        if (countEnemyAttackedWithRetaliatedI > 0)
                        {
                            exp += exp_enemyToThisStack / countEnemyAttackedWithRetaliatedI;
                        }
                    }

                    if (maxExp < exp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }

                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Attack buff scored like Concentration, but with a plain damage multiplier from the
            // level table.
            if (spell.name == "Rage.Furiosity")
            {
                var maxMultDamageFactor = spell.GetComponent<SpellAttackEffectConfigurator>();
                var effect = spell.GetComponent<AttackEffect>().CreateEffect();
                var defense = spell.GetComponent<AttackEffect>().turns;
                var maxExp = -1f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile) || hasEffect(k.stack, effect))
                        continue;

                    var exp = 0f;
                    for (var i = 0; i < defense; i++)
                    {
                        var countAttacked = 0;
                        var exp_thisStackToEnemy = 0f;
                        var exp_enemyToThisStack = 0f;
                        var countAttackedWithRetaliated = 0;


                        foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                        {
                            if (!SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, s))
                                continue;

                            if (CanToAttack(k.stack, s, i + 1))
                            {
                                exp_thisStackToEnemy += GetDamageMultFactor(k.stack, s, maxMultDamageFactor.levels[spell.data.level]);
                                countAttacked += 1;
                            }

                            if (CanToAttackWithRetaliated(s, k.stack, i + 1))
                            {
                                exp_enemyToThisStack += GetDamageMultFactor(k.stack, s, maxMultDamageFactor.levels[spell.data.level]);
                                countAttackedWithRetaliated += 1;
                            }
                        }
                        if (countAttacked > 0)
                        {
                            exp += exp_thisStackToEnemy / countAttacked;
                        }
                        if (countAttackedWithRetaliated > 0)
                        {
                            exp += exp_enemyToThisStack / countAttackedWithRetaliated;
                        }
                    }

                    if (maxExp < exp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Armour-breaking curse: sums the extra damage that stacks hostile to the target can
            // deal while the curse lasts. from marks the target for memorizing.
            if (spell.name == "Darkness.DestroyArmor")
            {
                var maxMultDamageFactor = spell.GetComponent<SpellDefenseFactorEffectConfigurator>();
                var defense = spell.GetComponent<DefenseFactorEffect>().turns;
                // Starting at 0 means a target is chosen only when its total is positive.
                var maxExp = 0f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile))
                        continue;

                    var exp = 0f;
                    foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                    {
                        if (!SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, s))
                            continue;

                        for (var i = 0; i < defense; i++)
                        {
                            if (CanToAttack(s, k.stack, i + 1))
                            {
                                exp += GetDamageMultFactor(s, k.stack, maxMultDamageFactor.levels[spell.data.level]);
                            }
                        }
                    }

                    if (maxExp < exp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                        from = target;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Scored like Concentration with the level's multiplier negated. Starting at 0, a
            // target is taken only if its total exceeds zero.
            if (spell.name == "Mystics.Weakness")
            {
                var maxMultDamageFactor = spell.GetComponent<SpellAttackEffectConfigurator>();
                var effect = spell.GetComponent<AttackEffect>().CreateEffect();
                var defense = spell.GetComponent<AttackEffect>().turns;
                var maxExp = 0f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile) || hasEffect(k.stack, effect))
                        continue;
                    
                    var exp = 0f;
                    for (var i = 0; i < defense; i++)
                    {
                        var countEnemyAttacked = 0;
                        var countEnemyAttackedWithRetaliatedI = 0;
                        var exp_thisStackToEnemy = 0f;
                        var exp_enemyToThisStack = 0f;

                        foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                        {
                            if (!SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, s))
                                continue;

                            if (CanToAttack(k.stack, s, i + 1))
                            {
                                // The negated factor flips the sign of each damage contribution.
                                exp_thisStackToEnemy += GetDamageMultFactor(k.stack, s, -maxMultDamageFactor.levels[spell.data.level]);
                                countEnemyAttacked += 1;
                            }

                            if (CanToAttackWithRetaliated(s, k.stack, i + 1))
                            {
                                exp_enemyToThisStack += GetDamageMultFactor(k.stack, s, -maxMultDamageFactor.levels[spell.data.level]);
                                countEnemyAttackedWithRetaliatedI += 1;
                            }
                        }
                        if (countEnemyAttacked > 0)
                        {
                            exp += exp_thisStackToEnemy / countEnemyAttacked;
                        }

                        if (countEnemyAttackedWithRetaliatedI > 0)
                        {
                            exp += exp_enemyToThisStack / countEnemyAttackedWithRetaliatedI;
                        }
                    }

                    if (maxExp < exp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                        from = target;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Trance: each turn, every enemy shooter adds its scaled damage against the stack.
            // Enemies that the stack could engage with retaliation within i + 1 turns add an
            // averaged share.
            if (spell.name == "Rage.Trance")
            {
                var maxMultDamageFactor = spell.GetComponent<SpellRageTranceEffectConfigurator>();
                var effect = spell.GetComponent<SpellRageTranceEffect>().CreateEffect();
                var defense = spell.GetComponent<SpellRageTranceEffect>().turns;
                var maxExp = 0f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile) || hasEffect(k.stack, effect))
                        continue;

                    var exp = 0f;
                    for (var i = 0; i < defense; i++)
                    {
                        var countEnemyAttackedWithRetaliatedI = 0;
                        var exp_enemyToThisStack = 0f;

                        foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                        {
                            if (!SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, s))
                                continue;

                            // Shooters count every turn, whatever the distance.
                            if (s.creature.isShooter)
                            {
                                exp += GetDamageMultFactor(s, k.stack, maxMultDamageFactor.levels[spell.data.level]);
                            }
                            // Melee engagements are averaged like the other buffs.
                            if (CanToAttackWithRetaliated(k.stack, s, i + 1))
                            {
                                exp_enemyToThisStack += GetDamageMultFactor(s, k.stack, maxMultDamageFactor.levels[spell.data.level]);
                                countEnemyAttackedWithRetaliatedI += 1;
                            }
                        }

                        if (countEnemyAttackedWithRetaliatedI > 0)
                        {
                            exp += exp_enemyToThisStack / countEnemyAttackedWithRetaliatedI;
                        }
                    }

                    if (maxExp < exp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Direct damage, same scoring as Fire.Arrow.
            if (spell.name == "Ice.Shard")
            {
                var maxExp = 0f;
                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile))
                        continue;
                    var compositeSpell = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
                    var input = compositeSpell.GetDamageInput(k.stack.tile);
                    var exp = CreatureStack.CalculateDamageDataWithEffects(k.stack, null, 1, spell, input).average;
                    if (exp > maxExp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Slow: the same debuff scoring as Mystics.Weakness, plus GetPriorityFromSlow for the
            // positional value of slowing this stack.
            if (spell.name == "Nature.Slow")
            {
                var maxMultDamageFactor = spell.GetComponent<SpellAttackEffectConfigurator>();
                var effect = spell.GetComponent<AttackEffect>().CreateEffect();
                var defense = spell.GetComponent<AttackEffect>().turns;
                var maxExp = 0f;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile) || hasEffect(k.stack, effect))
                        continue;

                    var exp = 0f;
                    for (var i = 0; i < defense; i++)
                    {
                        var countEnemyAttacked = 0;
                        var countEnemyAttackedWithRetaliatedI = 0;
                        var exp_thisStackToEnemy = 0f;
                        var exp_enemyToThisStack = 0f;

                        foreach (var s in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                        {
                            if (!SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, s))
                                continue;

                            if (CanToAttack(k.stack, s, i + 1))
                            {
                                exp_thisStackToEnemy += GetDamageMultFactor(k.stack, s, -maxMultDamageFactor.levels[spell.data.level]);
                                countEnemyAttacked += 1;
                            }

                            if (CanToAttackWithRetaliated(s, k.stack, i + 1))
                            {
                                exp_enemyToThisStack += GetDamageMultFactor(k.stack, s, -maxMultDamageFactor.levels[spell.data.level]);
                                countEnemyAttackedWithRetaliatedI += 1;
                            }
                        }
                        if (countEnemyAttacked > 0)
                        {
                            exp += exp_thisStackToEnemy / countEnemyAttacked;
                        }

                        if (countEnemyAttackedWithRetaliatedI > 0)
                        {
                            exp += exp_enemyToThisStack / countEnemyAttackedWithRetaliatedI;
                        }
                    }

                    // GetPriorityFromSlow returns its count multiplied by 100, added to the damage
                    // part before comparison.
                    var priorityFromSlow = GetPriorityFromSlow(k.stack);
                    if (maxExp < (exp + priorityFromSlow))
                    {
                        maxExp = exp + priorityFromSlow;
                        target = k.stack.tile;
                        from = target;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Speed buff: shooters use the repositioning test, others the reach test. The priority
            // the helper sets is then overwritten with a fixed 500 or 250, and the candidate
            // exists only if the helper left a target.
            if (spell.name == "Courage.Boost")
            {
                var bonus = spell.GetComponent<SpeedEffect>().bonus;
                FieldTile boostFrom = null;
                if (_mover.creature.isShooter)
                {
                    DecideArcherVagabondBoost(_moverActionPoints + bonus, ref actionPriority, ref target, ref boostFrom);
                    // A flat weight for shooters, whatever the helper computed.
                    actionPriority = 500;
                }
                else
                {
                    DecideGoblinBoot(mainTarget, _moverActionPoints + bonus, ref actionPriority, ref target, ref boostFrom);
                    actionPriority = 250;
                }
            }
            
            // Area damage: expected damage on the target, plus percentSplash of the expected
            // damage on each neighbour that the scene does not count as an enemy of the target
            // stack.
            if (spell.name == "Courage.Bomb")
            {
                var maxExp = 0f;
                var compositeSpell = spell.GetComponent<BravelandOnline.CompositeTargetedSpell>();
                var percentSplash = spell.GetComponent<SpellSplashDamageApplicator>().percentToNeighbours;

                foreach (var k in spell.EnumerateCreatureTargets())
                {
                    if (!spell.CanTarget(k.stack.tile))
                        continue;
                    var exp = 0f;
                    var input = compositeSpell.GetDamageInput(k.stack.tile);
                    exp = CreatureStack.CalculateDamageDataWithEffects(k.stack, null, 1, spell, input).average;
                    // Neighbours of the target tile receive the splash.
                    foreach (var i in k.stack.tile)
                    {
                        if (i == null || i.creature == null)
                            continue;

                        // Stacks hostile to the target are left out of the splash sum.
                        if (SingletonBehaviour<BattleScene>.current.IsEnemy(k.stack, null, i.creature))
                            continue;

                        input = compositeSpell.GetDamageInput(i.creature.tile);
                        exp += CreatureStack.CalculateDamageDataWithEffects(i.creature, null, 1, spell, input).average * percentSplash;
                    }

                    if (maxExp < exp)
                    {
                        maxExp = exp;
                        target = k.stack.tile;
                    }
                }
                if (target != null)
                {
                    actionPriority = Mathf.RoundToInt(maxExp);
                }
            }

            // Random-target damage with no target tile. Expected damage is summed over enemies of
            // the current player. When there are more enemies than hits, each is scaled by
            // maxTargets over the enemy count; e.g. 4 enemies with 2 hits count at half each. The
            // candidate is added here directly, because target stays null and the common add below
            // is skipped.
            if (spell.name == "Fire.Rain")
            {
                var maxExp = 0f;
                var compositeSpell = spell.GetComponent<BravelandOnline.CompositeRandomTargetedSpell>();
                var maxTargets = compositeSpell.maxTargets;

                // Every stack hostile to the current player is a possible random hit.
                var targetsAll = new List<CreatureStack>();
                foreach (var i in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                {
                    if (!SingletonBehaviour<BattleScene>.current.IsEnemy(null, SingletonBehaviour<BattleScene>.current.currentPlayer, i))
                        continue;

                    targetsAll.Add(i);
                }
                // With enough hits for everyone, each enemy counts in full.
                if (targetsAll.Count <= maxTargets)
                {
                    foreach (var i in targetsAll)
                    {
                        var input = compositeSpell.GetDamageInput(i.tile);
                        maxExp += CreatureStack.CalculateDamageDataWithEffects(i, null, 1, spell, input).average;
                    }
                }
                else
                {
                    foreach (var i in targetsAll)
                    {
                        var input = compositeSpell.GetDamageInput(i.tile);
                        maxExp += CreatureStack.CalculateDamageDataWithEffects(i, null, 1, spell, input).average * maxTargets / targetsAll.Count;
                    }
                }

                _possibleSpells.Add(new PossibleAction
                {
                    action = spell,
                    special = PossibleActionSpecial.Spell,
                    target = null,
                    priority = Mathf.RoundToInt(maxExp),
                    memorize = null
                });
            }

            // Common add for every targeted spell; from becomes the memorized tile.
            if (target != null)
            {
                _possibleSpells.Add(new PossibleAction
                {
                    action = spell,
                    special = PossibleActionSpecial.Spell,
                    target = target,
                    priority = actionPriority,
                    memorize = from
                });
            }
        }

        // Only one spell candidate per turn reaches the action roll, carrying its own priority
        // into the competition with attacks.
        if (_possibleSpells.Count > 0)
        {
            if (debugAI)
            {
                foreach (var possibleSpell in _possibleSpells)
                {
                    Debug.Log(possibleSpell.ToString());
                }
            }
            // Same roulette as GetRandomAction, over the spell list.
            var selectedSpell = GetRandomSpell();
            var enactedSpell = selectedSpell.action as Spell;
            // Rune cost is checked only for the picked spell. If it is unaffordable, or the pick
            // is not a Spell, the player's spell turn is skipped instead of another spell being
            // tried.
            if (enactedSpell != null && enactedSpell.runeCost <= player.runes)
            {
                _possibleActions.Add(new PossibleAction
                {
                    action = selectedSpell.action,
                    special = PossibleActionSpecial.Spell,
                    target = selectedSpell.target,
                    priority = selectedSpell.priority,
                    memorize = selectedSpell.memorize
                });
            }
            else
            {
                // Tells the player object that no spell is cast this turn.
                player.SkipSpell();
            }
        }
    }

    /// <summary>
    /// Expected damage of the attacker's default action on the defender, multiplied by the factor
    /// for the action's damage type and capped at the defender's total hit points. Other damage
    /// types give 0. The shield heuristics use it.
    /// </summary>
    private float GetDamage(CreatureStack attacker, CreatureStack defender, float physicalDefense, float magicalDefense)
    {
        var defaultAction = attacker.creature.defaultAction;
        if (!defaultAction)
        {
            return 0f;
        }
        defaultAction.UpdateState();

        var dmgInput = defaultAction.GetDamageInput(defender.tile);
        var dmg = CreatureStack.CalculateDamageDataWithEffects(defender, attacker, attacker.count, defaultAction, dmgInput);
        var exp = dmg.average;
        // Physical attacks are scaled by the physical factor.
        if (dmgInput.type == ActionDamageType.Physical)
        {
            return Mathf.Min(exp * physicalDefense, defender.totalHitPoints);
        }
        if (dmgInput.type == ActionDamageType.Magical)
        {
            return Mathf.Min(exp * magicalDefense, defender.totalHitPoints);
        }
        // Damage types other than physical and magical contribute nothing.
        return 0f;
    }

    /// <summary>
    /// Expected gain when minimum damage is raised toward maximum by factor. minValue is
    /// interpolated with LerpInt (e.g. 10 and 20 at 0.5 give 15), the average is recomputed, and
    /// the difference is returned. The result is floored at 0 and capped at the defender's total
    /// hit points.
    /// </summary>
    private float GetDamageConcentration(CreatureStack attacker, CreatureStack defender, float factor)
    {
        var defaultAction = attacker.creature.defaultAction;
        if (!defaultAction)
        {
            return 0f;
        }
        defaultAction.UpdateState();

        var dmgInput = defaultAction.GetDamageInput(defender.tile);
        var dmg = CreatureStack.CalculateDamageDataWithEffects(defender, attacker, attacker.count, defaultAction, dmgInput);
        var de = dmg.average;
        // Only the minimum moves; the maximum stays as it was.
        dmgInput.minValue = PPUtilities.LerpInt(dmgInput.minValue, dmgInput.maxValue, factor);
        dmg = CreatureStack.CalculateDamageDataWithEffects(defender, attacker, attacker.count, defaultAction, dmgInput);
        var de2 = dmg.average;
        return Mathf.Min(defender.totalHitPoints, Mathf.Max(0, de2 - de));
    }

    /// <summary>
    /// Attacker's expected default-action damage on the defender times factor, capped at the
    /// defender's total hit points. A negative factor gives a negative result, which the cap does
    /// not limit.
    /// </summary>
    private float GetDamageMultFactor(CreatureStack attacker, CreatureStack defender, float factor)
    {
        var defaultAction = attacker.creature.defaultAction;
        if (!defaultAction)
        {
            return 0f;
        }
        defaultAction.UpdateState();

        var dmgInput = defaultAction.GetDamageInput(defender.tile);
        var dmg = CreatureStack.CalculateDamageDataWithEffects(defender, attacker, attacker.count, defaultAction, dmgInput);
        var a = dmg.average;
        return Mathf.Min(defender.totalHitPoints, a * factor);
    }

    /// <summary>
    /// Whether the attacker could reach the defender within count turns. Shooters always can.
    /// Otherwise the path distance is compared with reach: against a shooter, the attacker's own
    /// steps; against a melee stack both close in, so the combined per-turn steps are halved,
    /// rounding up. Example: two stacks each with 4 points and speed 4, count 1: GetDist gives 8,
    /// halved to 4, so a distance of 4 or less counts.
    /// </summary>
    private bool CanToAttack(CreatureStack attacker, CreatureStack defender, int count)
    {
        if (!attacker.creature.defaultAction)
        {
            return false;
        }
        // Range is not checked for shooters.
        if (attacker.creature.isShooter)
        {
            return true;
        }
        var dist = SingletonBehaviour<BattleScene>.current.GetDistance(attacker.tile.tileX, attacker.tile.tileY, defender.tile.tileX, defender.tile.tileY, attacker);
        // Shooter defenders are treated as standing still, so only the attacker's steps count.
        if (defender.creature.isShooter)
        {
            var step = GetDist(attacker, null, count);
            return step >= dist;
        }
        else
        {
            var step = GetDist(attacker, defender, count);
            // Halving, rounded up, models both stacks walking toward each other.
            step = ((step + 1) / 2);
            return step >= dist;
        }
    }

    /// <summary>
    /// Like CanToAttack, but a shooting attacker counts only when adjacent (distance 1) to a melee
    /// defender, and never against another shooter. The result marks attacks that would draw
    /// retaliation in melee.
    /// </summary>
    private bool CanToAttackWithRetaliated(CreatureStack attacker, CreatureStack defender, int count)
    {
        if (!attacker.creature.defaultAction)
        {
            return false;
        }
        int dist;
        if (attacker.creature.isShooter)
        {
            if (defender.creature.isShooter)
            {
                return false;
            }
            dist = SingletonBehaviour<BattleScene>.current.GetDistance(attacker.tile.tileX, attacker.tile.tileY, defender.tile.tileX, defender.tile.tileY, attacker);
            return dist == 1;
        }
        else
        {
            dist = SingletonBehaviour<BattleScene>.current.GetDistance(attacker.tile.tileX, attacker.tile.tileY, defender.tile.tileX, defender.tile.tileY, attacker);
            if (defender.creature.isShooter)
            {
                var stepAtack = GetDist(attacker, null, count);
                return stepAtack >= dist;
            }
            else
            {
                var stepAtack = GetDist(attacker, defender, count);
                stepAtack = ((stepAtack + 1) / 2);
                return stepAtack >= dist;
            }
        }
    }

    /// <summary>
    /// Combined steps over count turns. With one stack null it is that stack's steps. With both, it
    /// is the sum divided by count, rounding up; e.g. 9 + 8 over 2 turns gives 9. Both null gives
    /// 0.
    /// </summary>
    private int GetDist(CreatureStack attacker, CreatureStack defender, int count)
    {
        if (attacker == null && defender == null)
        {
            return 0;
        }
        if (attacker == null)
        {
            return GetStep(defender, count);
        }
        if (defender == null)
        {
            return GetStep(attacker, count);
        }  

        var step1 = GetStep(attacker, count);
        var step2 = GetStep(defender, count);
        return ((step1 + step2 + count - 1) / count);
    }

    /// <summary>
    /// Steps available over count turns: remaining action points if the stack has not finished this
    /// turn, plus effective speed for each further turn. Example: 3 points left, speed 4, count 3
    /// gives 3 + 8 = 11; after its turn it gives 8.
    /// </summary>
    private int GetStep(CreatureStack stack, int count)
    {
        var step = 0;
        if (!stack.hasFinishedTurn)
        {
            step += stack.GetActionPoints();
        }
        step += stack.GetEffectiveAttributes().effectiveSpeed * (count - 1);
        return step;
    }

    /// <summary>
    /// True when any effect on the target has the same non-empty id as the given effect. A null or
    /// id-less effect never matches.
    /// </summary>
    private bool hasEffect(CreatureStack target, CreatureStackEffect effect)
    {
        if (effect == null || string.IsNullOrEmpty(effect.id))
            return false;

        var result = false;
        foreach(var i in target.effects)
        {
            if(i == null || string.IsNullOrEmpty(i.id))
                continue;

            if(i.id == effect.id)
            {
                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Value of slowing the target, multiplied by 100. Neighbouring stacks hostile to it add 1 when
    /// it is a shooter next to a melee stack, and 2 when it is a melee stack with speed exactly 2
    /// next to a shooter. A melee target also adds, for each stack its default action reaches at
    /// exactly its speed and before that stack acts, 2 for a shooter and 1 otherwise. Example: two
    /// such melee victims give 200.
    /// </summary>
    private int GetPriorityFromSlow(CreatureStack target)
    {
        var result = 0;
        foreach (var i in target.tile)
        {
            if (i.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(i.creature, null, target))
                continue;

            // A shooter pinned next to a melee stack.
            if (target.creature.isShooter && !i.creature.creature.isShooter)
            {
                result += 1;
            }

            // A speed-2 melee stack already beside a shooter.
            if (!target.creature.isShooter && i.creature.creature.isShooter && target.GetEffectiveAttributes().effectiveSpeed == 2)
            {
                result += 2;
            }
        }
        
        if (!target.creature.isShooter)
        {
            var action = target.creature.GetDefaultAction();
            if (action == null)
            {
                // A target without a default action keeps only the neighbour points.
                return result * 100;
            }

            action.UpdateState();

            foreach (var i in action.EnumerateCreatureTargets())
            {
                // Only victims the target needs its full speed to reach count.
                if (i.distanceToAct <= 0 || i.distanceToAct != target.GetEffectiveAttributes().effectiveSpeed)
                    continue;

                var result2 = false;
                // The target acts first when it has not finished its turn and the victim has. With
                // equal turn state the initiative comparison decides, and ties go to the target.
                if (target.hasFinishedTurn != i.stack.hasFinishedTurn) {
                    result2 = !target.hasFinishedTurn;
                } else {
                    result2 = BattleScene.CompareCreatureInitiative(target, i.stack) <= 0;
                }
                if(result2)
                {
                    result += i.stack.creature.isShooter ? 2 : 1;
                }
            }
        }
        return result * 100;
    }

    /// <summary>
    /// Scores each of the mover's available special actions. Each branch, chosen by the action's
    /// className or type, sets target, from (the tile to move to first), priority and sometimes
    /// memorize. A branch that leaves target null adds nothing. Berserk movers and creatures
    /// without specials get no candidates.
    /// </summary>
    private void DecideSpecial(FieldTile mainTarget)
    {
        if (_moverAttributes.custom.Bool("berserk"))
        {
            return;
        }

        if (_mover.creature.specialActions == null || _mover.creature.specialActions.Length <= 0)
        {
            return;
        }

        for (var specialIndex = 0; specialIndex < _mover.creature.specialActions.Length; specialIndex++)
        {
            ActionBase special = null;
            special = _mover.creature.specialActions[specialIndex];
            

            if(special == null)
            {
                continue;
            }

            // Dummy actions are skipped and never scored.
            if (special is ActionDummy)
            {
                continue;
            }

            // Availability depends on the current state, so the state is refreshed first.
            special.UpdateState();
            if (!special.IsAvailable())
            {
                continue;
            }

            // Outputs for the branch below, reset for each special.
            var actionPriority = 0;
            FieldTile target = null;
            FieldTile from = null;
            FieldTile memorize = null;
            string debug = null;

            // Splash attack: expected damage on the target, capped at its hit points, plus the
            // splash ratio times the capped damage on each adjacent enemy. Targets the default
            // action could hit harder are skipped. Priority is 500 when the splash reaches an
            // enemy and 100 otherwise.
            if (special.className == "MageMeteor")
            {
                var a = (ActionWaveSplash) special; 
                // Ratio of maximum splash damage to maximum main damage; e.g. 5 and 20 give 0.25.
                var splashDamageFactor = (float) a.splashDamage.maxValue / a.damage.maxValue;
                var maxExp = 0f;
                foreach (var k in special.EnumerateCreatureTargets())
                {
                    var exp = Mathf.Min(special.GetAverageDamage(k.stack), k.stack.totalHitPoints);
                    var hasEnemies = false;
                    foreach (var i in k.stack.tile)
                    {
                        if (i.creature == null || !IsEnemy(i.creature))
                        {
                            continue;
                        }
                        hasEnemies = true;
                        exp += splashDamageFactor * Mathf.Min(special.GetAverageDamage(i.creature), i.creature.totalHitPoints);
                    }
                    // If the ordinary attack beats the special on this target, the special is not
                    // worth using on it.
                    if (_defaultAction.CanTarget(k.stack.tile) && exp < _defaultAction.GetAverageDamage(k.stack))
                    {
                        continue;
                    }
                    if (exp > maxExp)
                    {
                        maxExp = exp;
                        actionPriority = hasEnemies ? 500 : 100;
                        target = k.stack.tile;
                        from = null;
                    }
                }
            }

            // Same scoring as MageMeteor for the imp's splash action; the else-if chain starts
            // here.
            if (special.className == "ImpSpecial")
            {
                var a = (ActionWaveSplashImp)special;
                var splashDamageFactor = (float)a.splashDamage.maxValue / a.damage.maxValue;
                var maxExp = 0f;
                foreach (var k in special.EnumerateCreatureTargets())
                {
                    var exp = Mathf.Min(special.GetAverageDamage(k.stack), k.stack.totalHitPoints);
                    var hasEnemies = false;
                    foreach (var i in k.stack.tile)
                    {
                        if (i.creature == null || !IsEnemy(i.creature))
                        {
                            continue;
                        }
                        hasEnemies = true;
                        exp += splashDamageFactor * Mathf.Min(special.GetAverageDamage(i.creature), i.creature.totalHitPoints);
                    }
                    if (_defaultAction.CanTarget(k.stack.tile) && exp < _defaultAction.GetAverageDamage(k.stack))
                    {
                        continue;
                    }
                    if (exp > maxExp)
                    {
                        maxExp = exp;
                        actionPriority = hasEnemies ? 500 : 100;
                        target = k.stack.tile;
                        from = null;
                    }
                }
            }
            else if (special.className == "BarbarianFireWave" || special.className == "ChampionSwoop" || special.className == "HornedSpecial")
            {
                // Line attacks that land on a tile and hit stacks in a row are scored by
                // DecideBarbarian.
                DecideBarbarian(mainTarget, special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "FrogmanSpecial")
            {
                DecideFrogman(mainTarget, special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "WizardLightningBolt")
            {
                DecideWizard(mainTarget, special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "OrcShamanSummon" || special.className == "DruidSpawnThron")
            {
                // Both summoning actions are scored by how close their spawn tile puts the
                // creature to enemies.
                DecideOrcShamanSummon(special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "ChargeShot")
            {
                // Charged shot, cast on the mover's own tile. It is used when some enemy has at
                // least six times the floored charged damage in total hit points.
                var ranged = _defaultAction as ActionRangedCharged;

                if (ranged != null)
                {
                    for (var i = 0; i < _enemies.Count; i++)
                    {
                        var enemy = _enemies[i];
                        if (!enemy || enemy.isDead)
                        {
                            continue;
                        }
                        float dmg = CreatureStack.CalculateDamageData(enemy, _mover,
                            ranged, ranged.chargedDamage, 1).average;
                        // e.g. an expected 12.7 charged damage gives a threshold of 72 hit points.
                        var chargedHitPoints = 6f * Mathf.FloorToInt(dmg);
                        if (enemy.totalHitPoints >= chargedHitPoints)
                        {
                            actionPriority = 500;
                            target = _mover.tile;
                            from = null;
                            break;
                        }
                    }
                }
            }
            else if (special.className == "NeophyteBuff")
            {
                // Buff on an ally chosen at random. Each targetable stack weighs 1 / (1 +
                // |count/startCount - 0.75|), so a stack at 75% strength weighs 1 and one at full
                // strength 0.8. The mover itself weighs 0.25.
                var possibleTargets = scene.currentPlayer.aliveArmy;
                var priorities = new List<KeyValuePair<FieldTile,float>>(possibleTargets.Count);
                var allPriority = 0f;
                for (var i = 0; i < possibleTargets.Count; i++)
                {
                    var s = possibleTargets[i];
                    if (!special.CanTarget(s.tile))
                    {
                        continue;
                    }

                    var priority = s != _mover ? 1f / (1f + Mathf.Abs((float)s.count / s.startCount - 0.75f)) : 0.25f;
                    allPriority += priority;
                    priorities.Add(new KeyValuePair<FieldTile, float>(s.tile, priority));
                }
                if (priorities.Count > 0 && allPriority > Mathf.Epsilon)
                {
                    // Roulette over the weights: r is scaled by the total, so each stack is picked
                    // with probability weight over total.
                    var r = allPriority * random.value;
                    for (var i = 0; i < priorities.Count; i++)
                    {
                        if (r <= priorities[i].Value)
                        {
                            // Priority grows with the number of options relative to their total
                            // weight; e.g. two stacks weighing 1 and 0.8 give 300 × 2 / 1.8,
                            // floored to 333.
                            actionPriority = Mathf.FloorToInt(300 * priorities.Count / allPriority);
                            target = priorities[i].Key;
                            from = null;
                            break;
                        }
                        r -= priorities[i].Value;
                    }
                }
            }
            else if (special.className == "InfernalSpecialSpot")
            {
                DecideInfernalSpot(mainTarget, special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "MonkTeleport" ||
                     special.className == "GhostDreadfulTeleport")
            {
                DecideTeleport(mainTarget, special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "GhostShooterTeleport")
            {
                DecideTeleportRanged(mainTarget, special, ref actionPriority, ref target, ref from, ref memorize, ref debug);
            }
            else if (special.className == "PirateGirlJump")
            {
                DecidePirateGirlJump(mainTarget, special, ref actionPriority, ref target, ref from, ref memorize, ref debug);
            }
            else if (special.className == "HolyWave" || special.className == "ToughGuyCry" || special.className == "BlademasterWave")
            {
                // Area strike around a standing tile. A breadth-first search from the mover over
                // free tiles reachable this turn finds the tile whose adjacent enemies would take
                // the most expected damage from the special. Priority is 300 times that damage
                // over the default action's damage on the main target, or 1000 when there is
                // nothing to compare with.
                var averageDamage = 0f;
                if (_defaultAction && mainTarget && mainTarget.creature && !mainTarget.creature.isDead)
                {
                    averageDamage = _defaultAction.GetAverageDamage(mainTarget.creature);
                }
                var field = scene.field;
                var map = scene.AcquireUtilityMap();
                var points = _moverActionPoints;
                var index = _mover.tile.index;
                // Start cell is the mover's tile at distance 0.
                map.map[index.x, index.y].value = 0;
                map.map[index.x, index.y].marked = true;
                map.queue.Enqueue(index);
                var bestExp = 0f;
                while (map.queue.Count > 0)
                {
                    index = map.queue.Dequeue();
                    var nextValue = map.map[index.x, index.y].value + 1;
                    var exp = 0f;
                    for (var i = 0; i < Utilities.DirectionCount; i++)
                    {
                        var next = index + Utilities.Directions[i];
                        var nextTile = field.GetTileAtIndex(next);
                        // Off-field and already visited cells are skipped.
                        if(nextTile == null || map.map[next.x, next.y].marked)
                        {
                            continue;
                        }
                        // Enemies next to the dequeued tile add to its score before the free-tile
                        // test, since enemy tiles are never entered.
                        if (nextTile.creature && IsEnemy(nextTile.creature))
                        {
                            exp += special.GetAverageDamage(nextTile.creature);
                        }
                        // Only free tiles become standing spots.
                        if (!nextTile.IsFreeFor(_mover))
                        {
                            continue;
                        }
                        map.map[next.x, next.y].marked = true;
                        // A neighbour is queued only while it is closer than the action points, so
                        // only tiles reachable this turn are scored.
                        if (points > nextValue)
                        {
                            map.map[next.x, next.y].value = nextValue;
                            map.queue.Enqueue(next);
                        }
                    }
                    if(exp > bestExp)
                    {
                        // target and from are the same tile: ProcessAction moves there and then
                        // uses the special on it.
                        actionPriority = averageDamage > Mathf.Epsilon ? Mathf.RoundToInt(300 * exp / averageDamage) : 1000;
                        target = field.GetTileAtIndex(index);
                        from = target;
                        bestExp = exp;
                    }
                }
                // Returns the pooled map so other searches can acquire it.
                scene.ReleaseUtilityMap(map);
            }
            else if (special.className == "SpawnCyclopsStone")
            {
                DecideSpawnCyclopsStone(mainTarget, special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "WandererVampiricHeal")
            {
                DecideWandererVampiric(mainTarget, special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "WatchmanSpecialRaise")
            {
                DecideSkeletonHardRaise(special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "ThrowEnemyBack")
            {
                DecideOutlawAbility(special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "ThiefKingControl" ||
                     special.className == "PossessedControl" ||
                     special.className == "DemonessControl")
            {
                // Mind control: used only when more than one enemy can be targeted, and then one
                // of them is chosen at random.
                List<CreatureStack> availableTarget = null;
                for (int i = 0; i < _enemies.Count; i++)
                {
                    if (special.CanTarget(_enemies[i].tile))
                    {
                        if (availableTarget == null)
                            availableTarget = new List<CreatureStack>(3);
                        availableTarget.Add(_enemies[i]);
                    }
                }
                if (availableTarget != null && availableTarget.Count > 1)
                {
                    actionPriority = 500;
                    target = availableTarget[random.Range(0, availableTarget.Count)].tile;
                    from = null;
                    availableTarget.Clear();
                }
            }
            else if (special.className == "ShipboyShot")
            {
                DecideShipboyShot(special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "GoblingSlingInsidiousShot")
            {
                // Insidious shot, cast on the mover's own tile, is used only when no enemy stands
                // next to the mover.
                bool hasTargets = true;
                foreach (var i in _mover.tile)
                {
                    if (i == null || i.creature == null || !scene.IsEnemy(_mover, null, i.creature))
                        continue;
                    hasTargets = false;
                }
                if (hasTargets)
                {
                    actionPriority = 500;
                    target = _mover.tile;
                    from = null;
                }
            }
            else if (special is ActionHeal healAction)
            {
                var targetExp = 0f;
                // Total healing available; when it is zero the method returns, which also skips
                // any specials listed after this one.
                var remainPoints = healAction.value * _mover.count;

                if (remainPoints == 0)
                    return;

                foreach (var i in healAction.EnumerateCreatureTargets())
                {
                    if (!healAction.CanTarget(i.stack.tile))
                        continue;

                    float exp = 1;
                    if (healAction.mode == CreatureStackHealing.Heal)
                    {
                        // Share of the healing this stack would use: missing hit points of the top
                        // creature over available points, capped at 1. E.g. 30 missing with 40
                        // available gives 0.75.
                        exp = Mathf.Min(i.stack.GetEffectiveAttributes().maxHitPoints - i.stack.hitPoints, remainPoints) / (float)remainPoints;
                    }
                    else if (healAction.mode == CreatureStackHealing.Resurrect)
                    {
                        // Resurrection also counts lost creatures: (missing creatures + 1) ×
                        // maximum hit points, minus current hit points.
                        exp = Mathf.Min((i.stack.startCount - i.stack.count + 1) * i.stack.GetEffectiveAttributes().maxHitPoints - i.stack.hitPoints, remainPoints) / (float)remainPoints;
                    }

                    if (exp > targetExp)
                    {
                        targetExp = exp;
                        target = i.stack.tile;
                        // If the target must be approached first, ProcessAction moves to
                        // positionToAct.
                        from = i.distanceToAct > 0 ? i.positionToAct : null;
                    }

                    // Priority follows the best share so far: above 0.95 gives 300, otherwise 50
                    // times the share, e.g. 0.75 gives 37.
                    actionPriority = targetExp > 0.95f ? 300 : Mathf.FloorToInt(50 * targetExp);
                }
            }
            else if (special.className == "SeaDevilSilence")
            {
                DecideSeaDevilSilence(special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "SeaDevilBossSilence")
            {
                DecideSeaDevilBossSilence(special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "SkeletonHardRaise")
            {
                DecideSkeletonHardRaise(special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "SkeletonBottleHeal")
            {
                DecideSkeletonBottleHeal(special, ref actionPriority, ref target, ref from);
            }
            else if (special.className == "JarlCall")
            {
                DecideJarlCall(mainTarget, special, ref actionPriority, ref target, ref from);
            }
            else if (special is ActionBuff specialBuff)
            {
                // Buffs are matched by className. The first three names below use separate if
                // statements before the else-if chain that starts with PyroBurn.
                if (specialBuff.className == "FairyDispel")
                {
                    DecideFairyTarget(mainTarget, specialBuff, ref actionPriority, ref target, ref from);
                }

                if (specialBuff.className == "DemonOrder")
                {
                    FindBuffTargetsCheckFaction(_mover.creature, 3, ref actionPriority, ref target, ref from);
                }

                if (specialBuff.className == "CalypsoHypnosis")
                {
                    DecideCalypsoHypnosis(mainTarget, specialBuff, ref actionPriority, ref target, ref from);
                }

                if (specialBuff.className == "PyroBurn" || specialBuff.className == "GhostIceGrip" ||
                         specialBuff.className == "DriadSleep")
                {
                    // Debuffs on enemies pick the target with the highest threat value; the
                    // priority is 1000 times its kill factor.
                    float maxExp = -1;
                    foreach (var k in specialBuff.EnumerateCreatureTargets())
                    {
                        PriorityPair exp = CalculateTargetPriority(special, k.stack, null);
                        if (exp.value > maxExp)
                        {
                            maxExp = exp.value;
                            // A target the debuff cannot kill outright gets the full 1000.
                            actionPriority = Mathf.FloorToInt(1000 * exp.k);
                            target = k.stack.tile;
                            from = k.distanceToAct > 0 ? k.positionToAct : null;
                        }
                    }
                }
                else if (specialBuff.className == "MercenaryBurst")
                {
                    var action = _mover.creature.GetDefaultAction();
                    // Bonus speed from the burst effect is added before the reach test.
                    var moverActionPoints = _moverActionPoints + ((BurstEffect) specialBuff.effect).speedBonus;
                    foreach (var target2 in _enemies)
                    {
                        FieldTile fromField;
                        var dist = action.GetDistanceToAct(target2.tile, out fromField);
                        // Any enemy reachable with the boosted points makes the burst worth 500,
                        // cast on the mover's own tile.
                        if (dist >= 0 && dist < moverActionPoints)
                        {
                            actionPriority = 500;
                            target = _mover.tile;
                            from = null;
                        }
                    }
                }
                else if (specialBuff.className == "BearMad")
                {
                    // Rage buff used when the main target can be reached this turn with the speed
                    // bonus. The target is memorized so the next turn keeps attacking it.
                    var action = _mover.creature.GetDefaultAction();
                    var speed = specialBuff.effect as SpeedEffect;
                    var moverActionPoints = _moverActionPoints + (speed != null ? speed.bonus : 0);
                    if (mainTarget)
                    {
                        FieldTile fromField;
                        var dist = action.GetDistanceToAct(mainTarget, out fromField);
                        if (dist >= 0 && dist < moverActionPoints)
                        {
                            actionPriority = 500;
                            target = _mover.tile;
                            from = null;
                            memorize = mainTarget;
                        }
                    }
                }
                else if (specialBuff.className == "BearSleep")
                {
                    // Sleep is skipped while a target is remembered from last turn.
                    if (_mover.scriptData.TryGetValue("memorizedTarget", out _))
                    {
                        continue;
                    }

                    // Whether any enemy's default action would deal physical damage to the mover.
                    bool physicalDamageFound = false;
                    foreach (var i in _enemies)
                    {
                        if (i.creature.defaultAction)
                        {
                            if (i.creature.defaultAction.GetDamageInput(_mover.tile).type ==
                                ActionDamageType.Physical)
                            {
                                physicalDamageFound = true;
                            }
                        }
                    }

                    FieldTile from2 = null;
                    // Picks a free adjacent tile with no enemies around it. It gives null when no
                    // enemy is adjacent or no such tile exists.
                    DecideBearSleep(ref from2);
                    // Used when hitPoints are at most half of maxHitPoints, or after two or more
                    // hits in a row when the enemy side deals physical damage. It moves to the
                    // calmer tile first when one was found.
                    if (_moverAttributes.maxHitPoints >= 2 * _mover.hitPoints)
                    {
                        actionPriority = 500;
                        target = from2 != null ? from2 : _mover.tile;
                        from = from2;
                    }
                    else if (_mover.consequentDamagesTaken >= 2 && physicalDamageFound)
                    {
                        // Same result as the low-health case.
                        actionPriority = 500;
                        target = from2 != null ? from2 : _mover.tile;
                        from = from2;
                    }
                }
                else if (specialBuff.className == "OgreRage")
                {
                    var action = _mover.creature.GetDefaultAction();
                    if (mainTarget)
                    {
                        FieldTile fromField;
                        var dist = action.GetDistanceToAct(mainTarget, out fromField);
                        if (dist >= 0 && dist < _moverActionPoints)
                        {
                            actionPriority = 500;
                            target = _mover.tile;
                            from = null;
                            memorize = mainTarget;
                        }
                    }
                }
                else if (specialBuff.className == "HunterVulner")
                {
                    // Vulnerability curse: for each target, counts the stacks that treat it as an
                    // enemy and sums their boosted damage over the curse's turns whenever they can
                    // reach it. Priority is 100 per such stack.
                    var turns = ((CurseEffect) specialBuff.effect2.effect).turns;
                    var factors = ((CurseEffect) specialBuff.effect2.effect).factor;
                    float maxExp = -1;
                    foreach (var k in specialBuff.EnumerateCreatureTargets())
                    {
                        if (!specialBuff.CanTarget(k.stack.tile))
                        {
                            continue;
                        }
                        float exp = 0;
                        var count = 0;
                        foreach (var i in SingletonBehaviour<BattleScene>.current.aliveCreatures)
                        {
                            if (!SingletonBehaviour<BattleScene>.current.IsEnemy(i, null, k.stack))
                                continue;

                            count += 1;

                            for (var j = 0; j < turns; j++)
                            {
                                if (CanToAttack(i, k.stack, j + 1))
                                {
                                    // Multiplier 1 + factor counts the whole boosted hit, not only
                                    // the extra part.
                                    exp += GetDamageMultFactor(i, k.stack, 1 + factors);
                                }
                            }
                        }

                        if (maxExp < exp)
                        {
                            maxExp = exp;
                            target = k.stack.tile;
                            memorize = target;
                            // The target is also memorized, so the follow-up attack goes to the
                            // cursed stack.
                            actionPriority = count * 100;
                        }
                    }
                }
                else if (specialBuff.className == "ArcherVagabondBoost")
                {
                    // Speed boosts delegate to helpers with the boosted speed. The helpers set
                    // priority 500 only when the boost changes what the mover can reach.
                    var bonus = ((SpeedEffect)specialBuff.effect).bonus;
                    DecideArcherVagabondBoost(_moverActionPoints + bonus, ref actionPriority, ref target, ref from);
                }
                else if (specialBuff.className == "GoblinBoot")
                {
                    var bonus = ((SpeedEffect)specialBuff.effect).bonus;
                    DecideGoblinBoot(mainTarget, _moverActionPoints + bonus, ref actionPriority, ref target, ref from);
                }
                else if (specialBuff.className == "CerberusBuff")
                {
                    var bonus = ((SpeedEffect)specialBuff.effect).bonus;
                    DecideCerberusnBoot(mainTarget, _moverActionPoints + bonus, ref actionPriority, ref target, ref from);
                }
                else if (specialBuff.className == "GolemSnowFrozenSkin" || specialBuff.className == "GolemFireShield")
                {
                    // Golem shields: two or more hits in a row raise the shield at once. Otherwise
                    // it is raised when an enemy is within reach, and an enemy shooter also counts
                    // at a distance exactly equal to the points.
                    if (_mover.consequentDamagesTaken >= 2)
                    {
                        actionPriority = 500;
                        target = _mover.tile;
                        from = null;
                    }
                    else if (_moverAttributes.effectiveSpeed > 0)
                    {
                        var defaultAction = _mover.creature.GetDefaultAction();
                        // Frozen skin slows the golem, so reach is tested with its speed penalty
                        // applied, never below 1.
                        var moverActionPoints = specialBuff.className == "GolemSnowFrozenSkin" ? Mathf.Max(1, _moverActionPoints - ((GolemDefenseEffect) specialBuff.effect).speedPenalty) : _moverActionPoints;
                        foreach (var t in _enemies)
                        {
                            FieldTile fromF;
                            var dist = defaultAction.GetDistanceToAct(t.tile, out fromF);
                            if (dist >= 0)
                            {
                                if (dist < moverActionPoints || (t.tile.creature != null && t.tile.creature.creature.isShooter && dist == moverActionPoints))
                                {
                                    actionPriority = 500;
                                    target = _mover.tile;
                                    from = null;
                                }
                            }
                        }
                    }
                }
                else if (specialBuff.className == "Freeze" ||
                         specialBuff.className == "ElementalistRoots" ||
                         specialBuff.className == "ThornRoots")
                {
                    // Immobilising buffs on enemies; only mobile targets count. Priority counts
                    // our stacks next to the target (a shooter target next to our melee stack +1,
                    // a melee target next to our shooter +2). Melee targets also add, for each
                    // stack they could reach and hit before it acts, +2 for a shooter and +1
                    // otherwise. The highest count wins, and ties go to the stronger stack.
                    int bestPriority = 0;
                    int bestPower = 0;
                    foreach (var i in specialBuff.EnumerateCreatureTargets())
                    {
                        // Stacks that already cannot move are not worth freezing.
                        if (i.stack.GetEffectiveAttributes().effectiveSpeed == 0)
                            continue;

                        int priority = 0;

                        foreach (var j in i.stack.tile)
                        {
                            // The neighbour must not be an enemy of the mover, so only our own
                            // stacks count.
                            if(j.creature == null || IsEnemy(j.creature))
                                continue;

                            if (i.stack.creature.isShooter && !j.creature.creature.isShooter)
                            {
                                priority += 1;
                            }

                            if (!i.stack.creature.isShooter && j.creature.creature.isShooter)
                            {
                                priority += 2;
                            }
                        }

                        if (!i.stack.creature.isShooter)
                        {
                            var action = i.stack.creature.GetDefaultAction();
                            // A melee target without a default action ends the whole special scan.
                            if (action == null)
                                return;

                            action.UpdateState();

                            foreach (var j in action.EnumerateCreatureTargets())
                            {
                                if (j.distanceToAct <= 0)
                                    continue;

                                bool result2 = false;
                                if (i.stack.hasFinishedTurn != j.stack.hasFinishedTurn) {
                                    result2 = !i.stack.hasFinishedTurn;
                                } else {
                                    result2 = BattleScene.CompareCreatureInitiative(i.stack, j.stack) <= 0;
                                }
                                if (result2)
                                {
                                    priority += j.stack.creature.isShooter ? 2 : 1;
                                }
                            }
                        }

                        // Targets that threaten nothing are never frozen.
                        if (priority == 0)
                            continue;

                        // Ties on priority are broken by the target's power.
                        if (priority > bestPriority || ( priority == bestPriority && i.stack.power > bestPower ))
                        {
                            bestPriority = priority;
                            bestPower = i.stack.power;
                            actionPriority = 100 * priority;
                            target = i.stack.tile;
                            from = i.positionToAct;
                        }
                    }
                }
                else if (specialBuff.className == "JinnSlash")
                {
                    // Slash that prefers the target with the largest combined magical and physical
                    // defence, each weighted by its factor.
                    var bestMagicalPhysicalDefense = -1f;
                    
                    var bestEnemyHealthPoints = 0f;
                    foreach (var i in specialBuff.EnumerateCreatureTargets())
                    {
                        var enemyTotalDamage = specialBuff.GetAverageDamage(i.stack);

                        // Ratio of the target's total hit points to expected damage, or 1 when no
                        // damage is expected.
                        var possibleTargetHealth = enemyTotalDamage > Mathf.Epsilon
                            ? i.stack.totalHitPoints / enemyTotalDamage : 1f;

                        // A target that would die to less than half a hit is skipped when its
                        // ratio is also below the best kept so far.
                        if (possibleTargetHealth < 0.5f && possibleTargetHealth < bestEnemyHealthPoints)
                        {
                            continue;
                        }

                        var enemyAttributes = i.stack.GetEffectiveAttributes();
                        // Weighted sum of both defences; a higher sum makes the target preferred.
                        var enemyPhysAndMagicDefenseFactor = enemyAttributes.magicalDefense * enemyAttributes.magicalDefenseFactor + enemyAttributes.physicalDefense * enemyAttributes.physicalDefenseFactor;

                        if (enemyPhysAndMagicDefenseFactor > bestMagicalPhysicalDefense)
                        {
                            actionPriority = 500;
                            target = i.stack.tile;
                            from = i.positionToAct;
                            bestMagicalPhysicalDefense = enemyPhysAndMagicDefenseFactor;
                            bestEnemyHealthPoints = possibleTargetHealth;
                        }
                    }
                }
                else if (specialBuff.className == "PeasantRage")
                {
                    var defaultAction = _mover.creature.defaultAction;
                    if (defaultAction != null && mainTarget)
                    {
                        // Path distance to the main target. int.MaxValue (no path) is mapped to -1
                        // so it fails the reach test.
                        var dist = scene.GetDistance(_mover.tile.index, mainTarget.index, _mover);
                        if (dist == int.MaxValue)
                        {
                            dist = -1;
                        }

                        if (dist >= 0 && dist < _moverActionPoints)
                        {
                            actionPriority = 500;
                            target = _mover.tile;
                            from = null;
                            memorize = mainTarget;
                        }
                    }
                }
                else if (specialBuff.className == "GoblinBeerBrew")
                {
                    if (mainTarget)
                    {
                        var dist = scene.GetDistance(_mover.tile.index, mainTarget.index, _mover);
                        if (dist == int.MaxValue)
                        {
                            dist = -1;
                        }

                        // Beer brew allows one step more than the other rage buffs.
                        if (dist >= 0 && dist <= _moverActionPoints + 1)
                        {
                            actionPriority = 500;
                            target = _mover.tile;
                            from = null;
                            memorize = mainTarget;
                        }
                    }
                }
            }
            else if (special is ActionBuffMass specialBuffMass)
            {
                // Mass buffs depend on both the mover's class and the action name; the whistle
                // needs at least two eligible allies.
                if (_mover.creature.metadata.className == "ArcherBandit" && specialBuffMass.className == "Whistle")
                {
                    var buffMass = (ActionBuffAll)specialBuffMass;
                    if (FindMassBuffTargets(buffMass, 2) >= 2)
                    {
                        actionPriority = 500;
                        target = _mover.tile;
                        from = null;
                    }
                }
                else if (_mover.creature.metadata.className == "WulfLeader" && specialBuffMass.className == "Howl")
                {
                    // Howl and snowball are used whenever they are available.
                    actionPriority = 500;
                    target = _mover.tile;
                    from = null;
                }
                else if (specialBuffMass.className == "YetiSnowball")
                {
                    actionPriority = 500;
                    target = _mover.tile;
                    from = null;
                }
                else if (_mover.creature.metadata.className == "Orc" && specialBuffMass.className == "OrcCry")
                {
                    var buffMass = (ActionBuffAll)specialBuffMass;
                    var targets = FindMassBuffTargets(buffMass, 2);
                    if (targets > 0)
                    {
                        // Two or more eligible allies make the buff strong (500), a single one
                        // weak (10).
                        actionPriority = targets > 1 ? 500 : 10;
                        target = _mover.tile;
                        from = null;
                    }
                }
                else if (_mover.creature.metadata.className == "Bosun" && specialBuffMass.className == "BosunSpeed")
                {
                    var buffMass = (ActionBuffAll)specialBuffMass;
                    var targets = FindMassBuffTargets(buffMass, 2);
                    if (targets > 0)
                    {
                        actionPriority = targets > 1 ? 500 : 10;
                        target = _mover.tile;
                        from = null;
                    }
                }
                else if (_mover.creature.metadata.className == "Bard" && specialBuffMass.className == "BardBuff")
                {
                    // The bard's random buff counts allies of the listed classes.
                    var buffMass = (ActionBuffRandom) specialBuffMass;
                    var targets = FindMassBuffTargetsRandom(buffMass, 2);
                    if (targets > 0)
                    {
                        actionPriority = targets > 1 ? 500 : 10;
                        target = _mover.tile;
                        from = null;
                    }
                }
            }
            else if (special is ActionRanged rangedAction)
            {
                // Ranged special attacks take the highest-threat target; priority is 1000 times
                // its kill factor.
                var maxExp = -1f;
                foreach (var k in rangedAction.EnumerateCreatureTargets())
                {
                    var exp = CalculateTargetPriority(special, k.stack, null);
                    if (exp.value > maxExp)
                    {
                        maxExp = exp.value;
                        actionPriority = Mathf.FloorToInt(1000 * exp.k);
                        target = k.stack.tile;
                        from = k.distanceToAct > 0 ? k.positionToAct : null;
                    }
                }
            }
            else if (special is ActionMelee meleeAction)
            {
                // Melee specials; the half variant skips targets whose leadership × count exceeds
                // the mover's leadership × leadershipFactor × count.
                var meleeActionHalf = special as ActionMeleeHalf;
                var maxExp = -1f;

                if (meleeActionHalf != null)
                {
                    foreach (var k in meleeAction.EnumerateCreatureTargets())
                    {
                        // e.g. with leadershipFactor 0.5, a mover of 10 units with leadership 4
                        // skips targets above 20.
                        if (k.stack.creature.metadata.leadership * k.stack.count >
                            _mover.creature.metadata.leadership * meleeActionHalf.leadershipFactor * _mover.creature.stack.count)
                        {
                            continue;
                        }

                        PriorityPair exp = CalculateTargetPriority(special, k.stack, null);
                        if (exp.value > maxExp)
                        {
                            maxExp = exp.value;
                            actionPriority = Mathf.FloorToInt(1000 * exp.k);
                            target = k.stack.tile;
                            from = k.distanceToAct > 0 ? k.positionToAct : null;
                        }
                    }
                }
                else
                {
                    // A vampiric aura attack is skipped when the mover already has full total
                    // health.
                    if (special is ActionMeleeVampiricAura && _mover.totalHitPoints == _mover.startCount * _moverAttributes.maxHitPoints)
                        continue;
                    maxExp = -1f;
                    foreach (var k in meleeAction.EnumerateCreatureTargets())
                    {
                        // Shooters other than the creature named "Undertaker" only use melee
                        // specials on targets they need not walk to.
                        if (k.distanceToAct > 0 && _mover.creature.isShooter && _mover.creature.name != "Undertaker")
                            continue;

                        PriorityPair exp = CalculateTargetPriority(special, k.stack, null);
                        if (exp.value > maxExp)
                        {
                            maxExp = exp.value;
                            actionPriority = Mathf.FloorToInt(1000 * exp.k);
                            target = k.stack.tile;
                            from = k.distanceToAct > 0 ? k.positionToAct : null;
                        }
                    }
                }
            }
            // One candidate per special; moveTo is from, so ProcessAction walks there first.
            if (target != null)
            {
                _possibleActions.Add(new PossibleAction
                {
                    action = special,
                    target = target,
                    moveTo = from,
                    priority = actionPriority,
                    memorize = memorize
                });
            }
        }
    }

    /// <summary>
    /// Hypnosis scoring: for each target, expected hypnosis damage. If that does not kill, the
    /// effect can take hold, and the stack is not berserk, the damage the hypnotised stack would
    /// deal to the others is added, weighted by a distance table. The score is capped at the
    /// target's hit points, targets the default action hurts more are skipped, and the best gets
    /// priority 500.
    /// </summary>
    private void DecideCalypsoHypnosis(FieldTile mainTarget, ActionBuff specialBuff, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var creatures = new List<CreatureStack>();
        var dmgInput = specialBuff.damage.CreateDamageInput(1f);
        // Outputs are cleared, so no target means no candidate.
        actionPriority = 0;
        target = null;
        from = null;
        foreach (var i in specialBuff.EnumerateCreatureTargets())
        {
            creatures.Add(i.stack);
        }

        var maxExp = 0f;
        var arguments = new float[creatures.Count];
        for (var i = 0; i < creatures.Count; i++)
        {
            var exp = CreatureStack.CalculateDamageDataWithEffects(creatures[i], _mover, _mover.count, specialBuff, dmgInput).average;
            // Targets that would die gain nothing from control, so only survivors get the
            // follow-up damage.
            if (exp < creatures[i].totalHitPoints &&
                specialBuff.effect2.effect.CanAffect(creatures[i]) && !creatures[i].GetEffectiveAttributes().custom.Bool("berserk"))
            {
                var totalArgument = 0f;
                for (var j = 0; j < creatures.Count; j++)
                {
                    if (i == j)
                        continue;

                    var length = scene.GetDistance(creatures[i].tile.index, creatures[j].tile.index, creatures[i]);
                    // Distance minus one indexes WeightBerserkMode, clamped to the table, so
                    // adjacent stacks use entry 0 and far ones the last entry.
                    var index = Mathf.Clamp(length - 1, 0, BravelandOnline.Core.Tables.WeightBerserkMode.Length - 1);
                    arguments[j] = BravelandOnline.Core.Tables.WeightBerserkMode[index];
                    totalArgument += arguments[j];
                }

                var creatureAction = creatures[i].creature.defaultAction;
                for (var j = 0; j < creatures.Count; j++)
                {
                    if (i == j)
                        continue;

                    // Weights are divided by their total, so the added damage is a weighted mean
                    // over the other stacks.
                    exp += arguments[j] / totalArgument * creatureAction.GetAverageDamage(creatures[j]);
                }
            }

            // No target can be worth more than its own total hit points.
            if (exp >= creatures[i].totalHitPoints)
            {
                exp = creatures[i].totalHitPoints;
            }
            if (_defaultAction.CanTarget(creatures[i].tile) && exp < _defaultAction.GetAverageDamage(creatures[i]))
            {
                continue;
            }

            if (exp > maxExp)
            {
                maxExp = exp;
                actionPriority = 500;
                target = creatures[i].tile;
            }
        }
    }

    /// <summary>
    /// Chain lightning: each enemy is tried as the primary target. Its score is the primary damage
    /// plus the mean, over enemies within radius of it, of (secondary damage + mean third-hop
    /// damage around that enemy). Example: two secondary options worth 30 and 10, third hops
    /// included, add 20. Targets the default action hurts more are skipped, and the best gets 500.
    /// </summary>
    private void DecideWizard(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var damage = ((ActionLightningBolt)special).damage;
        var radius = ((ActionLightningBolt)special).radius;
        target = null;
        from = null;
        actionPriority = 0;
        // The three damage tiers are primary, secondary and third hop; any other array length
        // gives no candidate.
        if (damage.Length != 3)
        {
            return;
        }

        var enemies = new List<CreatureStack>();
        foreach (var enemy in SingletonBehaviour<BattleScene>.current.aliveCreatures)
        {
            if (enemy == null || enemy.isDead || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, enemy))
                continue;
            enemies.Add(enemy);
        }
        var count = enemies.Count;
        // Symmetric matrix of distances between enemies, filled once; the diagonal stays 0.
        var distance = new int[count, count];
        for (var i = 0; i < count; i++)
        {
            for (var j = i + 1; j < count; j++)
            {
                distance[i, j] = SingletonBehaviour<BattleScene>.current.GetDistance(enemies[i].tile.index, enemies[j].tile.index);
                distance[j, i] = distance[i, j];
            }
        }

        var maxExp = 0f;
        for (var i = 0; i < count; i++)
        {
            // Every hop's damage is capped at the hit stack's total hit points.
            var input = damage[0].CreateDamageInput(1f);
            var exp = Mathf.Min(enemies[i].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enemies[i], _mover, _mover.count, special, input).average);
            var tempExp = 0f;
            var tempCount = 0;

            for (var j = 0; j < count; j++)
            {
                if (i == j || distance[i, j] > radius)
                {
                    continue;
                }

                var exp2 = 0f;
                var count2 = 0;
                // Third hops exclude the primary and secondary stacks.
                for (var k = 0; k < count; k++)
                {
                    if (i == k || j == k || distance[j, k] > radius)
                    {
                        continue;
                    }
                    input = damage[2].CreateDamageInput(1f);
                    exp2 += Mathf.Min(enemies[k].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enemies[k], _mover, _mover.count, special, input).average);
                    count2 += 1;
                }

                input = damage[1].CreateDamageInput(1f);
                tempExp += Mathf.Min(enemies[j].totalHitPoints, CreatureStack.CalculateDamageDataWithEffects(enemies[j], _mover, _mover.count, special, input).average);

                if (count2 > 0)
                {
                    tempExp += exp2 / count2;
                }

                tempCount += 1;
            }
            if (tempCount > 0)
            {
                // Averaged so the primary is not favoured just for having many neighbours.
                exp += tempExp / tempCount;
            }
            if (_defaultAction.CanTarget(enemies[i].tile) && exp < _defaultAction.GetAverageDamage(enemies[i]))
            {
                continue;
            }
            if (exp > maxExp)
            {
                maxExp = exp;
                target = enemies[i].tile;
                from = null;
                actionPriority = 500;
            }
        }
    }

    /// <summary>
    /// Takes the first damaged stack found, scanning column by column, that the heal can target and
    /// that lies within range plus the mover's base speed; priority 1000.
    /// </summary>
    private void DecideSkeletonBottleHeal(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var range = ((ActionTargetingImmunity)((ActionTargetedHeal)special).targeting).range;
        var targeting = ((ActionTargetedHeal)special).targeting;
        var field = SingletonBehaviour<BattleScene>.current.field;
        for (var i = 0; i < field.tilesWidth; ++i)
        {
            for (var j = 0; j < field.tilesHeight; ++j)
            {
                var tile = field.GetTileAtIndex(i, j);
                if (tile == null || tile.creature == null || tile.creature.GetEffectiveAttributes() == null)
                {
                    continue;
                }
                var dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, tile.index, _mover);
                var maxHealth = tile.creature.startCount * tile.creature.GetEffectiveAttributes().maxHitPoints;
                // Skips tiles that fail the targeting check, are too far, or hold a stack at full
                // starting health.
                if (targeting.CheckTarget(tile) != ActionTargetCheckInfo.Action || dist >= range + _mover.creature.attributes.speed || tile.creature.totalHitPoints == maxHealth)
                {
                    continue;
                }
                var actDist = special.GetDistanceToAct(tile, out from);
                // from stays set only when the acting spot is reachable this turn; otherwise
                // ProcessAction acts from the current tile.
                if (actDist < 0 || actDist >= _moverActionPoints)
                {
                    from = null;
                }

                actionPriority = 1000;
                target = tile;
                // The first match ends the scan.
                return;
            }
        }
    }

    /// <summary>
    /// Same search as DecideBarbarian, for the frogman's line attack.
    /// </summary>
    private void DecideFrogman(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var maxRange = ((ActionTargetingBarbarian) ((ActionTargetedBarbarian) special).targeting).maxRange;
        var field = SingletonBehaviour<BattleScene>.current.field;
        float exp = 0f;

        for (var i = 0; i < field.tilesWidth; i++)
        {
            for (var j = 0; j < field.tilesHeight; j++)
            {
                var tile = field.GetTileAtIndex(i, j);
                // Candidate target tiles: the mover's own tile or any tile a creature like it
                // could occupy.
                if (tile == null || (tile != _mover.tile && !tile.IsFreeForCreature(_mover.creature)))
                {
                    continue;
                }

                for (var k = 0; k < Utilities.Directions.Length; k++)
                {
                    var position = tile.index;
                    // Walks up to maxRange steps from the tile in one direction to find landing
                    // tiles.
                    for (var n = 0; n < maxRange; n++)
                    {
                        position += Utilities.Directions[k];
                        var nextTile = field.GetTileAtIndex(position);
                        if (!nextTile)
                        {
                            break;
                        }

                        // Only free tiles reachable this turn can be landing spots.
                        if (nextTile.IsFreeForCreature(_mover.creature))
                        {
                            var dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, position, _mover);
                            if (dist != int.MaxValue && dist < _moverActionPoints)
                            {
                                // Damage is counted walking the opposite way from the target tile.
                                var tempExp = GetDamageFromFrogman((ActionTargetedBarbarian) special,
                                    -1 * Utilities.Directions[k], tile);
                                var nextTileOpposite = field.GetTileAtIndex(tile.index + -1 * Utilities.Directions[k]);
                                // A live ally right behind the target tile cancels the option.
                                if (nextTileOpposite != null && nextTileOpposite.creature != null &&
                                    IsAlly(nextTileOpposite.creature) && !nextTileOpposite.creature.isDead)
                                {
                                    tempExp = 0;
                                }

                                if (tempExp > exp)
                                {
                                    exp = tempExp;
                                    target = tile;
                                    from = nextTile;
                                    actionPriority = Mathf.RoundToInt(exp);
                                }
                            }
                        }

                        // Walking stops at the first tile the mover cannot pass through.
                        if (!_mover.creature.CanPassThroughTile(nextTile))
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expected damage along a line of special.count tiles, starting next to tile and going in
    /// direction. Only enemies count, and the i-th tile is scaled by 1/(i+1); e.g. enemies on the
    /// first and third tiles count at full and at one third.
    /// </summary>
    private float GetDamageFromFrogman(ActionTargetedBarbarian special, IntVector2 direction, FieldTile tile)
    {
        var position = tile.index;
        float exp = 0f;

        for (var i = 0; i < special.count; i++)
        {
            position += direction;
            var nextTile = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(position);

            if (nextTile == null || nextTile.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, nextTile.creature))
                continue;

            var input = special.GetDamageInput(nextTile);
            // The falloff is written into the damage input before the estimate.
            input.damageFactor = 1f / (i + 1);
            var tempDamage = CreatureStack.CalculateDamageDataWithEffects(nextTile.creature, _mover, _mover.count, special, input).average;
            exp += tempDamage;
        }

        return exp;
    }

    /// <summary>
    /// Line attack placement. For every tile the mover could target and every direction, each free
    /// tile up to maxRange away that is reachable this turn is a landing spot, and the attack
    /// sweeps the other way. The best expected damage sets target, the landing tile (from) and the
    /// priority. A live ally right behind the target tile zeroes the option.
    /// </summary>
    private void DecideBarbarian(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var maxRange = ((ActionTargetingBarbarian)((ActionTargetedBarbarian)special).targeting).maxRange;
        var field = SingletonBehaviour<BattleScene>.current.field;
        float exp = 0f;

        for (var i = 0; i < field.tilesWidth; i++)
        {
            for (var j = 0; j < field.tilesHeight; j++)
            {
                var tile = field.GetTileAtIndex(i, j);
                if (tile == null || (tile != _mover.tile && !tile.IsFreeForCreature(_mover.creature)))
                {
                    continue;
                }

                for (var k = 0; k < Utilities.Directions.Length; k++)
                {
                    var position = tile.index;
                    for (var n = 0; n < maxRange; n++)
                    {
                        position += Utilities.Directions[k];
                        var nextTile = field.GetTileAtIndex(position);
                        if (!nextTile)
                        {
                            break;
                        }

                        if (nextTile.IsFreeForCreature(_mover.creature))
                        {
                            var dist = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, position, _mover);
                            if (dist != int.MaxValue && dist < _moverActionPoints)
                            {
                                var tempExp = GetDamageFromBarbarian((ActionTargetedBarbarian) special,
                                    -1 * Utilities.Directions[k], tile);
                                var nextTileOpposite = field.GetTileAtIndex(tile.index + -1 * Utilities.Directions[k]);
                                if (nextTileOpposite != null && nextTileOpposite.creature != null &&
                                    IsAlly(nextTileOpposite.creature) && !nextTileOpposite.creature.isDead)
                                {
                                    tempExp = 0;
                                }

                                if (tempExp > exp)
                                {
                                    exp = tempExp;
                                    target = tile;
                                    from = nextTile;
                                    actionPriority = Mathf.RoundToInt(exp);
                                }
                            }
                        }

                        if (!_mover.creature.CanPassThroughTile(nextTile))
                        {
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same line-damage sum as GetDamageFromFrogman.
    /// </summary>
    private float GetDamageFromBarbarian(ActionTargetedBarbarian special, IntVector2 direction, FieldTile tile)
    {
        var position = tile.index;
        float exp = 0f;

        for (var i = 0; i < special.count; i++)
        {
            position += direction;
            var nextTile = SingletonBehaviour<BattleScene>.current.field.GetTileAtIndex(position);

            if (nextTile == null || nextTile.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, nextTile.creature))
                continue;

            var input = special.GetDamageInput(nextTile);
            input.damageFactor = 1f / (i + 1);
            var tempDamage = CreatureStack.CalculateDamageDataWithEffects(nextTile.creature, _mover, _mover.count, special, input).average;
            exp += tempDamage;
        }

        return exp;
    }

    /// <summary>
    /// Boost for a shooter stuck next to an enemy. With no enemy adjacent it clears target and
    /// stops. If a safe neighbour is reachable with normal points, it clears target too. Otherwise
    /// priority is 500 when the boosted speed reaches a safe neighbour, or a safe tile two steps
    /// away at exactly newSpeed - 1.
    /// </summary>
    private void DecideArcherVagabondBoost(int newSpeed, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var aliveEnemies = false;
        foreach (var nearby in _mover.tile)
        {
            if (nearby == null || nearby.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, nearby.creature))
                continue;

            aliveEnemies = true;
        }

        // Not engaged, so no boost is needed.
        if (!aliveEnemies)
        {
            target = null;
            return;
        }

        // A neighbour is safe when it is free and none of its own neighbours holds an enemy.
        foreach (var nearby in _mover.tile)
        {
            if (nearby == null || !nearby.IsFreeForCreature(_mover.creature))
                continue;

            var checkTilePositive = false;
            foreach (var nearbyTile in nearby)
            {
                if (nearbyTile == null || nearbyTile.creature == null ||
                    !scene.IsEnemy(_mover, null, nearbyTile.creature))
                {
                    continue;
                }
                checkTilePositive = true;
            }

            if (checkTilePositive)
                continue;

            var dist = scene.GetDistance(_mover.tile.index, nearby.index, _mover);
            // Normal points already suffice, so the boost is declined.
            if (dist != int.MaxValue && dist < _moverActionPoints)
            {
                target = null;
                return;
            }
            if (dist != int.MaxValue && dist < newSpeed)
            {
                actionPriority = 500;
                target = _mover.tile;
                from = null;
                return;
            }
        }

        // Tiles two steps away, over every pair of directions.
        for (var i = 0; i < Utilities.Directions.Length; i++)
        {
            for (var j = 0; j < Utilities.Directions.Length; j++)
            {

                var index = _mover.tile.index + Utilities.Directions[i] + Utilities.Directions[j];
                var tile = scene.field.GetTileAtIndex(index);
                if (tile == null || !tile.IsFreeForCreature(_mover.creature))
                {
                    continue;
                }
                var enemyNearby = false;
                foreach (var nearbyTile in tile)
                {
                    if (nearbyTile == null || nearbyTile.creature == null ||
                        !scene.IsEnemy(_mover, null, nearbyTile.creature))
                    {
                        continue;
                    }

                    enemyNearby = true;
                }

                if (!enemyNearby)
                {
                    var dist = scene.GetDistance(_mover.tile.index, index, _mover);
                    // The tile must be exactly one step short of the boosted speed.
                    if (dist != int.MaxValue && dist == newSpeed - 1)
                    {
                        actionPriority = 500;
                        target = _mover.tile;
                        from = null;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Melee speed boost. If any live enemy is reachable with normal points, the boost is declined
    /// (target null); otherwise priority is 500 when an enemy becomes reachable with newSpeed. When
    /// target is non-null on entry, mainTarget is tested the same way first.
    /// </summary>
    private void DecideGoblinBoot(FieldTile mainTarget, int newSpeed, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        int dist;
        var defaultAction = _mover.creature.GetDefaultAction();
        if (target)
        {
            dist = defaultAction.GetDistanceToAct(mainTarget, out from);
            if (dist >= 0 && dist < _moverActionPoints)
            {
                target = null;
                return;
            }

            if (dist >= 0 && dist < newSpeed)
            {
                actionPriority = 500;
                target = _mover.tile;
                from = null;
            }
        }

        // Declines when normal points already reach any live enemy.
        foreach (var enemy in _enemies)
        {
            if (enemy.isDead)
                continue;
            dist = defaultAction.GetDistanceToAct(enemy.tile, out from);
            if (dist >= 0 && dist < _moverActionPoints)
            {
                target = null;
                return;
            }
        }
        // Otherwise the first enemy the boost brings in reach decides.
        foreach (var enemy in _enemies)
        {
            if (enemy.isDead)
                continue;
            dist = defaultAction.GetDistanceToAct(enemy.tile, out from);
            if (dist >= 0 && dist < newSpeed)
            {
                actionPriority = 500;
                target = _mover.tile;
                from = null;
                return;
            }
        }
    }

    /// <summary>
    /// Same as DecideGoblinBoot, except that two or more hits in a row make the buff worth 500
    /// straight away.
    /// </summary>
    private void DecideCerberusnBoot(FieldTile mainTarget, int newSpeed, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        if (_mover.consequentDamagesTaken >= 2)
        {
            actionPriority = 500;
            target = _mover.tile;
            from = null;
            return;
        }

        int dist;
        var defaultAction = _mover.creature.GetDefaultAction();

        if (target)
        {
            dist = defaultAction.GetDistanceToAct(mainTarget, out from);
            if (dist >= 0 && dist < _moverActionPoints)
            {
                target = null;
                return;
            }
            if (dist >= 0 && dist < newSpeed)
            {
                actionPriority = 500;
                target = _mover.tile;
                from = null;
            }
        }

        foreach (var enemy in _enemies)
        {
            if (enemy.isDead)
                continue;
            dist = defaultAction.GetDistanceToAct(enemy.tile, out from);
            if (dist >= 0 && dist < _moverActionPoints)
            {
                target = null;
                return;
            }
        }

        foreach (var enemy in _enemies)
        {
            if (enemy.isDead)
                continue;
            dist = defaultAction.GetDistanceToAct(enemy.tile, out from);
            if (dist >= 0 && dist < newSpeed)
            {
                actionPriority = 500;
                target = _mover.tile;
                from = null;
                return;
            }
        }
    }

    /// <summary>
    /// Sets from to a free adjacent tile whose neighbours hold no enemies. It is null when no enemy
    /// is adjacent, the mover has no points, or no such tile exists.
    /// </summary>
    private void DecideBearSleep(ref FieldTile from)
    {
        var allFriendlyNearby = true;
        foreach (var nearby in _mover.tile)
        {
            if (nearby == null || nearby.creature == null)
                continue;

            if (SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, nearby.creature))
            {
                allFriendlyNearby = false;
            }
        }

        // Not engaged, so the sleep happens in place.
        if (allFriendlyNearby)
        {
            from = null;
            return;
        }

        var actionPoints = _moverActionPoints;
        if (actionPoints > 0)
        {
            // First qualifying neighbour in enumeration order wins.
            foreach (var nearby in _mover.tile)
            {
                if (nearby == null)
                    continue;

                if (nearby.IsFreeForCreature(_mover.creature))
                {
                    allFriendlyNearby = true;
                    foreach (var nearby2 in nearby)
                    {
                        if (nearby2 == null || nearby2.creature == null)
                            continue;

                        if (SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, nearby2.creature))
                        {
                            allFriendlyNearby = false;
                            break;
                        }
                    }

                    if (allFriendlyNearby)
                    {
                        from = nearby;
                        return;
                    }
                }
            }
        }
        from = null;
    }

    /// <summary>
    /// Calls another stack to act. Among other targetable stacks that can move and are not skipping
    /// turns, it picks the one whose default action has the highest best-case damage, with priority
    /// 500. A stack qualifies when the mover has no damage on the main target, when its best beats
    /// that damage, or when it reaches more than 0.4 of it.
    /// </summary>
    private void DecideJarlCall(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var mainTargetCreature = mainTarget ? mainTarget.creature : null;
        // Baseline: the mover's expected damage on the main target, or 0 without one.
        var mainTargetDmgVal = mainTargetCreature ? _defaultAction.GetAverageDamage(mainTargetCreature) : 0f;

        var finalMaxDmgVal = 0f;

        foreach (var i in special.EnumerateCreatureTargets())
        {
            if (i.stack == _mover)
                continue;

            if (!special.CanTarget(i.stack.tile))
            {
                continue;
            }
            // Immobile or turn-skipping stacks gain nothing from the call.
            if (i.stack.GetEffectiveAttributes().effectiveSpeed == 0 || i.stack.GetEffectiveAttributes().custom.Bool("skipTurn"))
                continue;

            var defaultAction = i.stack.creature.defaultAction;

            defaultAction.UpdateState();

            var maxDmgVal = 0f;
            
            foreach (var temp in defaultAction.EnumerateCreatureTargets())
            {
                var currentDmgVal = defaultAction.GetAverageDamage(temp.stack);
                if (currentDmgVal > maxDmgVal)
                {
                    maxDmgVal = currentDmgVal;
                }
            }

            if (mainTargetDmgVal < Mathf.Epsilon || maxDmgVal > mainTargetDmgVal || (maxDmgVal / mainTargetDmgVal) > 0.4f)
            {
                if (maxDmgVal > finalMaxDmgVal)
                {
                    actionPriority = 500;
                    target = i.stack.tile;
                    from = null;
                    finalMaxDmgVal = maxDmgVal;
                }
            }
        }
    }

    /// <summary>
    /// Summon placement scored over the infernal targeting's current points, with the same
    /// weighting as DecideOrcShamanSummon.
    /// </summary>
    private void DecideOrcShamanSummonOld(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var spawnCreatureAction = (ActionTargetedSpawn) special;
        var infAction = (ActionTargetingInfernalPoints) spawnCreatureAction.targeting;
        var targets = infAction.currentTargets;
        var exp = 0f;

        for (var i = 0; i < targets.Count; i++)
        {
            var tempExp = 0f;
            for (var j = 0; j < _enemies.Count; j++)
            {
                var enemy = _enemies[j];
                var dist = scene.GetDistance(targets[i].index, enemy.tile.index, spawnCreatureAction.creature.stack);
                if (dist == int.MaxValue)
                {
                    continue;
                }
                // Each enemy adds 2 for a shooter or 1 otherwise, divided by 1 + turns to reach
                // it. dist/speed is integer division, e.g. 7/3 = 2 gives a third.
                tempExp += (enemy.creature.isShooter ? 2f : 1f) / (1 + dist / spawnCreatureAction.creature.attributes.speed);
            }

            if (tempExp > 0 && tempExp > exp)
            {
                exp = tempExp;
                actionPriority = 500;
                target = targets[i];
                from = null;
            }
        }
    }

    /// <summary>
    /// Picks the spawn tile that puts the summoned creature closest to the most enemies, shooters
    /// counting double; priority is 500 when any score is positive.
    /// </summary>
    private void DecideOrcShamanSummon(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var spawnCreatureAction = (ActionTargetedSpawn) special;
        var infAction = (ActionTargetingPlaceCreature) spawnCreatureAction.targeting;

        var targets = new List<FieldTile>();
        // Fills a fresh list with every tile the placement targeting accepts.
        infAction.FillTargets(targets);

        var exp = 0f;

        for (var i = 0; i < targets.Count; i++)
        {
            var tempExp = 0f;
            for (var j = 0; j < _enemies.Count; j++)
            {
                var enemy = _enemies[j];
                var dist = scene.GetDistance(targets[i].index, enemy.tile.index, spawnCreatureAction.creature.stack);
                if (dist == int.MaxValue)
                {
                    continue;
                }
                tempExp += (enemy.creature.isShooter ? 2f : 1f) / (1 + dist / spawnCreatureAction.creature.attributes.speed);
            }

            // Strictly better, positive scores only; the first best tile is kept on ties.
            if (tempExp > 0 && tempExp > exp)
            {
                exp = tempExp;
                actionPriority = 500;
                target = targets[i];
                from = null;
            }
        }
    }

    /// <summary>
    /// Picks a random tile among those the targeting accepts as an action target; priority 500.
    /// </summary>
    private void DecideSkeletonHardRaise(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var targeting = ((TargetedCreatureAction)special).targeting;
        var field = scene.field;
        for (var i = 0; i < field.tilesWidth; ++i)
        {
            for (var j = 0; j < field.tilesHeight; ++j)
            {
                var tile = field.GetTileAtIndex(i, j);
                if (!tile || targeting.CheckTarget(tile) != ActionTargetCheckInfo.Action)
                {
                    continue;
                }
                _utilityList.Add(tile);
            }
        }
        // The list is cleared only after a pick; with no valid tile it is already empty.
        if (_utilityList.Count > 0)
        {
            target = _utilityList[random.Range(0, _utilityList.Count)];
            actionPriority = 500;
            from = null;
            _utilityList.Clear();
        }
    }

    /// <summary>
    /// Same random pick over accepted tiles as DecideSkeletonHardRaise.
    /// </summary>
    private void DecideOutlawAbility(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var targeting = ((TargetedCreatureAction)special).targeting;
        var field = scene.field;
        for (var i = 0; i < field.tilesWidth; ++i)
        {
            for (var j = 0; j < field.tilesHeight; ++j)
            {
                var tile = field.GetTileAtIndex(i, j);
                if (!tile || targeting.CheckTarget(tile) != ActionTargetCheckInfo.Action)
                {
                    continue;
                }
                _utilityList.Add(tile);
            }
        }
        if (_utilityList.Count > 0)
        {
            target = _utilityList[random.Range(0, _utilityList.Count)];
            actionPriority = 500;
            from = null;
            _utilityList.Clear();
        }
    }

    /// <summary>
    /// Area silence, cast on the mover's tile, used as soon as any enemy that is not silenced has a
    /// special action that will be available on its turn.
    /// </summary>
    private void DecideSeaDevilBossSilence(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        foreach (var creature in _enemies)
        {
            if (creature.GetEffectiveAttributes().custom.Bool("silence"))
            {
                continue;
            }
            var creature2 = creature.creature;
            if (creature2.specialActions != null && creature2.specialActions.Length > 0)
            {
                for (var i = 0; i < creature2.specialActions.Length; ++i)
                {
                    if (!creature2.specialActions[i])
                    {
                        continue;
                    }
                    creature2.specialActions[i].UpdateState();
                    // The state is refreshed before asking about the creature's next turn.
                    if (creature2.specialActions[i].WillBeAvailableOnCreatureTurn())
                    {
                        target = _mover.tile;
                        actionPriority = 500;
                        from = null;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Targeted silence: picks at random among enemies that are not silenced and have a special
    /// action available on their turn.
    /// </summary>
    private void DecideSeaDevilSilence(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var targeting = ((TargetedCreatureAction)special).targeting;
        foreach (var action in targeting.EnumerateCreatureTargets())
        {
            var stack = action.stack;
            if (stack.GetEffectiveAttributes().custom.Bool("silence"))
            {
                continue;
            }

            var hasActions = false;
            var creature2 = stack.creature;
            if (creature2.specialActions != null && creature2.specialActions.Length > 0)
            {
                for (var i = 0; i < creature2.specialActions.Length; ++i)
                {
                    if (!creature2.specialActions[i])
                    {
                        continue;
                    }
                    creature2.specialActions[i].UpdateState();
                    if (creature2.specialActions[i].WillBeAvailableOnCreatureTurn())
                    {
                        hasActions = true;
                        break;
                    }
                }
            }

            if (!hasActions)
            {
                continue;
            }

            _utilityList.Add(action.stack.tile);
        }

        if (_utilityList.Count > 0)
        {
            target = _utilityList[random.Range(0, _utilityList.Count)];
            actionPriority = 500;
            from = null;
            _utilityList.Clear();
        }
    }

    /// <summary>
    /// Picks the target with the highest threat among stacks that do not yet carry the ShipboyShot
    /// effect and have a ranged default or special action available on their turn. Priority is 1000
    /// times the kill factor.
    /// </summary>
    private void DecideShipboyShot(ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var exp = -1f;
        foreach (var i in special.EnumerateCreatureTargets())
        {
            var canBeTarget = true;
            if (i.stack.effects != null)
            {
                for (var j = 0; j < i.stack.effects.Count; j++)
                {
                    if (i.stack.effects[j].id == "ShipboyShot")
                    {
                        canBeTarget = false;
                        break;
                    }
                }
            }

            if (!canBeTarget)
                continue;

            // From here canBeTarget means "has a ranged action ready".
            canBeTarget = false;
            var creature = i.stack.creature;
            var defaultAction = creature.defaultAction;
            if (defaultAction)
            {
                defaultAction.UpdateState();
                if (defaultAction.WillBeAvailableOnCreatureTurn() && defaultAction is ActionRanged)
                {
                    canBeTarget = true;
                }
            }
            if (!canBeTarget && creature.specialActions != null && creature.specialActions.Length > 0)
            {
                for (var j = 0; j < creature.specialActions.Length; j++)
                {
                    if (creature.specialActions[j])
                    {
                        creature.specialActions[j].UpdateState();
                        if (creature.specialActions[j].WillBeAvailableOnCreatureTurn() && creature.specialActions[j] is ActionRanged)
                        {
                            canBeTarget = true;
                            break;
                        }
                    }
                }
            }

            if (!canBeTarget)
                continue;

            var exp2 = CalculateTargetPriority(special, i.stack, null);
            if (exp2.value > exp)
            {
                exp = exp2.value;
                actionPriority = Mathf.FloorToInt(1000 * exp2.k);
                target = i.stack.tile;
                from = i.distanceToAct > 0 ? i.positionToAct : null;
            }
        }
    }

    /// <summary>
    /// Places the cyclops' stone. A breadth-first search from the mover, within the targeting
    /// range, collects tiles the spawned stack could occupy. Each tile is scored by the rock's
    /// expected damage on adjacent stacks, added for enemies and subtracted for others. The best
    /// positive total, rounded, is the priority.
    /// </summary>
    private void DecideSpawnCyclopsStone(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var specialAction = special as ActionTargetedSpawn;
        actionPriority = 0;
        target = null;
        from = null;

        if (specialAction == null)
        {
            return;
        }

        var targeting = specialAction.targeting as ActionTargetingPlaceCreature;
        if (targeting == null)
        {
            return;
        }
        var cyclops = specialAction.creature;
        // The rock damage comes from the wave action on the spawned creature; without one, nothing
        // is scored.
        var rock = cyclops.GetComponentInChildren<ActionWave>();
        if (!rock)
        {
            return;
        }
        // A range of -1 means unlimited.
        var range = targeting.range == -1 ? int.MaxValue : targeting.range;
        var spawnPositions = new List<FieldTile>();
        var field = scene.field;
        var map = scene.AcquireUtilityMap();
        var index = _mover.tile.index;
        map.map[index.x, index.y].value = 0;
        map.map[index.x, index.y].marked = true;
        map.queue.Enqueue(index);
        while (map.queue.Count > 0)
        {
            index = map.queue.Dequeue();
            var value = map.map[index.x, index.y].value + 1;
            for (var i = 0; i < Utilities.DirectionCount; i++)
            {
                var next = index + Utilities.Directions[i];
                var nextTile = field.GetTileAtIndex(next);
                if (nextTile == null || map.map[next.x, next.y].marked)
                {
                    continue;
                }
                map.map[next.x, next.y].marked = true;
                map.map[next.x, next.y].value = value;
                // Cells at or beyond the range are marked but neither expanded nor used, so spawn
                // tiles lie closer than the range.
                if (value >= range)
                {
                    continue;
                }
                map.queue.Enqueue(next);
                // Occupied cells still extend the search but cannot hold the spawn.
                if (!nextTile.IsFreeFor(cyclops.stack))
                {
                    continue;
                }
                spawnPositions.Add(nextTile);
            }
        }
        for (var i = 0; i < spawnPositions.Count; i++)
        {
            var gigant = spawnPositions[i];
            var exp = 0f;
            foreach (var t in gigant)
            {
                if (t == null || !t.creature)
                {
                    continue;
                }
                var rangeDamage = rock.GetDamageInput(t.creature.tile);
                var expTemp = CreatureStack.CalculateDamageDataWithEffects(t.creature, cyclops.stack, specialAction.spawnCount, specialAction, rangeDamage).average;
                // Hitting our own or neutral stacks lowers the score.
                exp += SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, t.creature) ? expTemp : -expTemp;
            }

            // actionPriority starts at 0 and holds the running best, so only positive, strictly
            // improving totals win.
            if (Mathf.RoundToInt(exp) <= actionPriority)
            {
                continue;
            }
            actionPriority = Mathf.RoundToInt(exp);
            target = gigant;
            from = null;
        }
    }

    /// <summary>
    /// Vampiric shot, used only when the mover has at most 80% of its full starting health. It
    /// targets the enemy with the highest damage × vampiric factor, priority 500.
    /// </summary>
    private void DecideWandererVampiric(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var rangedVampiricHeal = special as ActionRangedVampiricHeal;
        actionPriority = 0;
        target = null;
        from = null;

        if (rangedVampiricHeal == null)
        {
            return;
        }

        var possibleHealth = _mover.startCount * _mover.GetEffectiveAttributes().maxHitPoints;
        var currentHealth = _mover.totalHitPoints;

        // Above 80% health, healing is not worth the action.
        if (possibleHealth * 0.8 < currentHealth)
        {
            return;
        }

        var exp = 0f;
        var field = SingletonBehaviour<BattleScene>.current.field;
        for (var i = 0; i < field.tilesWidth; i++)
        {
            for (var j = 0; j < field.tilesHeight; j++)
            {
                var tile = field.GetTileAtIndex(i, j);
                if (tile == null || tile.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, tile.creature))
                {
                    continue;
                }

                var rangeDamage = rangedVampiricHeal.GetDamageInput(tile.creature.tile);
                var damageData = CreatureStack.CalculateDamageDataWithEffects(tile.creature, _mover,
                    _mover.count, rangedVampiricHeal,
                    rangeDamage).average;

                if ((float)(damageData * rangedVampiricHeal.factorVampiric) > exp)
                {
                    exp = (float)(damageData * rangedVampiricHeal.factorVampiric);
                    actionPriority = 500;
                    target = tile;
                    from = null;
                }
            }
        }
    }

    /// <summary>
    /// Teleport to an infernal point. It is skipped when the nearest enemy is already within the
    /// mover's base speed. Otherwise it picks the point from which an enemy is closer than the
    /// nearest enemy is from the current tile; priority 1000.
    /// </summary>
    private void DecideInfernalSpot(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        var teleportAction = (ActionTeleport)special;
        var infAction = (ActionTargetingInfernalPoints)teleportAction.targeting;
        var targets = infAction.currentTargets;
        var best = int.MaxValue;
        var field = SingletonBehaviour<BattleScene>.current.field;

        // The first pass finds the mover's nearest enemy distance; best carries into the second
        // pass as the bar a point must beat.
        for (var i = 0; i < field.tilesWidth; i++)
        {
            for (var j = 0; j < field.tilesHeight; j++)
            {
                var tile = field.GetTileAtIndex(i, j);
                if (tile == null || tile.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, tile.creature))
                {
                    continue;
                }

                if (SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, tile.index, _mover) < best)
                    best = SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, tile.index, _mover);

                if (best <= _mover.creature.attributes.speed)
                    return;
            }
        }

        foreach (var i in targets)
        {
            for (var j = 0; j < field.tilesWidth; j++)
            {
                for (var k = 0; k < field.tilesHeight; k++)
                {
                    var tile = field.GetTileAtIndex(j, k);
                    if (tile == null || tile.creature == null || !SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, tile.creature))
                    {
                        continue;
                    }

                    // The same proximity test repeats inside the second pass and can still end it.
                    if (SingletonBehaviour<BattleScene>.current.GetDistance(_mover.tile.index, tile.index, _mover) <= _mover.creature.attributes.speed)
                        return;

                    var dist = SingletonBehaviour<BattleScene>.current.GetDistance(i.index, tile.index, _mover);

                    if (dist < best)
                    {
                        best = dist;
                        actionPriority = 1000;
                        target = i;
                        from = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Teleport next to the main target. A first breadth-first search from the main target flags
    /// (bit 1) free tiles within the mover's points. If the mover's tile is not among them, a
    /// second search from the mover, within the teleport range, looks for flagged tiles the
    /// teleport can target and takes the one closest to the main target. Priority 1000.
    /// </summary>
    private void DecideTeleport(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        if (!mainTarget || _moverActionPoints <= 0)
        {
            return;
        }
        var field = scene.field;
        var map = scene.AcquireUtilityMap();
        var index = mainTarget.index;
        map.map[index.x, index.y].value = 0;
        // Bit 1 marks tiles within walking reach of the main target.
        map.map[index.x, index.y].flags = 1;
        if (_moverActionPoints > 0)
        {
            map.queue.Enqueue(index);
        }
        while (map.queue.Count > 0)
        {
            index = map.queue.Dequeue();
            var num = map.map[index.x, index.y].value + 1;
            for (var i = 0; i < Utilities.DirectionCount; i++)
            {
                var next = index + Utilities.Directions[i];
                var nextTile = field.GetTileAtIndex(next);
                if (nextTile == null || map.map[next.x, next.y].flags == 1U || !nextTile.IsFreeFor(_mover))
                {
                    continue;
                }
                map.map[next.x, next.y].flags = 1U;
                map.map[next.x, next.y].value = num;
                // Cells at a distance equal to the points are flagged but not expanded, so flagged
                // tiles lie within the points of the target.
                if (_moverActionPoints > num)
                {
                    map.queue.Enqueue(next);
                }
            }
        }

        index = _mover.tile.index;
        // Flags 0 on the mover's tile means it is not within walking reach of the target, so a
        // teleport is considered.
        if (map.map[index.x, index.y].flags == 0U)
        {
            var teleportAction = (ActionTeleport)special;
            var infAction = (ActionTargetingPlaceCreature)teleportAction.targeting;
            var num = infAction.range;
            // A negative range means unlimited.
            if (num < 0) num = int.MaxValue;

            map.map[index.x, index.y].value = 0;
            // Bit 2 marks cells visited by the second search and leaves bit 1 intact.
            map.map[index.x, index.y].flags |= 2;
            if (num > 0)
            {
                map.queue.Enqueue(index);
            }

            var best = int.MaxValue;

            while (map.queue.Count > 0)
            {
                index = map.queue.Dequeue();
                var num2 = map.map[index.x, index.y].value + 1;
                for (var i = 0; i < Utilities.DirectionCount; i++)
                {
                    var next2 = index + Utilities.Directions[i];
                    var nextTile2 = field.GetTileAtIndex(next2);

                    if (nextTile2 == null || (map.map[next2.x, next2.y].flags & 2) != 0U)
                    {
                        continue;
                    }

                    // value still holds the first search's distance from the target here, so best
                    // tracks the landing tile nearest the target.
                    if ((map.map[next2.x, next2.y].flags & 1U) != 0U && teleportAction.CanTarget(nextTile2))
                    {
                        if (map.map[next2.x, next2.y].value < best)
                        {
                            actionPriority = 1000;
                            target = nextTile2;
                            from = null;
                            best = map.map[next2.x, next2.y].value;
                        }
                    }
                    // Only now is the cell marked visited and its value overwritten with the
                    // distance from the mover.
                    map.map[next2.x, next2.y].flags |= 2;
                    map.map[next2.x, next2.y].value = num2;

                    if (num > num2)
                    {
                        map.queue.Enqueue(next2);
                    }
                }
            }
        }
        // Releases the map on every path past the early return.
        scene.ReleaseUtilityMap(map);
    }

    /// <summary>
    /// Jump for a ranged stack: scores escape tiles reachable with the jump range plus normal
    /// points. The scene then returns the distance to that tile and rewrites x and y to the cell
    /// used as the jump destination. The jump is used only when walking would not suffice, and the
    /// main target is memorized.
    /// </summary>
    private void DecidePirateGirlJump(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from, ref FieldTile memorize, ref string debug)
    {
        if (!mainTarget || _moverActionPoints <= 0)
        {
            return;
        }
        var teleportAction = (ActionTeleport)special;
        var pos = (ActionTargetingMove)teleportAction.targeting;
        // The jump range widens the points given to the escape scoring.
        var tile = DecideRangedEscape(mainTarget, (ActionRanged)_defaultAction, pos.range + _moverActionPoints, null, out debug);
        if (!tile)
        {
            return;
        }
        if (debugAI)
        {
            PPDebug.AppendLabel("jump", tile.transform);
        }
        var x = tile.tileX;
        var y = tile.tileY;
        var point = _mover.tile.index;
        // This GetDistance overload takes the jump range and outputs the jump cell in x and y.
        var dist = scene.GetDistance(point.x, point.y, x, y, pos.range, out x, out y, _mover);
        // Walking already gets there this turn, so no jump.
        if (dist < _moverActionPoints)
        {
            return;
        }
        // A jump already relocates the unit, so Decide adds no separate escape move.
        _decideEscape = false;
        actionPriority = 1000;
        target = scene.field.GetTileAtIndex(x, y);
        from = null;
        memorize = mainTarget;
    }

    /// <summary>
    /// Dispel. Enemies with positive cast effects get weight 500 per effect, and our stacks with
    /// negative cast effects 1000 per effect. One is picked by weighted roll, with priority 500.
    /// </summary>
    private void DecideFairyTarget(FieldTile mainTarget, ActionBuff specialBuff, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        _possibleTargets.Clear();

        var field = SingletonBehaviour<BattleScene>.current.field;
        actionPriority = 0;
        target = null;

        // Each matching effect adds another entry, so stacks with more such effects are likelier.
        foreach (var enemy in _enemies)
        {
            if (!enemy.hasEffects)
                continue;

            for(var i = 0; i < enemy.effects.Count; i++)
            {
                if(enemy.effects[i].type == CreatureStackEffectType.Casted && enemy.effects[i].GetIndication() == CreatureStackEffectIndication.Positive)
                {
                    _possibleTargets.Add(new PossibleTarget
                    {
                        target = enemy.tile,
                        priority = 500
                    });
                }
            }
        }
        // Non-enemy stacks are found by scanning every field tile.
        for (var i = 0; i < field.tilesWidth; ++i)
        {
            for (var j = 0; j < field.tilesHeight; ++j)
            {
                var tile = field.GetTileAtIndex(i, j);
                if (tile == null || tile.creature == null || tile.creature.GetEffectiveAttributes() == null || SingletonBehaviour<BattleScene>.current.IsEnemy(_mover, null, tile.creature))
                {
                    continue;
                }

                if (!tile.creature.hasEffects)
                    continue;

                for (var k = 0; k < tile.creature.effects.Count; k++)
                {
                    if (tile.creature.effects[k].type == CreatureStackEffectType.Casted && tile.creature.effects[k].GetIndication() == CreatureStackEffectIndication.Negative)
                    {
                        _possibleTargets.Add(new PossibleTarget
                        {
                            target = tile.creature.tile,
                            priority = 1000
                        });
                    }
                }
            }
        }

        // target was cleared above, so this runs whenever a candidate exists.
        if (target == null && _possibleTargets.Count > 0)
        {
            target = GetRandomTarget();
            actionPriority = 500;
        }
    }

    /// <summary>
    /// Ranged teleport: the same escape scoring as DecidePirateGirlJump, but over a distance map
    /// that ignores obstacles past the first step, since a teleport does not follow a path. A
    /// result equal to the mover's tile adds nothing.
    /// </summary>
    private void DecideTeleportRanged(FieldTile mainTarget, ActionBase special, ref int actionPriority, ref FieldTile target, ref FieldTile from, ref FieldTile memorize, ref string debug)
    {
        if (!mainTarget || _moverActionPoints <= 0)
        {
            return;
        }
        var teleportAction = (ActionTeleport)special;
        var pos = (ActionTargetingPlaceCreature)teleportAction.targeting;
        // MarkDistanceForTeleportator replaces the scene's normal distance fill.
        var tile = DecideRangedEscape(mainTarget, (ActionRanged)_defaultAction, pos.range + _moverActionPoints, MarkDistanceForTeleportator, out debug);
        if(!tile || tile.index == _mover.tile.index)
        {
            return;
        }
        if (debugAI)
        {
            PPDebug.AppendLabel("teleport", tile.transform);
        }
        var x = tile.tileX;
        var y = tile.tileY;
        _decideEscape = false;
        actionPriority = 1000;
        target = scene.field.GetTileAtIndex(x, y);
        from = null;
        memorize = mainTarget;
    }

    /// <summary>
    /// Breadth-first distance fill used for teleport scoring. It clears every cell, then expands
    /// from the start. Tiles the stack cannot pass are skipped only while the step value is below
    /// 2, so blocked cells next to the start stay unreached and everything beyond is filled.
    /// </summary>
    private void MarkDistanceForTeleportator(ref UtilityMap utilityMap, int x0, int y0, CreatureStack stack)
    {
        var map = utilityMap.map;
        const uint excludeFlag = 2;

        // Every cell starts unmarked at -1.
        for (var i = 0; i < scene.mapWidth; ++i)
        {
            for (var j = 0; j < scene.mapHeight; ++j)
            {
                map[i, j].marked = false;
                map[i, j].value = -1;
            }
        }

        map[x0, y0].marked = true;
        map[x0, y0].value = 0;
        utilityMap.queue.Clear();
        utilityMap.queue.Enqueue(new IntVector2(x0, y0));

        while (utilityMap.queue.Count > 0)
        {
            var index = utilityMap.queue.Dequeue();
            var value = map[index.x, index.y].value + 1;

            foreach (var d in Utilities.Directions)
            {
                var next = index + d;
                var tile = scene.field.GetTileAtIndex(next);
                // With excludeFlag 2, the passability test applies only to the start's direct
                // neighbours (value 1).
                if (tile == null || map[next.x, next.y].marked || stack && !stack.creature.CanPassThroughTile(tile) && excludeFlag > value)
                {
                    continue;
                }

                map[next.x, next.y].marked = true;
                map[next.x, next.y].value = value;
                utilityMap.queue.Enqueue(next);
            }
        }
    }

    /// <summary>
    /// Counts allied stacks whose class is in the buff's target list, stopping once
    /// minUnitsRequired is reached.
    /// </summary>
    private int FindMassBuffTargetsRandom(ActionBuffRandom buff, int minUnitsRequired)
    {
        var targets = 0;
        var playerCreatures = _mover.player.aliveArmy;
        for (var j = 0; j < playerCreatures.Count; j++)
        {
            var creature = playerCreatures[j];
            for (var k = 0; k < buff.targetTypes.Length; k++)
            {
                var targetType = buff.targetTypes[k];
                if (targetType.className == creature.creature.metadata.className)
                {
                    targets++;
                    break;
                }
            }

            // Early exit: callers only compare the count against small thresholds.
            if (targets == minUnitsRequired)
            {
                return targets;
            }
        }
        return targets;
    }

    /// <summary>
    /// Weighted random pick among allied stacks of the same faction as c with level at most level,
    /// each weighted by its power; priority 500.
    /// </summary>
    private void FindBuffTargetsCheckFaction(Creature c, int level, ref int actionPriority, ref FieldTile target, ref FieldTile from)
    {
        _possibleTargets.Clear();

        actionPriority = 0;
        target = null;

        var playerCreatures = _mover.player.aliveArmy;

        for (var i = 0; i < playerCreatures.Count; ++i)
        {
            var creature = playerCreatures[i];
            if (c.metadata.faction == creature.creature.metadata.faction
                && creature.creature.metadata.level <= level)
            {
                _possibleTargets.Add(new PossibleTarget
                {
                    target = creature.tile,
                    priority = (int)creature.power
                });
            }
        }

        // target was cleared above, so any qualifying stack leads to a pick.
        if (target == null && _possibleTargets.Count > 0)
        {
            target = GetRandomTarget();
            actionPriority = 500;
        }
    }

    /// <summary>
    /// Counts allied stacks the mass buff would help. With an empty target list every stack counts;
    /// otherwise a stack of a listed class counts only if it lacks the buff's first effect.
    /// Counting stops at minUnitsRequired.
    /// </summary>
    private int FindMassBuffTargets(ActionBuffAll buff, int minUnitsRequired)
    {
        var targets = 0;
        var playerCreatures = _mover.player.aliveArmy;
        for (var j = 0; j < playerCreatures.Count; j++)
        {
            var creature = playerCreatures[j];
            // An empty class list means the buff applies to anyone.
            var canBuff = buff.targetTypes.Length == 0;
            for (var k = 0; k < buff.targetTypes.Length; k++)
            {
                var targetType = buff.targetTypes[k];
                if (targetType.className == creature.creature.metadata.className)
                {
                    var canBuff2 = false;
                    // The effect id is compared with the class name of the buff's first effect.
                    if (creature.effects != null)
                    {
                        foreach (var effect in creature.effects)
                        {
                            if (effect.id == buff.effects[0].effect.className)
                            {
                                canBuff2 = true;
                                break;
                            }
                        }
                    }
                    if (!canBuff2)
                    {
                        canBuff = true;
                    }

                    break;
                }
            }

            if (canBuff)
            {
                targets++;
            }

            if (targets == minUnitsRequired)
            {
                return targets;
            }
        }
        return targets;
    }

    /// <summary>
    /// Roulette over _possibleTargets: rolls random.Range(0, sum) and subtracts weights until the
    /// roll falls below one. Example with 10 and 30: a roll of 25 passes the first (leaving 15) and
    /// lands in the second.
    /// </summary>
    private FieldTile GetRandomTarget()
    {
        var sum = 0;
        foreach (var i in _possibleTargets)
        {
            sum += i.priority;
        }
        int rnd = random.Range(0, sum);
        foreach (var i in _possibleTargets)
        {
            if (rnd < i.priority)
            {
                return i.target;
            }
            rnd -= i.priority;
        }
        // Fallback when the roll lands on no entry, e.g. when all weights are 0: the first entry,
        // or null for an empty list.
        return _possibleTargets.Count > 0 ? _possibleTargets[0].target : null;
    }

    /// <summary>
    /// Same roulette as GetRandomTarget over the given list, defaulting to _possibleActions. An
    /// empty list returns a blank candidate, which ProcessAction handles with Skip.
    /// </summary>
    private PossibleAction GetRandomAction(List<PossibleAction> actions)
    {
        if (actions == null)
        {
            actions = _possibleActions;
        }
        var sum = 0;
        foreach (var i in actions)
        {
            sum += i.priority;
        }
        var rnd = random.Range(0, sum);
        foreach (var i in actions)
        {
            if (rnd < i.priority)
            {
                return i;
            }
            rnd -= i.priority;
        }
        return actions.Count > 0 ? actions[0] : new PossibleAction();
    }

    /// <summary>
    /// Same roulette over _possibleSpells.
    /// </summary>
    private PossibleAction GetRandomSpell()
    {
        var sum = 0;
        foreach (var i in _possibleSpells)
        {
            sum += i.priority;
        }

        var rnd = random.Range(0, sum);
        foreach (var i in _possibleSpells)
        {
            if (rnd < i.priority)
            {
                return i;
            }
            rnd -= i.priority;
        }
        return _possibleSpells.Count > 0 ? _possibleSpells[0] : new PossibleAction();
    }

    /// <summary>
    /// True for a free tile that is the mover's own or reachable in strictly fewer steps than its
    /// points.
    /// </summary>
    private bool CanGoToAct(FieldTile tile)
    {
        return tile != null && tile.IsFreeFor(_mover) &&
               (tile == _mover.tile || scene.GetDistance(_mover.tile.index, tile.index, _mover) < _moverActionPoints);
    }

    /// <summary>
    /// Chooses the main target for the default action and adds attack, move-then-attack, Wait and
    /// Defend candidates. A live remembered target among the default action's targets wins
    /// outright, and berserk movers use BerserkSearchTarget. Otherwise enemies in reach are rolled
    /// with weight ceil(10 × threat). With nothing in reach, it picks the enemy to walk toward and
    /// may offer a Wait.
    /// </summary>
    private FieldTile DecideOffensive()
    {
        if (_defaultAction == null)
        {
            return null;
        }

        // Per-call cache of threat scores keyed by tile index.
        var priorityCache = new Dictionary<IntVector2, PriorityPair>(IntVector2.equalityComparer);
        FieldTile bestTarget = null;
        object memorized;
        FieldTile memorizedTarget = null;
        // The remembered tile counts only while a live creature stands on it.
        if (_mover.scriptData.TryGetValue("memorizedTarget", out memorized) && memorized != null)
        {
            var t = (FieldTile) memorized;
            if (t.creature != null && !t.creature.isDead)
            {
                memorizedTarget = t;
            }
        }

        // Berserk stacks skip threat scoring and target selection here.
        var berserk = _moverAttributes.custom.Bool("berserk");
        foreach (var target in _defaultAction.EnumerateCreatureTargets())
        {
            if (!IsEnemy(target.stack))
            {
                continue;
            }

            // The remembered target wins immediately, which stops filling _possibleTargets.
            if (memorizedTarget && target.stack.tile == memorizedTarget)
            {
                if (debugAI)
                {
                    Debug.Log("Remembered: " + memorizedTarget.creature.name, memorizedTarget.creature.gameObject);
                }
                bestTarget = memorizedTarget;
                break;
            }

            if (berserk)
            {
                continue;
            }

            var priorityPair = CalculateTargetPriority(_defaultAction, target.stack, priorityCache);
            // e.g. a threat value of 2.31 gives weight 24.
            var priority = Mathf.CeilToInt(priorityPair.value * 10f);
            _possibleTargets.Add(new PossibleTarget
            {
                target = target.stack.tile,
                priority = priority
            });
        }

        // The berserk candidate may target any occupied tile the search found, and its target
        // becomes the main target.
        if (berserk)
        {
            var action = BerserkSearchTarget();
            _possibleActions.Add(action);
            return action.target;
        }

        // No memory hit: roll among the scored targets.
        if (bestTarget == null && _possibleTargets.Count > 0)
        {
            bestTarget = GetRandomTarget();
        }

        if (bestTarget != null)
        {
            FieldTile moveTarget = null;
            // A slow melee stack (more than 1 point, effective speed under 5) facing a single
            // weaker target looks for another enemy that threatens our stacks, so the attack can
            // be made from the tile nearest that enemy.
            if (!_mover.creature.isShooter && _moverActionPoints > 1 && _moverAttributes.effectiveSpeed < 5 &&
                _possibleTargets.Count == 1 && bestTarget.creature.power < _mover.power)
            {
                var dist = int.MaxValue;
                CreatureStack nearestEnemy = null;
                foreach (var enemy in _enemies)
                {
                    if (enemy.tile == bestTarget)
                    {
                        continue;
                    }
                    var action = enemy.creature.GetDefaultAction();
                    if (action == null)
                    {
                        continue;
                    }
                    action.UpdateState();
                    var createdDist = scene.GetDistance(_mover.tile.index, enemy.tile.index, _mover);
                    if (createdDist >= dist)
                    {
                        continue;
                    }
                    foreach (var target in action.EnumerateCreatureTargets())
                    {
                        // Targets of melee enemies that sit on the mover's own tile are ignored;
                        // shooters count every target.
                        if (!(enemy.creature.isShooter || target.stack.tile != _mover.tile))
                        {
                            continue;
                        }

                        if (!IsAlly(target.stack))
                        {
                            continue;
                        }

                        // Nearest by path distance from the mover, among enemies threatening one
                        // of our stacks.
                        dist = createdDist;
                        nearestEnemy = enemy;
                        break;
                    }
                }

                if (nearestEnemy != null)
                {
                    if (debugAI)
                    {
                        Debug.Log("Nearest: " + nearestEnemy.name);
                    }
                    dist = int.MaxValue;
                    // Among tiles around the target that the mover can reach, takes the one
                    // nearest that enemy.
                    foreach (var n in bestTarget)
                    {
                        if (!CanGoToAct(n))
                        {
                            continue;
                        }

                        var createdDist = scene.GetDistance(n.index, nearestEnemy.tile.index, _mover);
                        if (createdDist < dist)
                        {
                            // If the mover's own tile is nearest, moveTarget stays null and a
                            // plain attack is used.
                            moveTarget = (n != _mover.tile ? n : null);
                            dist = createdDist;
                        }
                    }
                }
            }

            // A move plus attack is strongly preferred (2000) over a plain attack (100).
            if (moveTarget != null)
            {
                _possibleActions.Add(new PossibleAction
                {
                    moveTo = moveTarget,
                    target = bestTarget,
                    priority = 2000
                });
            }
            else
            {
                _possibleActions.Add(new PossibleAction
                {
                    target = bestTarget,
                    priority = 100
                });
            }
        }
        else
        {
            // Nothing in reach: a stack that is not yet waiting, while scene.currentActor.type is
            // 0, considers waiting when enemies that still have points act at higher initiative.
            if (!_mover.isWaiting && scene.currentActor.type == 0)
            {
                var count = 0;
                var countLessSpeed = 0;
                foreach (var target in scene.aliveCreatures)
                {
                    if (!IsEnemy(target))
                    {
                        continue;
                    }
                    if (target.GetActionPoints() > 0 && target.GetEffectiveAttributes().initiative >
                        _moverAttributes.initiative)
                    {
                        countLessSpeed++;
                    }

                    count++;
                }

                if (countLessSpeed > 0)
                {
                    // Weight 50 plus 200 times the share of such enemies, and only when _wait;
                    // e.g. 2 of 4 gives 150.
                    _possibleActions.Add(new PossibleAction
                    {
                        special = PossibleActionSpecial.Wait,
                        priority = _wait ? 50 + (200 * countLessSpeed / count) : 0
                    });
                }
            }

            // Target to walk toward. The first enemy with any path is taken, and later ones
            // replace it only if they have a path and a higher threat. Enemies without a path are
            // kept in p only when above the threshold of 1 and above earlier ones, for use when no
            // enemy has a path.
            var maxExp = 1f;
            FieldTile p = null;
            foreach (var t in _enemies)
            {
                var exp = CalculateTargetPriority(_defaultAction, t, priorityCache).value;
                var distance = scene.GetDistance(_mover.tile.index, t.tile.index, _mover);
                if (bestTarget != null)
                {
                    if (distance < int.MaxValue && exp > maxExp)
                    {
                        maxExp = exp;
                        bestTarget = t.tile;
                    }
                }
                else
                {
                    if (distance < int.MaxValue)
                    {
                        maxExp = exp;
                        bestTarget = t.tile;
                    }
                    else if (exp > maxExp)
                    {
                        maxExp = exp;
                        p = t.tile;
                    }
                }
            }

            // The walk-toward candidate has weight 50 and a target the default action cannot reach
            // yet.
            if (bestTarget != null)
            {
                var action = new PossibleAction
                {
                    target = bestTarget,
                    priority = 50
                };
                _possibleActions.Add(action);
            }
            else if (p != null)
            {
                _possibleActions.Add(new PossibleAction()
                {
                    target = p,
                    priority = 50
                });
            }
        }

        // A stack that is not waiting and has a target also gets a Wait. It weighs 1000 only for a
        // shooter whose target is beyond its range, when the action is penalised at close range,
        // the shooter is not yet in proximity, and the target still has points, initiative at
        // least the mover's, and no available action that can hit our stacks. Otherwise it weighs
        // 0.
        if (!_mover.isWaiting && bestTarget != null)
        {
            var init = 0;
            if (_mover.creature.isShooter)
            {
                var action = _defaultAction as ActionRanged;
                var actionRanged = action;
                if ((action != null && actionRanged.range >= 0) && scene.GetDistance(_mover.tile.index, bestTarget.index) > actionRanged.range &&
                    actionRanged.proximityDamageFactor < 1f && actionRanged.inProximity == false &&
                    bestTarget.creature.GetActionPoints() > 0 &&
                    bestTarget.creature.GetEffectiveAttributes().initiative >= _moverAttributes.initiative)
                {
                    var nearAliveCreature = false;
                    foreach (var k in bestTarget.creature.creature.EnumerateAvailableActions())
                    {
                        foreach (var u in k.EnumerateCreatureTargets())
                        {
                            if (IsAlly(u.stack))
                            {
                                nearAliveCreature = true;
                                break;
                            }
                        }

                        if (nearAliveCreature)
                        {
                            break;
                        }
                    }

                    // The target cannot hit any of our stacks, so waiting for it to come closer is
                    // strongly weighted.
                    if (!nearAliveCreature)
                    {
                        init = 1000;
                    }
                }
            }
            _possibleActions.Add(new PossibleAction
            {
                special = PossibleActionSpecial.Wait,
                priority = init
            });
        }
        else
        {
            // Otherwise a Defend with zero weight, never chosen by the roll itself.
            _possibleActions.Add(new PossibleAction
            {
                special = PossibleActionSpecial.Defend,
                priority = 0
            });
        }
        return bestTarget;
    }

    /// <summary>
    /// Threat score of target for the mover using action, cached per tile when a cache is given.
    /// value starts as min(hit points, expected damage) divided by a distance factor and is then
    /// scaled: ×2 for a shooter, ×1.5 in the initiative line, ×2 without retaliation, times a
    /// threat factor over our stacks it can hit, ×0.3 for immobile melee, ×0.1 when skipping turns,
    /// ×0.5 for neutral. k is min(1, hp/damage) squared.
    /// </summary>
    private PriorityPair CalculateTargetPriority(ActionBase action, CreatureStack target, Dictionary<IntVector2, PriorityPair> priorityCache)
    {
        var position = target.tile.index;

        PriorityPair pair;
        // Cached results skip every calculation, including the debug labels.
        if (priorityCache != null && priorityCache.TryGetValue(position, out pair))
        {
            return pair;
        }

        var damage = action.GetAverageDamage(target);
        var hp = target.totalHitPoints;

        // Hit points over expected damage, capped at 1 and squared. A target taking twice its hit
        // points gives 0.25; one that survives the hit gives 1.
        var killConstruct = Mathf.Min(1f, hp / damage);
        killConstruct *= killConstruct;

        FieldTile from;
        // Path distance from the mover; int.MaxValue when there is no path.
        var dist = scene.GetDistance(_mover.tile.index, position, _mover);

        var targetAction = target.creature.GetDefaultAction();
        // The target's own action is refreshed so its reach below is current.
        if (targetAction != null)
        {
            targetAction.UpdateState();
        }

        // Calc mob danger.
        var distDamageFactor = dist != int.MaxValue ? 1f + dist * 0.3f : 4f;
        // Example: hp 120 and damage 60 at path distance 5 give a factor of 2.5 and a score of 24;
        // with no path the factor is 4.
        var enemyPower = Mathf.Min(hp, damage) / distDamageFactor;

        // Shooters are twice as urgent.
        if (target.creature.isShooter)
        {
            enemyPower *= 2;
        }

        // Stacks still due to act this round are more urgent.
        if (scene.initiativeLine.Contains(target))
        {
            enemyPower *= 1.5f;
        }

        // A target whose retaliation check returns null can be hit without being hit back, which
        // doubles its value.
        if (target.CheckRetaliate(_mover, false, true) == null)
        {
            enemyPower *= 2;
        }
        if (debugAI)
        {
            PPDebug.AppendLabel(((enemyPower / Mathf.Min(hp, damage)) * distDamageFactor).ToString("#.##"), target.transform, Color.gray);
        }

        var enemyThreatFactor = 0f;

        var mAttributes = target.GetEffectiveAttributes();
        if (targetAction != null)
        {
            // Turns each of our stacks would need before the target could hit it.
            var potentialDefenders = new List<int>(_mover.player.aliveArmy.Count);
            var actions = target.GetActionPoints();
            foreach (var ally in _mover.player.aliveArmy)
            {
                if (!targetAction.CanTarget(ally.tile))
                {
                    continue;
                }

                var actionsToAct = 100;
                var err2 = targetAction.GetDistanceToAct(ally.tile, out from);
                if (err2 >= 0 && mAttributes.speed > 0)
                {
                    // Steps to act plus one. If that fits in the target's current points the
                    // threat is immediate (0); otherwise it takes (move - points - 1) / speed + 1
                    // turns, e.g. move 10, points 4, speed 3 gives 2.
                    int move = err2 + 1;
                    if (move <= actions)
                    {
                        actionsToAct = 0;
                    }
                    else
                    {
                        actionsToAct = (move - actions - 1) / mAttributes.speed + 1;
                    }

                    potentialDefenders.Add(actionsToAct);
                }
            }
            potentialDefenders.Sort();
            for (var i = 0; i < potentialDefenders.Count; i++)
            {
                // Sorted ascending, each victim adds (1 + 1/(1 + turns)) divided by its rank;
                // turns 0 and 1 give 2 + 0.75 = 2.75. When the target can reach none of our stacks
                // the factor stays 0 and zeroes value.
                enemyThreatFactor += (1 + 1f / (1 + potentialDefenders[i])) / (i + 1);
            }

            enemyPower *= enemyThreatFactor;
        }

        if (debugAI)
        {
            PPDebug.AppendLabel(enemyThreatFactor.ToString("#.##"), target.transform, Color.red);
        }

        // Melee stacks that cannot move are far less urgent.
        if (!target.creature.isShooter && mAttributes.effectiveSpeed == 0)
        {
            enemyPower *= 0.3f;
        }

        // A stack that will skip its turn is rarely worth attacking.
        if (mAttributes.custom.Bool("skipTurn"))
        {
            enemyPower *= 0.1f;
        }

        // Neutral stacks on the other side count at half.
        if (target.player.side != _mover.player.side && target.player.side == PlayerSide.Neutral)
        {
            enemyPower *= 0.5f;
        }

        // Cached by tile index, so repeated lookups in one DecideOffensive reuse the result.
        var result = new PriorityPair {value = enemyPower, k = killConstruct};
        if (priorityCache != null) {
            priorityCache[position] = result;
        }
        if (debugAI)
        {
            PPDebug.AppendLabel(((int)(10 * enemyPower)).ToString(), target.transform, Color.yellow);
        }
        return result;
    }

    /// <summary>
    /// Berserk target search. A breadth-first search from the mover through passable tiles turns
    /// each occupied tile it meets into a candidate, once. The candidate is hit from the tile it
    /// was seen from, with weight WeightBerserkMode at that tile's depth, whatever its side.
    /// Expansion stops at a depth equal to the points once at least one candidate exists, and one
    /// is then rolled. Shooters step back along the search path to a free tile within points - 1.
    /// </summary>
    private PossibleAction BerserkSearchTarget()
    {
        var targets = new List<PossibleAction>();
        var scene = SingletonBehaviour<BattleScene>.current;
        var utilityMap = scene.AcquireUtilityMap();
        utilityMap.map[_mover.tile.tileX, _mover.tile.tileY].marked = true;
        utilityMap.map[_mover.tile.tileX, _mover.tile.tileY].value = 0;
        // Flag 0 on the mover's own tile keeps the mover from becoming a target.
        utilityMap.map[_mover.tile.tileX, _mover.tile.tileY].SetFlag(0, true);
        utilityMap.queue.Enqueue(new IntVector2(_mover.tile.tileX, _mover.tile.tileY));

        var points = _moverActionPoints;
        while (utilityMap.queue.Count > 0)
        {
            var v = utilityMap.queue.Dequeue();
            // Beyond this turn's points, the search goes on only until a first target appears.
            if (utilityMap.map[v.x, v.y].value >= _moverActionPoints && targets.Count > 0)
                break;

            var fromTile = scene.field.GetTileAtIndex(v);
            for (var i = 0; i < Utilities.DirectionCount; i++)
            {
                var next = v + Utilities.Directions[i];
                var nextTile = scene.field.GetTileAtIndex(next);
                // Flag 0 records tiles already turned into candidates, so each occupied tile is
                // added once.
                if (nextTile && nextTile.creature && !utilityMap.map[next.x, next.y].GetFlag(0))
                {
                    // Depth clamped into the table, so deeper source tiles use the last entry.
                    var factor = Mathf.Clamp(utilityMap.map[v.x, v.y].value, 0, BravelandOnline.Core.Tables.WeightBerserkMode.Length - 1);
                    utilityMap.map[next.x, next.y].SetFlag(0, true);
                    targets.Add(new PossibleAction
                    {
                        action = _defaultAction,
                        moveTo = fromTile,
                        priority = BravelandOnline.Core.Tables.WeightBerserkMode[factor],
                        target = nextTile
                    });
                }
                // Occupied tiles are not entered unless the mover can pass through them.
                if (nextTile == null || utilityMap.map[next.x, next.y].marked || !_mover.creature.CanPassThroughTile(nextTile))
                {
                    continue;
                }
                utilityMap.queue.Enqueue(next);
                utilityMap.map[next.x, next.y].marked = true;
                utilityMap.map[next.x, next.y].value = utilityMap.map[v.x, v.y].value + 1;
            }
        }

        // Weighted roll among the found targets.
        var action = GetRandomAction(targets);

        if (_mover.creature.isShooter)
        {
            // check move back
            var tileX = action.moveTo.tileX;
            var tileY = action.moveTo.tileY;
            // BerserkFindMoveTo walks moveTo back toward the start on the same map; on success its
            // result replaces moveTo.
            if (BerserkFindMoveTo(ref utilityMap, points - 1, ref tileX, ref tileY))
            {
                action.moveTo = scene.field.GetTileAtIndex(tileX, tileY);
            }
        }
        return action;
    }

    /// <summary>
    /// Walks from (x, y) down the distance values toward the start until it reaches a tile free for
    /// the mover within pointsLeft, or the start itself (value 0), and writes that tile into x and
    /// y. Returns false if no neighbour continues the descent.
    /// </summary>
    private bool BerserkFindMoveTo(ref UtilityMap map, int pointsLeft, ref int x, ref int y)
    {
        var scene = SingletonBehaviour<BattleScene>.current;
        var tile = map.map[x, y];
        var targetX = x;
        var targetY = y;
        while (true)
        {
            // Reaching the start always succeeds.
            if (tile.value == 0)
            {
                x = targetX;
                y = targetY;
                return true;
            }
            // The first tile on the way back that is both free and affordable is used.
            if (scene.field.GetTileAtIndex(targetX, targetY).IsFreeForCreature(_mover.creature) && tile.value <= pointsLeft)
            {
                x = targetX;
                y = targetY;
                return true;
            }
            var noPath = true;
            foreach (var i in Utilities.Directions)
            {
                var nX = targetX + i.x;
                var nY = targetY + i.y;
                var tile2 = scene.field.GetTileAtIndex(nX, nY);
                if (tile2 == null)
                {
                    continue;
                }
                // Any neighbour one step closer continues the walk; the first in direction order
                // is used.
                if (map.map[nX, nY].value == tile.value - 1)
                {
                    targetX = nX;
                    targetY = nY;
                    tile = map.map[nX, nY];
                    noPath = false;
                    break;
                }
            }

            // No neighbour one step closer: the walk cannot continue.
            if (noPath)
            {
                return false;
            }
        }
    }
}
