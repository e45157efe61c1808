/*
 * Runs a turn-based battle on a tile field. Launch picks the cameras, configures the UI and
 * preloads assets. It then loads every player's army, fills the creature lists and sizes the tile
 * grids, passing each scene script through its configure, start, loaded and show hooks. Finally it
 * starts the Logic and UpdateRunes coroutines. Logic loops over rounds: it rebuilds the initiative
 * line, ticks each actor's effects, asks the current player's state for a decision and hands it to
 * ProcessDecision. ProcessDecision queues action coroutines in _actionQueue, and
 * ProcessActionQueue drains them in order. Breadth-first searches over BattleTile grids give
 * distances, paths and reachable tiles. When CheckWinConditions finds a winner, Win fills the
 * static BattleResult, grants rewards, notifies scripts and players, and returns to the previous
 * scene.
 */
using UnityEngine;
using System.Collections.Generic;
using RalteNex;
using System;
using BravelandOnline.Core;
using System.Xml.Serialization;
using LitJson;
using Facebook.Unity;
using BravelandOnline;

public class BattleScene : SingletonBehaviour<BattleScene>
{
	/// <summary>
	/// PlayerPrefs keys that Launch reads to restore the eye and speed button selection; any
	/// nonzero stored int counts as selected, and a missing key reads as 0.
	/// </summary>
	public const string EyeModeActiveKey = "EyeModeActive";
	public const string SpeedModeActiveKey = "SpeedModeActive";

	public const int HelpSpecialAction = 0;
	public const int HelpWait = 1;
	public const int HelpDefense = 2;
	public const int HelpRage = 3;
	public const int HelpMana = 4;
	public const int HelpCourage = 5;
	public const int HelpRunes = 6;
	public const int HelpSpecial2Action = 7;

	public static readonly object ExecuteCommandDecision = new object();
	/// <summary>
	/// Sound name requested once in Launch. Its handle stays in _missSound for ShowMiss and
	/// ShowEvasion until DoDestroy releases it.
	/// </summary>
	private const string MissSound = "ui_miss";

	/// <summary>
	/// Scene loaded by LoadPreviousScene when sceneToReturn is empty; if both are empty no scene is
	/// loaded.
	/// </summary>
	public static string previousScene;
	/// <summary>
	/// Launch and Win send world-map notifications only when both nodeName and eventName are
	/// non-empty.
	/// </summary>
	public static string nodeName;
	public static string eventName;

	/// <summary>
	/// Steps through the scene scripts in order, calling applicator on each and exposing the first
	/// non-null YieldInstruction as Current. Scripts whose applicator returns null are passed over
	/// without producing a step. A coroutine drains it with "while MoveNext, yield return Current",
	/// so each script's instruction is awaited before the next script is called. When exhausted it
	/// drops its references, so later MoveNext calls keep returning false. Being a struct, every
	/// copy advances on its own.
	/// </summary>
	private struct ScriptRunner
	{
		public ScriptRunner(BattleSceneScriptBase[] scripts, Func<BattleSceneScriptBase, YieldInstruction> applicator)
		{
			this.scripts = scripts;
			this.applicator = applicator;
			this.index = 0;
			this.current = null;
		}

		public YieldInstruction Current { get { return current; } }

		/// <summary>
		/// Synchronous form used by InitializeCreature: calls applicator with arg on every script
		/// that passes Unity's bool test, so null or destroyed scripts are skipped. A null
		/// applicator or a null or empty array does nothing.
		/// </summary>
		public static void Run<T>(BattleSceneScriptBase[] scripts, Action<BattleSceneScriptBase, T> applicator, T arg)
		{
			if (applicator == null || scripts == null || scripts.Length == 0)
				return;

			for (var i = 0; i < scripts.Length; ++i)
			{
				if (scripts[i])
					applicator(scripts[i], arg);
			}
		}

		/// <summary>
		/// Advances to the next script that yields something. For example, if scripts A, B and C
		/// return null, an instruction X and null, the first call returns true with Current X and
		/// the second returns false.
		/// </summary>
		public bool MoveNext()
		{
			if (scripts == null)
			{
				applicator = null;
				return false;
			}

			for (;;)
			{
				if (scripts == null || index >= scripts.Length)
				{
					current = null;
					scripts = null;
					applicator = null;
					return false;
				}

				// The index moves past the script before applicator runs, so every script is
				// called at most once per runner.
				var script = scripts[index++];
				var cur = applicator(script);

				if (cur != null)
				{
					current = cur;
					return true;
				}
			}
		}

		BattleSceneScriptBase[] scripts;

		Func<BattleSceneScriptBase, YieldInstruction> applicator;
		int index;

		YieldInstruction current;
	}

	/// <summary>
	/// Chains the IEnumerator each script returns for the shared argument into one sequence. Every
	/// item of one script's enumerator is forwarded before the next script's applicator is called,
	/// and a null enumerator moves straight on to the next script. For example, if A yields x then
	/// y, B returns null and C yields z, the runner yields x, y, z and then returns false. Logic
	/// uses it for per-turn hooks such as OnStartTurn and OnEndTurn, so each hook finishes before
	/// the next starts.
	/// </summary>
	internal struct ScriptRunner2<T>
	{
		public ScriptRunner2(BattleSceneScriptBase[] scripts, Func<BattleSceneScriptBase, T, System.Collections.IEnumerator> applicator, T arg)
		{
			this.scripts = scripts;
			this.applicator = applicator;
			this.index = 0;
			this.current = null;
			this.script = null;
			this.argument = arg;
		}
		
		public object Current { get { return current; } }
		
		public bool MoveNext()
		{
			if (scripts == null)
			{
				applicator = null;
				return false;
			}
			
			for (;;)
			{
				// Draining the active enumerator comes first; only when it reports no more items
				// is the next script's enumerator fetched.
				if (script != null)
				{
					var moved = script.MoveNext();
					if (moved)
					{
						current = script.Current;
						return true;
					}
				}
				
				if (scripts == null || index >= scripts.Length)
				{
					current = null;
					script = null;
					scripts = null;
					applicator = null;
					return false;
				}
				
				var role = scripts[index++];
				script = applicator(role, argument);
			}
		}
		
		BattleSceneScriptBase[] scripts;
		
		Func<BattleSceneScriptBase, T, System.Collections.IEnumerator> applicator;
		int index;
		
		System.Collections.IEnumerator script;
		
		object current;
		T argument;
	}

	/// <summary>
	/// Entry of _actionQueue. ProcessActionQueue runs logic and reads action and tile, which only
	/// the creature-action entry queued by ProcessDecision sets. The other adders leave them
	/// default, so those entries skip the spell handling.
	/// </summary>
	struct ActionData
	{
		public System.Collections.IEnumerator logic;
		public ActionBase action;
		public FieldTile tile;
	}

	/// <summary>
	/// With showEncountered on, Launch shows info popups for enemy units and placeables the player
	/// has not seen yet. A caller can turn it off before Launch reaches that step.
	/// </summary>
	public BattleScene()
	{
		this.showEncountered = true;
	}

	/// <summary>
	/// Lazy: the first read calls GrabConfiguration once and caches the result, even when it is
	/// null, so later reads never grab again.
	/// </summary>
	public BravelandOnline.BattleConfiguration configuration
	{
		get
		{
			if (!_configurationGrabbed)
			{
				_configurationGrabbed = true;
				_configuration = BravelandOnline.BattleConfiguration.GrabConfiguration(this);
			}

			return _configuration;
		}

		// If no grab has happened yet, the setter grabs once and disposes that configuration when
		// it differs from the new value. This keeps the scene's own configuration from being left
		// undisposed when ChangeConfiguration replaces it early.
		private set
		{
			if (!_configurationGrabbed)
			{
				_configurationGrabbed = true;
				var cfg = BravelandOnline.BattleConfiguration.GrabConfiguration(this);
				if (cfg != null && cfg != value)
					cfg.Dispose();
			}

			_configuration = value;
		}
	}

    /// <summary>
    /// Seconds of battle: 0 before Launch records the start time, the running unscaled time during
    /// the fight, and a fixed duration once Win records the end time. It uses unscaled time, so
    /// speed mode's timeScale of 2 does not double it.
    /// </summary>
    public float battleTime
    {
        get {
			if (_battleStartTime == null)
				return 0;

			if (_battleEndTime == null)
				return Time.unscaledTime - _battleStartTime.Value;

			return _battleEndTime.Value - _battleStartTime.Value;
		}
    }

    /// <summary>
    /// Raised by OnLoadScripts so subscribers can add scripts to the list being built.
    /// </summary>
    public event Action<BattleScene, List<BattleSceneScriptBase>> loadScripts;

    public BattleDecision decision { get { return _decision; } }

	/// <summary>
	/// Scales battle XP by the player's level band. Zero or negative input gives 0. At or above the
	/// secondary max level the amount is multiplied by SecondaryXPFactor. Between the primary and
	/// secondary max levels, the factor runs linearly from PrimaryXPFactorStart to
	/// PrimaryXPFactorEnd as the player's xp moves between the two levels' XP thresholds; Levels is
	/// indexed by level minus one. Below the primary max the amount is returned unchanged. Results
	/// are floored and clamped at 0.
	/// </summary>
	public static int RecalculateBattleResultXP(int amount)
	{
		if (amount <= 0)
			return 0;

		var player = BravelandOnline.Core.Player.current;
		if (player.level >= player.GetSecondaryMaxLevel())
		{
			amount = Mathf.Max(0, Mathf.FloorToInt(amount * player.SecondaryXPFactor()));
		}
		else
		if (player.level >= player.GetPrimaryMaxLevel())
		{
			float primaryXP = BravelandOnline.Core.Tables.Levels[player.GetPrimaryMaxLevel() - 1].XP;
			float currentXP = player.xp;
			float secondaryXP = BravelandOnline.Core.Tables.Levels[player.GetSecondaryMaxLevel() - 1].XP;

			var primaryFactor = 1f;
			// Worked case: with thresholds of 1000 and 3000 XP, a player at 2000 XP and factors
			// 1.0 to 0.5, the factor is 1.0 + (0.5 - 1.0) * 1000 / 2000 = 0.75, so 100 XP becomes
			// 75. The start factor is used below the primary threshold, and also when the
			// thresholds do not increase, which keeps the division from having a zero or negative
			// span.
			if (primaryXP > currentXP || primaryXP >= secondaryXP)
				primaryFactor = player.PrimaryXPFactorStart();
			else
			if (currentXP >= secondaryXP)
				primaryFactor = player.PrimaryXPFactorEnd();
			else
				primaryFactor = player.PrimaryXPFactorStart() + (player.PrimaryXPFactorEnd() - player.PrimaryXPFactorStart()) * (currentXP - primaryXP) / (secondaryXP - primaryXP);

			amount = Mathf.Max(0, Mathf.FloorToInt(amount * primaryFactor));
		}

		return amount;
	}

    public void OnLoadScripts(List<BattleSceneScriptBase> scripts)
    {
        if (loadScripts != null)
            loadScripts(this, scripts);
    }

    public void SetDecision(BattleDecision decision)
    {
        _decision = decision;
    }

    /// <summary>
    /// The chat is spawned at z = 20 and the caller owns the returned instance.
    /// </summary>
    public Chat OpenChat()
    {
        return (Chat)Instantiate(chatPrototype, new Vector3(0, 0, 20), Quaternion.identity);
    }

    /// <summary>
    /// Returns null when the stack's tile has nothing to activate, so callers can skip waiting.
    /// Otherwise it returns an unstarted enumerator over the activation chain, which the caller
    /// must drive.
    /// </summary>
    public System.Collections.IEnumerator CheckTileActions(CreatureStack stack, AnimationSequence animationSequence)
    {
        var is_ = stack.tile.GetActivatable();
        if (!is_)
            return null;

        return ActivateFirstObject(is_, stack, animationSequence);
    }

    /// <summary>
    /// Fire-and-forget form: the chain runs as its own coroutine, wrapped in an EnumeratorAnimation
    /// and registered with animationSequence. A caller waiting on CheckFinished therefore waits for
    /// the activations too. Release is called on the wrapper right after Monitor, before the
    /// coroutine starts.
    /// </summary>
    public void AnimateTileActions(CreatureStack stack, AnimationSequence animationSequence)
    {
        var is_ = stack.tile.GetActivatable();
        if (!is_)
            return;

        var enumerator = EnumeratorAnimation.Acquire(ActivateFirstObject(is_, stack, animationSequence));
        animationSequence.Monitor(enumerator);
        enumerator.Release();

        StartCoroutine(enumerator);
    }

    /// <summary>
    /// Activates the object on the stack's tile, forwarding its yields. If the stack survives and
    /// its tile (which may have changed during the activation) now holds a different activatable,
    /// that one runs too. The chain stops when there is none, when the same object comes back, or
    /// when the stack is dead, so one object is never activated twice in a row.
    /// </summary>
    System.Collections.IEnumerator ActivateFirstObject(Activatable activatable, CreatureStack stack, AnimationSequence animationSequence)
    {
        for (;;)
        {
            var en = activatable.Activate(animationSequence, stack);
            if (en != null)
            {
                while (en.MoveNext())
                    yield return en.Current;
            }

            var next = stack.isDead ? null : stack.tile.GetActivatable();

            if (next == null || next == activatable)
                break;

            activatable = next;
        }
    }

    /// <summary>
    /// Pooled scratch grids for the distance searches. New ones are sized from mapWidth and
    /// mapHeight, so they must not be acquired before Launch sets those values.
    /// </summary>
    public UtilityMap AcquireUtilityMap()
    {
        if (_utilityMaps.Count > 0)
            return _utilityMaps.Pop();

        var result = new UtilityMap(this.mapWidth, this.mapHeight);
        return result;
    }

    /// <summary>
    /// GetDistance marks cells without resetting the grid first, so it depends on a pooled map
    /// coming back from Clear in its reset state.
    /// </summary>
    public void ReleaseUtilityMap(UtilityMap map)
    {
        map.Clear();
        _utilityMaps.Push(map);
    }

    /// <summary>
    /// Breadth-first fill from (x0, y0): each reachable cell gets its step count, the start gets 0,
    /// and cells never reached keep -1. With a stack, tiles the creature cannot pass are neither
    /// entered nor expanded, but the start tile is not checked. The whole grid is reset first, so
    /// any map can be passed in.
    /// </summary>
    public void MarkDistance(UtilityMap utilityMap, int x0, int y0, CreatureStack stack)
    {
        var map = utilityMap.map;
        for (var x = 0; x < this.mapWidth; ++x)
        {
            for (var y = 0; y < this.mapHeight; ++y)
            {
                map[x, y].marked = false;
                map[x, y].value = -1;
            }
        }

        map[x0, y0].marked = true;
        map[x0, y0].value = 0;
        utilityMap.queue.Clear();
        utilityMap.queue.Enqueue(new IntVector2(x0, y0));

        while (utilityMap.queue.Count > 0)
        {
            var tmp = utilityMap.queue.Dequeue();
            var val = map[tmp.x, tmp.y].value + 1;
            foreach (var dir in Utilities.Directions)
            {
                var pos = tmp + dir;

                var fieldTile = this.field.GetTileAtIndex(pos);
                // The field lookup comes before the map index, so positions off the field are
                // dropped before the grid is touched.
                if (fieldTile == null || map[pos.x, pos.y].marked || (stack && !stack.creature.CanPassThroughTile(fieldTile)))
                    continue;

                map[pos.x, pos.y].marked = true;
                map[pos.x, pos.y].value = val;
                utilityMap.queue.Enqueue(pos);
            }
        }
    }

    /// <summary>
    /// Convenience overloads that all forward to the full search below; with no stack, terrain
    /// passability is ignored.
    /// </summary>
    public int GetDistance(IntVector2 a, IntVector2 b)
    {
        return this.GetDistance(a, b, null);
    }

    public int GetDistance(IntVector2 a, IntVector2 b, CreatureStack stack)
    {
        return this.GetDistance(a.x, a.y, b.x, b.y, stack);
    }

    public int GetDistance(IntVector2 a, IntVector2 b, List<IntVector2> path, CreatureStack stack)
    {
        int x, y;
        return this.GetDistance(a.x, a.y, b.x, b.y, out x, out y, path, stack);
    }

    /// <summary>
    /// prev receives the tile from which the search stepped onto the target.
    /// </summary>
    public int GetDistance(IntVector2 a, IntVector2 b, out IntVector2 prev, CreatureStack stack)
    {
        return this.GetDistance(a.x, a.y, b.x, b.y, out prev.x, out prev.y, null, stack);
    }

    public int GetDistance(int x0, int y0, int x1, int y1)
    {
        return this.GetDistance(x0, y0, x1, y1, null);
    }

    public int GetDistance(int x0, int y0, int x1, int y1, CreatureStack stack)
    {
        int xgd, ygd;
        return this.GetDistance(x0, y0, x1, y1, out xgd, out ygd, null, stack);
    }

    /// <summary>
    /// Breadth-first search returning the step count from (x0, y0) to (x1, y1), or int.MaxValue
    /// when the target cannot be reached. xBefore and yBefore end on the tile just before the
    /// target, or stay at the start when the two points are equal or no route exists. When path is
    /// non-null, the route is appended from the target back toward the start. The start tile itself
    /// is not added, and the list holds min entries.
    /// </summary>
    public int GetDistance(int x0, int y0, int x1, int y1, out int xBefore, out int yBefore, List<IntVector2> path, CreatureStack stack)
    {
        xBefore = x0;
        yBefore = y0;

        // Same start and end returns 0 before any pooled map is taken, leaving path untouched.
        if (x0 == x1 && y0 == y1)
            return 0;

        var tileMap = AcquireUtilityMap();
        var map = tileMap.map;
        map[x0, y0].marked = true;
        map[x0, y0].value = 0;
        tileMap.queue.Clear();
        tileMap.queue.Enqueue(new IntVector2(x0, y0));
        var min = int.MaxValue;
        while (tileMap.queue.Count > 0)
        {
            var tmp = tileMap.queue.Dequeue();
            var val = map[tmp.x, tmp.y].value + 1;
            for (var i = 0; i < Utilities.DirectionCount; i++)
            {
                var pos = tmp + Utilities.Directions[i];

				var tile = this.field.GetTileAtIndex(pos);
				if (tile == null)
					continue;

                // The target is accepted before the passability test, so an occupied or blocked
                // target can still be reached. With a stack, the final step must come from a tile
                // that is free (IsFreeFor with null) or be the very first step (val == 1). This
                // way the stack ends its approach on a tile it could stand on, or attacks from
                // where it already is.
                if (pos.x == x1 && pos.y == y1 && (!stack || field.GetTileAtIndex(tmp).IsFreeFor(null) || val == 1))
                {
                    min = val;
                    xBefore = tmp.x;
                    yBefore = tmp.y;
                    break;
                }

                // Blocked or already-visited tiles are not expanded. The target is never marked in
                // the grid, because the search stops on first contact.
                if (map[pos.x, pos.y].marked || (stack && !stack.creature.CanPassThroughTile(tile)))
                    continue;

                map[pos.x, pos.y].marked = true;
                map[pos.x, pos.y].value = val;
                tileMap.queue.Enqueue(pos);
            }

            // Breadth-first order means the first time the target is touched is along a shortest
            // route, so the outer loop stops there.
            if (min != int.MaxValue)
                break;
        }

        // Capacity is grown once to hold every new entry, which avoids repeated reallocation while
        // adding.
        if (min != int.MaxValue && path != null)
        {
            if (path.Capacity < path.Count + min)
                path.Capacity = path.Count + min;

            var mm = min;
            var curPos = new IntVector2(x1, y1);
            // Backtracks by stepping to any neighbor whose stored value is one lower. For example,
            // with min 3: the target is added, the search moves to a value-2 tile and adds it,
            // moves to a value-1 tile and adds it, then stops at 0, giving [target, v2, v1].
            while (mm > 0)
            {
                path.Add(curPos);
                --mm;
                for (var i = 0; i < Utilities.DirectionCount; i++)
                {
                    var pos = curPos + Utilities.Directions[i];

					var tile = this.field.GetTileAtIndex(pos);
					if (tile == null)
						continue;

                    if (map[pos.x, pos.y].marked && map[pos.x, pos.y].value == mm)
                    {
                        curPos = pos;
                        break;
                    }
                }
            }
        }

        // The scratch grid goes back to the pool on every path after it was acquired, including
        // the unreachable case.
        ReleaseUtilityMap(tileMap);
        return min;
    }

    /// <summary>
    /// Same search as above, but instead of a path it reports the tile on the shortest route that
    /// lies trimDistance steps from the start. It returns the full distance, or int.MaxValue when
    /// the target is unreachable, in which case the trimmed point stays at the start.
    /// </summary>
    public int GetDistance(int x0, int y0, int x1, int y1, int trimDistance, out int xTrimmed, out int yTrimmed, CreatureStack stack)
    {
        xTrimmed = x0;
        yTrimmed = y0;

        if (x0 == x1 && y0 == y1)
            return 0;

        var tileMap = AcquireUtilityMap();
        var map = tileMap.map;
        map[x0, y0].marked = true;
        map[x0, y0].value = 0;
        tileMap.queue.Clear();
        tileMap.queue.Enqueue(new IntVector2(x0, y0));
        var min = int.MaxValue;
        while (tileMap.queue.Count > 0)
        {
            var tmp = tileMap.queue.Dequeue();
            var val = map[tmp.x, tmp.y].value + 1;
            for (var i = 0; i < Utilities.DirectionCount; i++)
            {
                var pos = tmp + Utilities.Directions[i];

				var tile = this.field.GetTileAtIndex(pos);
				if (tile == null)
					continue;

                if (pos.x == x1 && pos.y == y1 && (!stack || field.GetTileAtIndex(tmp).IsFreeFor(null) || val == 1))
                {
                    min = val;
                    break;
                }

                if (map[pos.x, pos.y].marked || (stack && !stack.creature.CanPassThroughTile(tile)))
                    continue;

                map[pos.x, pos.y].marked = true;
                map[pos.x, pos.y].value = val;
                tileMap.queue.Enqueue(pos);
            }

            if (min != int.MaxValue)
                break;
        }

        // A negative trimDistance counts back from the target: with min 5 and trimDistance -1, the
        // walk stops 4 steps from the start, one tile short of the target.
        if (min != int.MaxValue && trimDistance < 0)
            trimDistance = min + trimDistance;

        // A trim distance that ends at zero or below leaves the trimmed point at the start.
        if (min != int.MaxValue && trimDistance > 0)
        {
            // Walks back from the target until mm equals trimDistance. For example, with min 5 and
            // trimDistance 2, it steps through values 4, 3 and 2 and ends two steps from the
            // start.
            if (min > trimDistance)
            {
                var mm = min;
                var curPos = new IntVector2(x1, y1);
                while (mm > trimDistance)
                {
                    --mm;
                    for (var i = 0; i < Utilities.DirectionCount; i++)
                    {
                        var pos = curPos + Utilities.Directions[i];

						var tile = this.field.GetTileAtIndex(pos);
						if (tile == null)
							continue;

                        if (map[pos.x, pos.y].marked && map[pos.x, pos.y].value == mm)
                        {
                            curPos = pos;
                            break;
                        }
                    }
                }

                xTrimmed = curPos.x;
                yTrimmed = curPos.y;
            }
            else
            {
                // When the route is no longer than the trim distance, the whole route is kept and
                // the trimmed point is the target itself.
                if (min > 0)
                {
                    xTrimmed = x1;
                    yTrimmed = y1;
                }
            }
        }

        ReleaseUtilityMap(tileMap);
        return min;
    }

    /// <summary>
    /// Labels every field tile with its value from the action map built by CalculateActionMap, not
    /// from any pooled grid.
    /// </summary>
    public void DebugMap()
    {
        for (int x = 0; x < mapWidth; ++x)
        {
            for (int y = 0; y < mapHeight; ++y)
            {
				var t = field.GetTileAtIndex(x, y);
				if (t != null)
				{
					PPDebug.AppendLabel(map[x, y].value.ToString(), t.transform, Color.yellow);
				}
            }
        }
    }

    /// <summary>
    /// Finds where a stack should stop on the way to (x, y) with pointsLeft movement. mapOther is
    /// used when it has a value at the target, otherwise map. The walk goes back along strictly
    /// decreasing values to the first tile free for the creature whose cost fits the budget; it
    /// writes that tile to x, y and returns the cost.
    /// </summary>
    public int TrimPath(CreatureStack stack, ref int x, ref int y, int pointsLeft)
    {
        // mapOther keeps values beyond the movement budget, so targets outside the normal map's
        // reach can still be traced back.
        var tileMap = mapOther[x, y].value != -1 ? mapOther : map;

        var tile = tileMap[x, y];

        var mx = x;
        var my = y;

        for (;;)
        {
            if (tile.value == 0)
            {
                x = mx;
                y = my;
                return 0;
            }

            var createture = field.GetTileAtIndex(mx, my);

            // Worked case: target value 5 and pointsLeft 3. The tile at 4 is over budget, so the
            // walk steps to a 3 tile; if that tile is free, x, y become that tile and 3 is
            // returned. Reaching the start (value 0) returns 0 with the start coordinates.
            if (createture.IsFreeForCreature(stack.creature) && tile.value <= pointsLeft)
            {
                x = mx;
                y = my;
                return tile.value;
            }

            var dumb = false;
            foreach (var dir in Utilities.Directions)
            {
                var tx = mx + dir.x;
                var ty = my + dir.y;

				var fieldTile = this.field.GetTileAtIndex(tx, ty);
				if (fieldTile == null)
					continue;

                if (tileMap[tx, ty].value == tile.value - 1)
                {
                    mx = tx;
                    my = ty;
                    tile = tileMap[tx, ty];
                    dumb = true;
                    break;
                }
            }

            // No neighbor holds the next lower value, for example when the target was never
            // reached and holds -1. The result is -1 and x, y are left unchanged.
            if (!dumb)
                return -1;
        }
    }

    /// <summary>
    /// Allies: a stack is always its own ally. When me is given, its player replaces myPlayer and
    /// ally's player replaces allyPlayer.
    /// </summary>
    public bool IsAlly(CreatureStack me, BattlePlayerBase myPlayer, CreatureStack ally)
    {
        return IsAlly(me, myPlayer, ally, null);
    }

    public bool IsAlly(CreatureStack me, BattlePlayerBase myPlayer, CreatureStack ally, BattlePlayerBase allyPlayer)
    {
        if (me)
        {
            myPlayer = me.player;

            if (me == ally)
                return true;

            // A berserk stack has no allies except itself.
            if (me.GetEffectiveAttributes().custom.Bool("berserk"))
                return false;
        }

        if (ally)
            allyPlayer = ally.player;

        if (myPlayer && allyPlayer)
        {
            // The Player and Ally sides count as one team; otherwise two players are allies only
            // on the same side. A missing player on either end gives false.
            if ((myPlayer.side == PlayerSide.Player || myPlayer.side == PlayerSide.Ally) && (allyPlayer.side == PlayerSide.Player || allyPlayer.side == PlayerSide.Ally))
                return true;
        }

        return myPlayer && allyPlayer && myPlayer.side == allyPlayer.side;
    }

    public bool IsEnemy(CreatureStack me, BattlePlayerBase myPlayer, CreatureStack enemy)
    {
        return IsEnemy(me, myPlayer, enemy, null);
    }

    /// <summary>
    /// Mirror of IsAlly: a stack is never its own enemy, and a berserk stack treats every other
    /// stack as an enemy. Player and Ally are one team. A missing player on either end counts as an
    /// enemy, while IsAlly returns false in that case.
    /// </summary>
    public bool IsEnemy(CreatureStack me, BattlePlayerBase myPlayer, CreatureStack enemy, BattlePlayerBase enemyPlayer)
    {
        if (me)
        {
            myPlayer = me.player;

            if (me == enemy)
                return false;

            if (me.GetEffectiveAttributes().custom.Bool("berserk"))
                return true;
        }

        if (enemy)
            enemyPlayer = enemy.player;

        if (myPlayer && enemyPlayer)
        {
            if ((myPlayer.side == PlayerSide.Player || myPlayer.side == PlayerSide.Ally) && (enemyPlayer.side == PlayerSide.Player || enemyPlayer.side == PlayerSide.Ally))
                return false;
        }

        // Different sides, or an unknown player on either end, means enemy.
        return !myPlayer || !enemyPlayer || myPlayer.side != enemyPlayer.side;
    }

    /// <summary>
    /// Clamps both ends into 0..maxHitPoints, so the shown amount is the healing that actually
    /// fits. For example, with max 50, from 45 and value 10, the result is to 50 and a label of 5.
    /// The bar animation only runs for a positive gain and joins the caller's sequence.
    /// </summary>
    public void ShowHealing(CreatureStack stack, int from, int value, AnimationSequence animations)
    {
		var max = stack.GetEffectiveAttributes().maxHitPoints;
		
		from = Mathf.Clamp(from, 0, max);
        var to = Mathf.Clamp(from + value, 0, max);
        value = (to - from);

        if (value > 0)
        {
            var anim = (CreatureHitAnimation)UnityEngine.Object.Instantiate(this.creatureHitAnimationPrototype);
            anim.Configure(stack, (float)from / max, (float)to / max, false);
            animations.Monitor(anim);
            anim.Play();
        }

        // The number indicator appears even when the clamped amount is 0.
        var healing = (GameObject)Instantiate(healingIndicatorPrototype);
        healing.transform.GetChild(0).GetComponent<PPTextLabel>().text = value.ToString();
        stack.tile.AddIndicator(healing.GetComponent<FieldTileIndicator>(), stack.creature.visualHeight);
    }

    /// <summary>
    /// Healing that restores stack members: animates the count from from to to, then floats the
    /// healed amount above the tile.
    /// </summary>
    public void ShowHealingStack(CreatureStack stack, int from, int to, int value, AnimationSequence animations)
    {
        this.ShowStackCountChange(stack, from, to, animations);

        var healing = (GameObject)Instantiate(healingIndicatorPrototype);
        healing.transform.GetChild(0).GetComponent<PPTextLabel>().text = value.ToString();
        stack.tile.AddIndicator(healing.GetComponent<FieldTileIndicator>(), stack.creature.visualHeight);
    }

    public void ShowDamageNumber(CreatureStack stack, int value, bool critical)
    {
        ShowDamageNumber(stack, value, critical ? this.criticalDamageIndicatorPrototype : this.damageIndicatorPrototype);
    }

    /// <summary>
    /// A prototype without a FieldTileIndicator is destroyed at once and nothing is shown. The
    /// label is only written when the indicator has a value text.
    /// </summary>
    public static void ShowDamageNumber(CreatureStack stack, int value, GameObject indicatorPrototype)
    {
        var indicator = (GameObject)Instantiate(indicatorPrototype);
        var indicatorComponent = indicator.GetComponent<FieldTileIndicator>();
        if (!indicatorComponent)
        {
            Destroy(indicator);
            return;
        }

        // Without a value label the indicator still shows, just without a number.
        if (indicatorComponent.value)
            indicatorComponent.value.text = value.ToString();

        stack.tile.AddIndicator(indicatorComponent, stack.creature.visualHeight);
    }

    /// <summary>
    /// Only the bar animation is shown, and only when hit points actually fall after both ends are
    /// clamped to 0..max; the damage number comes separately from ShowDamageNumber.
    /// </summary>
    public void ShowDamage(CreatureStack stack, int from, int to, bool critical, AnimationSequence animations)
    {
		var max = stack.GetEffectiveAttributes().maxHitPoints;

        from = Mathf.Clamp(from, 0, max);
        to = Mathf.Clamp(to, 0, max);

        if (from <= to)
            return;

        var damageAnim = (CreatureHitAnimation)UnityEngine.Object.Instantiate(this.creatureHitAnimationPrototype);
        damageAnim.Configure(stack, (float)from / max, (float)to / max, false);
        animations.Monitor(damageAnim);
        damageAnim.Play();
    }

    /// <summary>
    /// ShowMiss and ShowEvasion float their own indicator above the creature's visual height and
    /// play the same miss sound.
    /// </summary>
    public void ShowMiss(CreatureStack stack, AnimationSequence animations)
    {
        var indicator = (GameObject)Instantiate(missIndicatorPrototype);
        stack.tile.AddIndicator(indicator.GetComponent<FieldTileIndicator>(), stack.creature.visualHeight);
        PPSoundManager.current.PlaySound(_missSound);
    }

    public void ShowEvasion(CreatureStack stack, AnimationSequence animations)
    {
        var indicator = (GameObject)Instantiate(evasionIndicatorPrototype);
        stack.tile.AddIndicator(indicator.GetComponent<FieldTileIndicator>(), stack.creature.visualHeight);
		PPSoundManager.current.PlaySound(_missSound);
    }

    public void ShowDamageAndDead(CreatureStack stack, int from, int to, int deadFrom, int deadTo, bool critical, AnimationSequence animations)
    {
		this.ShowStackCountChange(stack, deadFrom, deadTo, animations);
    }

    /// <summary>
    /// Animates the stack's visible count and registers it with the sequence, so callers waiting on
    /// CheckFinished also wait for the count to settle.
    /// </summary>
    public void ShowStackCountChange(CreatureStack stack, int from, int to, AnimationSequence animations)
    {
        var countAnim = (CreatureCountAnimation)Instantiate(this.creatureCountAnimationPrototype);
        countAnim.Configure(stack, from, to);
        animations.Monitor(countAnim);
        countAnim.Play();
    }

    /// <summary>
    /// _indicationVisible is also read by ShowBars and InitializeCreature, so stacks added later
    /// match the current visibility.
    /// </summary>
    public void ShowIndication()
    {
        _indicationVisible = true;

        foreach (var c in totalCreatures)
            c.ShowIndication();
    }

    public void HideIndication()
    {
        _indicationVisible = false;

        foreach (var c in totalCreatures)
            c.HideIndication();
    }

    /// <summary>
    /// Does nothing while indication is hidden; order numbers are refreshed before the bars appear.
    /// </summary>
    public void ShowBars()
    {
        if (!_indicationVisible)
            return;

        this.SetOrderIndication();
        foreach (var c in totalCreatures)
            c.ShowBar();
    }

    public void HideBars()
    {
        foreach (var c in totalCreatures)
            c.HideBar();
    }

    public void ClearDamageBars()
    {
        foreach (var c in totalCreatures)
            c.indication.damageIndicator.Clear();
    }

    /// <summary>
    /// Labels each stack with its 1-based position in the initiative line, or "-" when it is not in
    /// the line, for example after it has finished its turn.
    /// </summary>
    public void SetOrderIndication()
	{
		for (var i = 0; i < this.totalCreatures.Count; ++i)
		{
			var stack = this.totalCreatures[i];

			var orderIndex = this.initiativeLine.IndexOf(stack);
			stack.SetOrder(orderIndex < 0 ? "-" : (orderIndex + 1).ToString());
		}
	}

    /// <summary>
    /// Only the alive list loses the stack; it stays in totalCreatures. Each effect is cleaned
    /// before the list is emptied, and the indication is redrawn.
    /// </summary>
    public void SetCreatureDead(CreatureStack creatureStack)
    {
        aliveCreatures.Remove(creatureStack);
        if (creatureStack.effects != null)
        {
            for (int i = 0; i < creatureStack.effects.Count; ++i)
                creatureStack.effects[i].Clean();
            
            creatureStack.effects.Clear();
            creatureStack.RefreshEffectIndication();
        }
    }

    /// <summary>
    /// Rebuilds the stack's effects through InitializeCreature, then adds it to the alive list and
    /// the initiative line, each only if it is not already there.
    /// </summary>
    public void SetCreatureAlive(CreatureStack creatureStack)
    {
        InitializeCreature(creatureStack);

        if (!aliveCreatures.Contains(creatureStack))
            aliveCreatures.Add(creatureStack);
        if (!initiativeLine.Contains(creatureStack))
            PlaceInLine(creatureStack);
    }

    /// <summary>
    /// Applies an effect to target and returns the effect instance that holds the new cookie. It
    /// returns null for a null builder, a null or dead target, a target the builder cannot affect,
    /// or a target whose existing effect rejects the incoming builder.
    /// </summary>
    public CreatureStackEffect AddEffect(ICreatureStackEffectBuilder builder, BattlePlayerBase player, CreatureStack target, int count, AnimationSequence animationSequence)
    {
		if (builder == null)
			return null;

        // The cookie is created and stamped with count and player before the target checks, so a
        // rejected call still creates one.
        var cookie = builder.CreateEffectCookie();
        if (cookie != null)
        {
            cookie.count = count;
            cookie.player = player;
        }

		if (target == null || target.isDead || !builder.CanAffect(target))
			return null;

        // check for resists
		if (target.effects != null)
		{
			// Resist checks only run for CreatureStackEffectBuilder; any existing effect reporting
			// a reason other than None blocks the whole application.
			var creatureEffectBuilder = builder as CreatureStackEffectBuilder;
            if (creatureEffectBuilder)
            {
            	for (var i = 0; i < target.effects.Count; ++i)
				{
					var effect = target.effects[i];
                	var res = effect.CheckIncomingEffect(creatureEffectBuilder);
                	if (res != ActionFilterTargetReason.None)
                    	return null;
            	}
            }
        }

        CreatureStackEffect resultEffect = null;

        if (cookie != null && target.effects != null)
        {
            // Searching from the end picks the most recently added effect whose non-empty id
            // matches the cookie's id; the new cookie stacks onto it.
            for (int i = target.effects.Count - 1; i >= 0; --i)
            {
                if (!String.IsNullOrEmpty(target.effects[i].id) && target.effects[i].id == cookie.id)
                {
                    resultEffect = target.effects[i];
                    break;
                }
            }
        }

        // With no match, a fresh effect is built and added; every path that reaches here leaves
        // resultEffect non-null.
        if (resultEffect == null)
            target.AddEffectToList(resultEffect = builder.CreateEffect());

        resultEffect.AddCookie(cookie);
        target.RefreshEffectIndication();

        return resultEffect;
    }

    /// <summary>
    /// Returns false when the target has no effect list or the effect is not on it; otherwise the
    /// effect is cleaned before it leaves the list.
    /// </summary>
    public bool RemoveEffect(CreatureStackEffect effect)
    {
        var target = effect.target;
        if (target.effects == null)
            return false;

        int effIndex = target.effects.IndexOf(effect);
        if (effIndex < 0)
            return false;

        effect.Clean();
        target.effects.RemoveAt(effIndex);
        target.RefreshEffectIndication();
        return true;
    }

    /// <summary>
    /// Removes every effect of type Casted and returns whether anything was removed; the indication
    /// is redrawn only in that case.
    /// </summary>
    public bool RemoveCastedEffects(CreatureStack stack)
    {
        if (!stack || stack.effects == null || stack.effects.Count == 0)
            return false;

        bool isDirty = false;
		// Iterating a copy lets stack.effects shrink safely inside the loop. The shared buffer is
		// emptied afterwards because RemoveEffects and the effect ticking in Logic fill it too.
		this._utilityEffectList.AddRange(stack.effects);
        for (int i = 0; i < this._utilityEffectList.Count; ++i)
        {
            var e = this._utilityEffectList[i];
            if (e.type != CreatureStackEffectType.Casted)
                continue;

            isDirty = true;

            e.Clean();
            stack.effects.Remove(e);
        }

        this._utilityEffectList.Clear();

        if (isDirty)
            stack.RefreshEffectIndication();

        return isDirty;
    }

    /// <summary>
    /// Same pattern as RemoveCastedEffects, but the predicate chooses which effects are cleaned and
    /// removed.
    /// </summary>
    public bool RemoveEffects(CreatureStack stack, Predicate<CreatureStackEffect> filter)
    {
        if (!stack || stack.effects == null || stack.effects.Count == 0)
            return false;

        bool isDirty = false;
        this._utilityEffectList.AddRange(stack.effects);
        for (int i = 0; i < this._utilityEffectList.Count; ++i)
        {
            var e = this._utilityEffectList[i];
            if (!filter(e))
                continue;

            isDirty = true;

            e.Clean();
            stack.effects.Remove(e);
        }

        this._utilityEffectList.Clear();

        if (isDirty)
            stack.RefreshEffectIndication();

        return isDirty;
    }

    /// <summary>
    /// "Damage dealt" goes to the first player found among the dealer's, the action's and the
    /// current player. The receiver's player is told separately about damage taken.
    /// </summary>
    public void OnCreatureDamage(CreatureStack receiver, ActionBase action, CreatureStack dealer, bool critical, AnimationSequence animationSequence)
    {
        if (dealer)
        {
            if (dealer.player)
                dealer.player.OnCreatureDamageDealt(dealer, action, receiver, critical, animationSequence);
        }
        else if (action)
        {
            if (action.player)
                action.player.OnCreatureDamageDealt(dealer, action, receiver, critical, animationSequence);
        }
        else if (currentPlayer)
        {
            currentPlayer.OnCreatureDamageDealt(dealer, action, receiver, critical, animationSequence);
        }

        if (receiver && receiver.player)
            receiver.player.OnCreatureDamageTaken(receiver, action, dealer, critical, animationSequence);
    }

    /// <summary>
    /// Spawns a new stack of count creatures (at least 1) on a free tile and enters it into the
    /// battle. It returns null and logs an error when the creature, player or tile is missing, or
    /// when the tile is not free for the creature.
    /// </summary>
    public CreatureStack InstantiateCreature(Creature creature, BattlePlayerBase player, FieldTile tile, int count, Action<Creature> onInstantiateCreature = null, bool skipTurn = false)
    {
        if (creature == null)
        {
            Debug.LogError("Invalid creature");
            return null;
        }

        if (player == null)
        {
            Debug.LogError("Invalid player");
            return null;
        }

        if (tile == null || !tile.IsFreeForCreature(creature))
        {
            Debug.LogError("Invalid target tile");
            return null;
        }

        // Worked case: a count of 0 or -3 becomes 1.
        count = Mathf.Max(1, count);
        var creatureInstance = (Creature)UnityEngine.Object.Instantiate(creature);
        if (onInstantiateCreature != null)
            onInstantiateCreature(creatureInstance);

        // The callback sees the clone before its stack builder component is destroyed; the clone
        // is then moved under a new GameObject that carries the CreatureStack.
        var creatureBuilder = creatureInstance.GetComponent<CreatureStackBuilderBase>();
        if (creatureBuilder != null)
            Destroy(creatureBuilder);

        var stackGo = new GameObject();
        var creatureStack = stackGo.AddComponent<CreatureStack>();
        stackGo.transform.position = creatureInstance.transform.position;
        stackGo.name = creatureInstance.metadata.className;
        creatureInstance.transform.parent = stackGo.transform;

        creatureStack.count = count;
        // The order is player army, total and alive lists, tile, effects. InitializeCreature runs
        // last so player and script effect hooks see a fully placed stack.
        player.AddCreature(creatureStack);

        totalCreatures.Add(creatureStack);
        aliveCreatures.Add(creatureStack);

        field.AssignStackToTile(creatureStack, tile);

        InitializeCreature(creatureStack);

        // With skipTurn the stack stays out of the current initiative line and first acts when
        // MakeInitiativeLine rebuilds it next round.
        if (!skipTurn)
            PlaceInLine(creatureStack);

        return creatureStack;
    }

    /// <summary>
    /// Puts a placeable on a tile that is free for it; a missing placeable or an unsuitable tile
    /// logs an error and returns false.
    /// </summary>
    public bool PlaceObject(Placeable placeable, FieldTile tile)
    {
        if (placeable == null)
        {
            Debug.LogError("Invalid placeable");
            return false;
        }

        if (tile == null || !tile.IsFreeFor(placeable))
        {
            Debug.LogError("Invalid target tile");
            return false;
        }

        field.AssignPlaceable(placeable, tile);
        return true;
    }

    public void AddReward(BattleReward reward)
    {
        if (reward != null)
            this._rewards.Add(reward);
    }

    /// <summary>
    /// Ignored unless AI battle is allowed, and when the requested state already holds.
    /// </summary>
    public void SetAiBattle(bool active)
    {
        if (!this.aiBattleAllowed)
            return;

        if (active == this.aiBattleActivated)
            return;

        if (!active)
        {
            this.ui.aiBattleButton.isSelected = false;
            this.aiBattleActivated = false;
        }
        else
        {
            this.ui.aiBattleButton.isSelected = true;
            this.aiBattleActivated = true;

            // The first round of activation is recorded once and kept even if AI battle is later
            // switched off. Win reduces gold when that round is below aiBattleMinRound.
            if (this.aiBattleActivatedRound == null)
                this.aiBattleActivatedRound = this.currentRound;
        }
    }

    /// <summary>
    /// Restores the sleep timeout, a time scale of 1 (speed mode may have left it at 2) and the
    /// device frame-rate limit. It then releases the sounds requested in Launch and disposes the
    /// cached configuration.
    /// </summary>
    protected override void DoDestroy()
    {
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        Time.timeScale = 1f;
        RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DeviceLimit);

		// Sounds are released in reverse order of the list.
		if (_preloadedSounds != null)
		{
			for (var i = _preloadedSounds.Count - 1; i >= 0; --i)
				PPSoundManager.current.ReleaseSound(_preloadedSounds[i]);

			_preloadedSounds.Clear();
		}
		
		PPTextureManager.current.IncrementBatch();

		PPSoundManager.current.ReleaseSound(_missSound);

		// Only the cached field is disposed; reading the property here could trigger a fresh grab.
		if (_configuration != null)
			_configuration.Dispose();

        base.DoDestroy();
    }

    /// <summary>
    /// Without loaded player data, setup is skipped. The configuration property is first read here,
    /// so GrabConfiguration runs during Awake.
    /// </summary>
    protected override void DoAwake()
    {
        base.DoAwake();

        // Launch makes the same check and stops early, so an unloaded player never reaches battle
        // setup.
        if (!Player.current.isLoaded)
            return;

        this.random = DefaultRandom.instance;

        if (this.configuration != null)
			this.configuration.AwakeBattleScene(this);
    }

    /// <summary>
    /// Setup coroutine. Order matters: grids and scripts' DoConfigure come before armies load;
    /// stacks are placed before their effects are initialized; scripts' DoStart runs once creatures
    /// exist; DoLoaded runs after asset loading finishes; DoShow runs after the loading screen
    /// hides and after encounter popups.
    /// </summary>
    public System.Collections.IEnumerator Launch()
    {
        if (!Player.current.isLoaded)
            yield break;

        // The first camera whose culling mask includes layer 0 becomes the world camera, and the
        // first that renders the UI object's layer becomes the UI camera. Cameras already assigned
        // are kept.
        var cameras = UnityEngine.Camera.allCameras;
        var uiLayer = this.ui.gameObject.layer;
        for (var i = 0; i < cameras.Length; ++i)
        {
            var cam = cameras[i];
            if (this.worldCamera == null && (cam.cullingMask & 1) != 0)
                this.worldCamera = cam;
            if (this.uiCamera == null && (cam.cullingMask & (1 << uiLayer)) != 0)
                this.uiCamera = cam;
        }

        this.ui.Configure(this);
        this.ui.gameObject.SetActive(true);

        // Loading ends here, but the loader stays visible until Hide is awaited after scripts'
        // DoLoaded.
        var loader = Loader.FinishLoading();

        // Registers this scene as the singleton's current instance for code that looks it up.
        current = this;

		if (!String.IsNullOrEmpty(MissSound))
			_missSound = PPSoundManager.current.RequestSound(MissSound);

		// Requested handles are kept in _preloadedSounds so DoDestroy can release them; empty
		// names are skipped.
		if (this.preloadSounds != null && this.preloadSounds.Length > 0)
		{
			_preloadedSounds = new List<PPSound>(this.preloadSounds.Length);
			for (var i = this.preloadSounds.Length - 1; i >= 0; --i)
			{
				if (String.IsNullOrEmpty(this.preloadSounds[i]))
					continue;

				_preloadedSounds.Add(PPSoundManager.current.RequestSound(this.preloadSounds[i]));
			}
		}

        // Null bundles are skipped; the faction's end popup and two CommonUI atlases are warmed up
        // as well.
        if (this.preloadSpriteBundles != null && this.preloadSpriteBundles.Length > 0)
        {
            for (var i = this.preloadSpriteBundles.Length - 1; i >= 0; --i)
            {
                if (this.preloadSpriteBundles[i] == null)
                    continue;

                this.preloadSpriteBundles[i].Preload();
            }
        }

        var faction = BravelandOnline.Core.Player.current.currentFaction;
        if (faction != null)
        {
            var popup = faction.GetSpriteBundle("BattleEndPopup");
            if (popup != null)
                popup.Preload();
        }

        var commonUI = PPSpriteBundle.Load("CommonUI");
        if (commonUI)
        {
            PPSpriteAnimation anim;
            if (commonUI.FindAnimation("back", out anim))
                anim.atlas.PreloadMaterial();

            if (commonUI.FindAnimation("button_krestik", out anim))
                anim.atlas.PreloadMaterial();
        }

        PPSoundManager.current.PlayMusic("Music/Battle", true);

        // The action maps are allocated at field size here; the distance searches and the pooled
        // grids depend on mapWidth and mapHeight set at this step.
        mapWidth = field.tilesWidth;
        mapHeight = field.tilesHeight;
        this.map = new BattleTile[field.tilesWidth, field.tilesHeight];
        this.mapOther = new BattleTile[field.tilesWidth, field.tilesHeight];
        touchLayer = PPTouchManager.current.groundLayer;

        // Every script's DoConfigure runs, and its yield is awaited, before placeables are
        // assigned and players load their armies.
        var enumerator = new ScriptRunner(this.scripts, (x => x.DoConfigure()));
        while (enumerator.MoveNext())
            yield return enumerator.Current;

        if (this.placeables != null)
            this.field.AssignPlaceables(this.placeables);

        // Each player is assigned to the slot for its side, so two players on one side leave the
        // later one in the slot. count sums army sizes to presize the lists.
        int count = 0;
        foreach (var player in this.players)
        {
            if (player.side == PlayerSide.Enemy)
                cpuPlayer = player;
            else if (player.side == PlayerSide.Player)
                userPlayer = player;
            else if (player.side == PlayerSide.Neutral)
                neutralPlayer = player;
            else if (player.side == PlayerSide.Ally)
                duelPlayer = player;

            player.Initialize(this.ui.rageButton);
            player.LoadArmy();

            count += player.totalArmy.Count;
        }

        // Heroes are placed at the spot matching each player's location; a missing side skips its
        // hero.
        if (userPlayer != null)
            userPlayer.InitializeHero(BattleHeroSpot.Find(userPlayer.location));
        if (cpuPlayer != null)
            cpuPlayer.InitializeHero(BattleHeroSpot.Find(cpuPlayer.location));
        if (duelPlayer != null)
            duelPlayer.InitializeHero(BattleHeroSpot.Find(duelPlayer.location));

        // The enemy hero portrait switches to the opponent's WorldMapUI bundle: the duel player's
        // when present, otherwise the CPU player's, but only when the hero button has a tap
        // handler.
        if (duelPlayer)
        {
            var specialBundle = duelPlayer.GetSpriteBundle("WorldMapUI");
            if (specialBundle != null)
            {
                specialBundle.Preload();
                this.ui.heroEnemy.ChangeBundle(specialBundle, this.ui.heroEnemy.startSprite);
            }
        }
        else if (cpuPlayer && this.ui.heroEnemyButton.Tap != null)
        {
            var specialBundle = cpuPlayer.GetSpriteBundle("WorldMapUI");
            if (specialBundle != null)
            {
                specialBundle.Preload();
                this.ui.heroEnemy.ChangeBundle(specialBundle, this.ui.heroEnemy.startSprite);
            }
        }

        // totalCreatures holds every stack of every player for the whole battle; aliveCreatures
        // starts as a copy of it.
        totalCreatures = new List<CreatureStack>(count);
        foreach (var player in players)
            totalCreatures.AddRange(player.totalArmy);

        for (var i = 0; i < totalCreatures.Count; ++i)
        {
            var metadata = totalCreatures[i].creature.metadata;
            if (metadata != null && metadata.iconSpriteBundle != null)
                metadata.iconSpriteBundle.Preload();
        }

        aliveCreatures = new List<CreatureStack>(totalCreatures);

        // Stacks are put on their tiles before InitializeCreature runs, so effect builders see
        // placed stacks.
        field.AssignStacks();

        foreach (var stack in totalCreatures)
            InitializeCreature(stack);

        // Created empty here; Logic fills it each round through MakeInitiativeLine.
        initiativeLine = new List<IBattleSceneActor>(count);

        // Every script's DoStart runs after creatures and effects are initialized.
        enumerator = new ScriptRunner(this.scripts, (x => x.DoStart()));
        while (enumerator.MoveNext())
            yield return enumerator.Current;

        // Restores the eye and speed toggles saved under the two PlayerPrefs keys.
        this.ui.eyeButton.isSelected = PlayerPrefs.GetInt(EyeModeActiveKey, 0) != 0;
        this.ui.speedButton.isSelected = PlayerPrefs.GetInt(SpeedModeActiveKey, 0) != 0;

        // AI battle is allowed only outside tutorials, when there is no configuration or it allows
        // AI battle, and when at least one player supports it.
        if (this.tutorial == null)
        {
            if (this.configuration == null || this.configuration.isAiBattleAllowed)
            {
                for (var i = 0; i < this.players.Count; ++i)
                {
                    if (!this.players[i].isAiBattleSupported)
                        continue;

                    this.aiBattleAllowed = true;
                    break;
                }
            }
        }

        // Tapping the AI button while it is selected switches AI battle off; without permission
        // the button is enabled only outside tutorials.
        if (this.aiBattleAllowed)
        {
            this.ui.aiBattleButton.IsEnabled = true;
            this.ui.aiBattleButton.Tap = (but) =>
            {
                var button = (HelpButton)but;
                if (button.isSelected)
                    this.SetAiBattle(false);
            };
        }
        else
            this.ui.aiBattleButton.IsEnabled = this.tutorial == null;

        // Waits one frame before unloading unused textures, then waits until texture and sound
        // loading finish.
        yield return null;

        PPTextureManager.current.UnloadUnusedTextures();

        while (PPTextureManager.current.isLoading || PPSoundManager.current.isLoading)
            yield return null;

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // DoLoaded runs once assets are ready; the device is also kept from sleeping during the
        // fight.
        enumerator = new ScriptRunner(this.scripts, (x => x.DoLoaded()));
        while (enumerator.MoveNext())
            yield return enumerator.Current;

        // setup ui

        this.HideIndication();

        if (userPlayer.hasSpecialButton)
        {
            userPlayer.RefreshSpecialButton();
            ui.rageButton.Show();
        }

        // The loading screen hides only after every script's DoLoaded.
        yield return loader.Hide();

		if (this.configuration != null)
			this.configuration.BattleStart(this);

        // Shows, one at a time, a full info popup for each enemy unit type the player has not
        // seen. Each name goes into seenUnits so it is shown once, and the loop resumes when the
        // popup object is destroyed.
        if (this.showEncountered)
        {
            for (var i = 0; i < cpuPlayer.totalArmy.Count; i++)
            {
                var metadata = cpuPlayer.totalArmy[i].creature.metadata;
                // ToArray copies seenUnits on every check; the duplicate guard works because the
                // name is added right after the popup opens.
                if (Array.IndexOf(Player.current.seenUnits.ToArray(), metadata.name) == -1)
                {
                    var popup = this.ShowUnitInfoFull(metadata);
                    Player.current.seenUnits.Add(metadata.name);

                    while (popup)
                        yield return null;
                }
            }

            // Placeables get the same treatment, keyed by helpId. The title and text come from
            // "Placeables.<helpId>.Title" and ".Description", and the popup uses the swf art when
            // creatureSwf is set, otherwise the sprite icon.
            if (placeables)
            {
                var activatables = placeables.GetComponentsInChildren<Activatable>();
                for (var i = 0; i < activatables.Length; ++i)
                {
                    if (Array.IndexOf(Player.current.seenUnits.ToArray(), activatables[i].helpId) == -1)
                    {
                        var title = Localization.GetMessage("Placeables." + activatables[i].helpId + ".Title");
                        var text = Localization.GetMessage("Placeables." + activatables[i].helpId + ".Description");

                        InfoPopup popup = null;
                        if (!String.IsNullOrEmpty(activatables[i].creatureSwf))
                            // Swf battle info
                            popup = this.ShowInfo(title, text, activatables[i].creatureSwf, activatables[i].assetName);
                        else
                            // Game battle info
                            popup = this.ShowInfo(title, text, activatables[i].iconSpriteBundle, activatables[i].iconSprite);

                        // Shifts the popup image down 13 units.
                        popup.image.offset = new Vector2(0, -13);
                        Player.current.seenUnits.Add(activatables[i].helpId);

                        while (popup)
                            yield return null;
                    }
                }
            }
        }

        // A random id ties this start notification to the one Win sends. The start record is filed
        // as a loss with 0 gold at the current round; Win sends a second record with the same id.
        this._randomNotificationId = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
		if (!String.IsNullOrEmpty(nodeName) && !String.IsNullOrEmpty(eventName))
		{
			var notificationNodeName = nodeName;
			var notificationEventName = eventName;
			BravelandOnline.WorldMap.NotifyEvent(notificationNodeName, notificationEventName, new JObject()
				{
					{ "win", false },
					{ "finishedOn", DateTime.UtcNow },
					{ "gold", 0 },
					{ "round", this.currentRound },
					{ "id", this._randomNotificationId },
				});
		}

        // DoShow runs last. After it, the start time is recorded and Logic and UpdateRunes start
        // as separate coroutines while Launch itself ends.
        enumerator = new ScriptRunner(this.scripts, (x => x.DoShow()));
        while (enumerator.MoveNext())
            yield return enumerator.Current;

        // start logic
        this._battleStartTime = Time.unscaledTime;
        StartCoroutine(Logic());
        StartCoroutine(UpdateRunes());
    }

    /// <summary>
    /// Writes a compact snapshot of battle state into obj using short keys. n is a name, p a player
    /// location, cp the controlling player when it differs from the start player, i initiative, so,
    /// po and ro the tie-break keys, wo marks waiting, t is the actor type (creatures omit it), c
    /// count, sc start count, hp hit points.
    /// </summary>
    public void FillStateLog(JObject obj)
    {
        obj["round"] = this.currentRound;

        // Expired actors are skipped, so the array may end shorter than its reserved capacity.
        var initiativeArr = new JArray(this.initiativeLine.Count);
        for (var j = 0; j < this.initiativeLine.Count; ++j)
        {
            var initiativeItem = this.initiativeLine[j];
            if (initiativeItem.expired)
                continue;

            var entry = new JObject(9);
            entry["n"] = initiativeItem.name;
            entry["p"] = initiativeItem.startPlayer.location.ToString();
            if (initiativeItem.startPlayer != initiativeItem.player)
                entry["cp"] = initiativeItem.player.location.ToString();
            entry["i"] = initiativeItem.initiative;
            entry["so"] = initiativeItem.speedOrder;
            entry["po"] = initiativeItem.powerOrder;
            entry["ro"] = initiativeItem.randomOrder;
            if (initiativeItem.isWaitingOrder)
                entry["wo"] = 1;

            if (initiativeItem.type != BattleSceneActorType.Creature)
                entry["t"] = (int)initiativeItem.type;

            initiativeArr.Add(entry);
        }
        obj["initiative"] = initiativeArr;
        // A missing current player or stack is written as an explicit null rather than left out.
        obj["player"] = currentPlayer ? currentPlayer.location.ToString() : null;

        if (currentStack)
        {
            var stackObj = new JObject(5);
            stackObj["n"] = currentStack.creature.metadata.className;
            if (currentStack.startPlayer != currentPlayer)
                stackObj["p"] = currentStack.startPlayer.location.ToString();
            if (currentStack.player != currentPlayer)
                stackObj["cp"] = currentStack.player.location.ToString();
            stackObj["c"] = currentStack.count;
            stackObj["thp"] = currentStack.totalHitPoints;

            obj["stack"] = stackObj;
        }
        else
        {
            obj["stack"] = null;
        }

        // Players are sorted by location so snapshots list them in the same order regardless of
        // join order.
        var plArr = new List<BattlePlayerBase>(this.players);
        plArr.Sort((a, b) => (int)a.location - (int)b.location);
        var plsObj = new JArray(plArr.Count);
        for (var i = 0; i < plArr.Count; ++i)
        {
            var player = plArr[i];
            var pObj = new JObject(2);
            pObj["p"] = player.location.ToString();
            pObj["mana"] = player.runes;
            if (player.aliveArmy != null && player.aliveArmy.Count > 0)
            {
                var sortArr = new List<CreatureStack>(player.aliveArmy);
                // Stacks with an original index come first, ascending by that index; any tie or
                // pair without indices falls back to initiative order, so the army listing is
                // deterministic.
                sortArr.Sort((a, b) => {
                    if (a.originalIndex != null)
                    {
                        if (b.originalIndex == null)
                            return -1;
                        if (a.originalIndex != b.originalIndex)
                            return a.originalIndex.Value - b.originalIndex.Value;
                    } 
                    else if (b.originalIndex != null)
                    {
                        return 1;
                    }
                    
                    return BattleScene.CompareCreatureInitiative(a, b);
                });
                var armyArr = new JArray(sortArr.Count);
                for (var j = 0; j < sortArr.Count; ++j)
                {
                    var stack = sortArr[j];
                    var stackObj = new JObject(8);
                    stackObj["n"] = stack.creature.metadata.className;
                    stackObj["x"] = stack.tile.tileX;
                    stackObj["y"] = stack.tile.tileY;
                    if (stack.startPlayer != stack.player)
                        stackObj["cp"] = stack.player.location.ToString();
                    stackObj["c"] = stack.count;
					stackObj["sc"] = stack.startCount;
                    stackObj["hp"] = stack.hitPoints;
                    stackObj["thp"] = stack.hitPoints;

                    armyArr.Add(stackObj);
                }
                pObj["army"] = armyArr;
            }
            else
            {
                pObj["army"] = new JArray();
            }

            plsObj.Add(pObj);
        }

        obj["players"] = plsObj;
    }

    /// <summary>
    /// Null is ignored. Going through the setter means the scene's own configuration is disposed if
    /// it was never grabbed before.
    /// </summary>
    public void ChangeConfiguration(BravelandOnline.BattleConfiguration configuration)
    {
        if (configuration == null)
            return;

        this.configuration = configuration;
    }

    /// <summary>
    /// Places a tutorial message above a tile. The height is the creature's visual height plus 10,
    /// or 50 on an empty tile. The point is mapped from world-camera screen space into UI-camera
    /// world space.
    /// </summary>
    public BattleTutorialMessage ShowTutorialMessage(FieldTile tile, string text, bool follow = false)
    {
        var tilePos = tile.transform.position;
        if (tile.creature != null)
            tilePos.y += tile.creature.creature.visualHeight + 10;
        else
            tilePos.y += 50;
        // Converting through screen coordinates lets the world and UI cameras differ in projection
        // and scale.
        tilePos = this.uiCamera.ScreenToWorldPoint(this.worldCamera.WorldToScreenPoint(tilePos));

        // The clamp keeps the message centre at least 200 units inside the UI camera's half-width.
        // For example, with aspect 1.5 and orthographic size 320 the half-width is 480, so x = 400
        // becomes 280.
        var maxWidth = this.uiCamera.aspect * this.uiCamera.orthographicSize;
        if (tilePos.x - 200 < -maxWidth)
            tilePos.x = -maxWidth + 200;
        else if (tilePos.x + 200 > maxWidth)
            tilePos.x = maxWidth - 200;

        return ShowTutorialMessage(tutorialMessagePrototype, tilePos, text, follow && tile.creature != null ? tile.creature.transform : null);
    }

    /// <summary>
    /// The arrow, wait and center variants use the tile's position with no height offset or edge
    /// clamp, then push the message to z = 40, over the z = 10 set by the base method.
    /// </summary>
    public BattleTutorialMessageArrow ShowTutorialMessageArrow(FieldTile tile, string text, bool follow = false)
    {
        var tilePos = this.uiCamera.ScreenToWorldPoint(this.worldCamera.WorldToScreenPoint(tile.transform.position));

        var message = (BattleTutorialMessageArrow)ShowTutorialMessage(tutorialMessageArrowPrototype, tilePos, text, follow && tile.creature != null ? tile.creature.transform : null);

        // z is set after creation because the base method forces z = 10.
        var pos = message.transform.position;
        pos.z = 40;
        message.transform.position = pos;
        return message;
    }

    public BattleTutorialMessageCorner ShowTutorialMessageWait(FieldTile tile, string text, bool follow = false)
    {
        var tilePos = this.uiCamera.ScreenToWorldPoint(this.worldCamera.WorldToScreenPoint(tile.transform.position));

        var message = (BattleTutorialMessageCorner)ShowTutorialMessage(tutorialMessageWaitPrototype, tilePos, text, follow && tile.creature != null ? tile.creature.transform : null);

        var pos = message.transform.position;
        pos.z = 40;
        message.transform.position = pos;
        return message;
    }

    public BattleTutorialMessageCorner ShowTutorialMessageCenter(FieldTile tile, string text, bool follow = false)
    {
        var tilePos = this.uiCamera.ScreenToWorldPoint(this.worldCamera.WorldToScreenPoint(tile.transform.position));

        var message = (BattleTutorialMessageCorner)ShowTutorialMessage(tutorialMessageCenterPrototype, tilePos, text, follow && tile.creature != null ? tile.creature.transform : null);

        var pos = message.transform.position;
        pos.z = 40;
        message.transform.position = pos;
        return message;
    }

    /// <summary>
    /// Spawns the message at z = 10 and activates it. With a follow target it is parented there, so
    /// it moves with that creature.
    /// </summary>
    public BattleTutorialMessage ShowTutorialMessage(BattleTutorialMessage prototype, Vector3 pos, string text, Transform follow)
    {
        pos.z = 10;
        var message = (BattleTutorialMessage)Instantiate(prototype, pos, Quaternion.identity);
        message.text = text;
        message.gameObject.SetActive(true);
        // Unity's bool test skips parenting for a null or destroyed transform.
        if (follow)
            message.transform.parent = follow;

        return message;
    }

    /// <summary>
    /// Typed wrapper that never follows a target.
    /// </summary>
    public T ShowTutorialMessage<T>(T prototype, Vector3 pos, string text) where T : BattleTutorialMessage
    {
        return (T)ShowTutorialMessage(prototype, pos, text, null);
    }

    /// <summary>
    /// The popup is spawned from its prototype and activated with the given data; the caller owns
    /// it. Launch waits on the full popup until it is destroyed.
    /// </summary>
    public UnitInfoShortPopup ShowUnitInfo(CreatureMetadata creature)
    {
        var popup = (UnitInfoShortPopup)Instantiate(this.unitInfoPopupPrototype);
        popup.creature = creature;
        popup.gameObject.SetActive(true);
        return popup;
    }

    public UnitInfoFullPopup ShowUnitInfoFull(CreatureMetadata creature)
    {
        var popup = (UnitInfoFullPopup)Instantiate(this.unitInfoFullPopupPrototype);
        popup.creature = creature;
        popup.gameObject.SetActive(true);
        return popup;
    }

    /// <summary>
    /// Info popups spawn at z = 20; this overload shows a sprite icon and the next one shows swf
    /// art.
    /// </summary>
    public InfoPopup ShowInfo(string title, string text, PPSpriteBundle iconSpriteBundle, string iconSprite)
    {
        var popup = (InfoPopup)Instantiate(this.infoPopupPrototype, new Vector3(0, 0, 20), Quaternion.identity);
        popup.title = title;
        popup.description = text;
        popup.iconSpriteBundle = iconSpriteBundle;
        popup.iconSprite = iconSprite;
        popup.gameObject.SetActive(true);
        return popup;
    }

    public InfoPopup ShowInfo(string title, string text, string creatureSwf, string assetName)
    {
        var popup = (InfoPopup)Instantiate(this.infoPopupPrototype, new Vector3(0, 0, 20), Quaternion.identity);
        popup.title = title;
        popup.description = text;
        popup.creatureSwf = creatureSwf;
        popup.assetName = assetName;
        popup.gameObject.SetActive(true);
        return popup;
    }

    /// <summary>
    /// Inserts an actor into the live initiative line. Nothing is inserted when the line is empty
    /// (before a round is built), or when the acting stack at the head would rank after the
    /// newcomer. The newcomer then waits for next round's rebuild instead of jumping ahead of the
    /// actor mid-turn.
    /// </summary>
    void PlaceInLine(IBattleSceneActor stack)
    {
        if (this.initiativeLine.Count == 0 || (initiativeLine[0].type == BattleSceneActorType.Creature && (CreatureStack)initiativeLine[0] == currentStack && CompareCreatureInitiative(initiativeLine[0], stack) > 0))
            return;

        // Insertion goes before the first actor that ranks after the newcomer, so actors of equal
        // rank keep their place ahead of it.
        for (var i = 0; i < initiativeLine.Count; ++i)
        {
            if (CompareCreatureInitiative(initiativeLine[i], stack) > 0)
            {
                initiativeLine.Insert(i, stack);
                return;
            }
        }

        // An actor that ranks after everyone goes to the end.
        initiativeLine.Add(stack);
    }

    /// <summary>
    /// Rebuilds the round's line from every living stack of every player, resetting each stack's
    /// turn first. Non-creature actors are not added here.
    /// </summary>
    void MakeInitiativeLine()
    {
        initiativeLine.Clear();

        foreach (var player in players)
        {
            foreach (var current in player.totalArmy)
            {
                if (!current.isDead)
                {
                    current.ResetTurn();

                    initiativeLine.Add(current);
                }
            }
        }

        // The comparer sorts best-first: instant creatures, then non-waiting actors by initiative,
        // then waiting actors.
        initiativeLine.Sort(CompareCreatureInitiative);
    }

    /// <summary>
    /// Drops expired actors, then re-sorts with a bubble pass that only swaps strictly out-of-order
    /// neighbours. Equal-ranked actors keep their current order, and a pass with no swap ends the
    /// sort early.
    /// </summary>
    void UpdateInitiativeLine()
    {
        for (int i = initiativeLine.Count - 1; i >= 0; --i)
        {
            var stack = initiativeLine[i];
            if (stack.expired)
                initiativeLine.RemoveAt(i);
        }

        // Each pass carries the best remaining actor down to position i by comparing from the
        // back.
        for (var i = 0; i < initiativeLine.Count - 1; i++)
        {
            var swap = false;

            for (var j = initiativeLine.Count - 1; j > i; j--)
            {
                if (CompareCreatureInitiative(initiativeLine[j], initiativeLine[j - 1]) < 0)
                {
                    var temp = initiativeLine[j];
                    initiativeLine[j] = initiativeLine[j - 1];
                    initiativeLine[j - 1] = temp;

                    swap = true;
                }
            }

            if (!swap)
                break;
        }
    }

    /// <summary>
    /// Negative means a acts before b. InstantCreature actors go ahead of any other type, and
    /// non-waiting actors ahead of waiting ones. Ties are broken by higher initiative, then higher
    /// speedOrder, then lower powerOrder, then lower randomOrder.
    /// </summary>
    public static int CompareCreatureInitiative(IBattleSceneActor a, IBattleSceneActor b)
    {
        if (a.type != b.type)
        {
            if (a.type == BattleSceneActorType.InstantCreature)
                return -1;

            if (b.type == BattleSceneActorType.InstantCreature)
                return 1;
        }

        // Waiting actors always come after non-waiting ones, whatever their initiative.
        if (a.isWaitingOrder != b.isWaitingOrder)
            return !a.isWaitingOrder ? -1 : 1;

        var result = b.initiative - a.initiative;

        if (result == 0)
            result = b.speedOrder - a.speedOrder;

        if (result == 0)
            result = a.powerOrder - b.powerOrder;

        if (result == 0)
            result = a.randomOrder - b.randomOrder;

        // The tie-break chain is reversed when both actors wait. With initiatives 8 and 5, b - a =
        // -3 puts the 8 first for normal actors, but +3 puts the 5 first when both are waiting.
        return !a.isWaitingOrder ? result : -result;
    }

    /// <summary>
    /// Enables the bottom bar for the current actor. yi ends up holding the instruction from the
    /// last special button refreshed, and Logic waits on it when non-null.
    /// </summary>
    private void EnableBottomButtons(out YieldInstruction yi)
    {
        yi = null;

        var isUser = currentPlayer.side == PlayerSide.Player;

        this.ui.defenseButton.IsEnabled = isUser;
        // Wait is offered only to a creature of the user's side that has not already waited this
        // round.
        this.ui.waitButton.IsEnabled = currentActor.type == BattleSceneActorType.Creature && isUser && !currentStack.isWaiting;
        this.ui.heroEnemyButton.IsEnabled = this.ui.heroEnemyButton.Tap != null;

        // Special buttons are refreshed for every side, enemy turns included; each Refresh
        // overwrites yi.
        for (var i = 0; i < ui.specialButton.Length; i++)
        {
            var button = ui.specialButton[i];
            button.isDisabled = false;
            button.Refresh(out yi);
        }

        // The rage button is enabled only on the user's turns but always learns the current
        // player.
        if (userPlayer.hasSpecialButton)
        {
            if (isUser)
                ui.rageButton.Enable();

            ui.rageButton.UpdatePlayer(currentPlayer);
        }
    }

    /// <summary>
    /// Turns off every bottom button while a decision plays out; the instructions from special
    /// button refresh are not awaited here.
    /// </summary>
    private void DisableBottomButtons()
    {
        for (var i = 0; i < ui.specialButton.Length; i++)
        {
            var button = ui.specialButton[i];
            button.isDisabled = true;
            YieldInstruction yi;
            button.Refresh(out yi);
        }

        this.ui.defenseButton.IsEnabled = false;
        this.ui.heroEnemyButton.IsEnabled = false;
        this.ui.waitButton.IsEnabled = false;
        ui.rageButton.Disable();
    }

    /// <summary>
    /// Carries out _decision for the current actor. It sets _logicEndTurn or _logicEndBattle for
    /// Logic to read afterwards, and leaves both unchanged when the turn goes on.
    /// </summary>
    private System.Collections.IEnumerator ProcessDecision()
    {
		// Leftover queued actions from an earlier decision are discarded before this one runs.
		this._actionQueue.Clear();

        // A Kill decision without a target wipes the CPU army, then drains the queue.
        if (_decision.type == BattleDecisionType.Kill)
        {
            if (_decision.target == null)
            {
                this.field.ClearAccents();
                yield return StartCoroutine(KillAll());

				var en = this.ProcessActionQueue();
				while (en.MoveNext())
					yield return en.Current;

                yield break;
            }
        }

        // A targeted Kill first resets the decision to None, then destroys the stack on the target
        // tile if it is still alive.
        if (_decision.type == BattleDecisionType.Kill)
        {
            if (_decision.target != null)
            {
                this.field.ClearAccents();
                var target = _decision.GetTarget(this).creature;
                _decision = BattleDecision.None;

                if (target && !target.isDead)
                    yield return StartCoroutine(Kill(target));

				var en = this.ProcessActionQueue();
				while (en.MoveNext())
					yield return en.Current;

                yield break;
            }
        }

        // None and Nop change nothing; Logic loops and asks the same actor again.
        if (_decision.type == BattleDecisionType.None || _decision.type == BattleDecisionType.Nop)
            yield break;

        // Skip ends the turn without FinishTurn, removing the actor only if it is still at the
        // head of the line.
        if (_decision.type == BattleDecisionType.Skip)
        {
            if (initiativeLine.Count > 0 && initiativeLine[0] == currentActor)
                initiativeLine.RemoveAt(0);

            _logicEndTurn = true;
            yield break;
        }

        // Every decision below runs with the bottom buttons disabled.
        this.DisableBottomButtons();

        // The opponent of the current player wins; Exit counts as Surrender and CancelBattle keeps
        // its own mode. Win is only started when the current player is the user or the CPU player.
        if (_decision.type == BattleDecisionType.Exit || _decision.type == BattleDecisionType.CancelBattle)
        {
            this.Exit(_decision.type == BattleDecisionType.CancelBattle ? BattleWinMode.CancelBattle : BattleWinMode.Surrender);
            _logicEndBattle = true;
            yield break;
        }

        // Ends with no winner, which Win records as a loss. hideWinPopup makes Win go straight
        // back to the world map.
        if (_decision.type == BattleDecisionType.EndBattle)
        {
            _logicEndBattle = true;
            hideWinPopup = true;
			this.StartCoroutine(Win(null, BattleWinMode.CancelBattle));
            yield break;
        }

        // Wait marks the stack as waiting and ends its turn without taking it out of the line. The
        // comparator then moves it behind the non-waiting actors. The wait animation is skipped
        // for creatures that hide wait and defend.
        if (_decision.type == BattleDecisionType.Wait)
        {
            if (currentActor.type == BattleSceneActorType.Creature && !currentStack.isWaiting)
            {
                this.field.ClearAccents();
                _logicEndTurn = true;
                currentStack.isWaiting = true;
                if (!currentStack.creature.hideWaitAndDefend)
                {
                    if (this.ui.speedButton.isSelected)
                        Time.timeScale = 2;

                    RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.Performance);

                    yield return null;

                    var animation = AnimationBase.GetAnimation(this.waitAnimation);
                    animation.SetTarget(currentStack.tile);
                    animation.Play();
                    while (!animation.isFinished)
                        yield return null;

                    Time.timeScale = 1f;
                    RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DeviceLimit);
                }
                yield break;
            }

            // A stack that already waited, or an actor that is not a creature, defends instead.
            _decision = BattleDecision.Defend;
        }

        // Defend spends all action points, runs the defense action on the stack's own tile, and
        // removes the actor from the line.
        if (_decision.type == BattleDecisionType.Defend)
        {
            var action = this._decision.GetAction(this);
            action.SetOwner(currentStack);
            action.UpdateState();
            currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed; // defend add points spend till the end

            this.field.ClearAccents();
            // The defense spell's animation is removed for creatures that hide wait and defend,
            // and restored afterwards because the spell object is shared.
            var old = defenseSpell.actionAnimation;
            if (currentStack.creature.hideWaitAndDefend)
                defenseSpell.actionAnimation = null;

            if (this.ui.speedButton.isSelected)
                Time.timeScale = 2;

            RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.Performance);

            yield return null;

            yield return StartCoroutine(action.Logic(this.currentStack.tile));

            Time.timeScale = 1f;
            RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DeviceLimit);

            defenseSpell.actionAnimation = old;

            // Removal and FinishTurn come after the action's logic, so effects applied by the
            // defense act on a stack still in its turn.
            initiativeLine.Remove(currentActor);
            currentActor.FinishTurn();
            _logicEndTurn = true;
            yield break;
        }

        // Move runs MoveToTileState with action point cost, then drains queued actions such as
        // tile activations.
        if (_decision.type == BattleDecisionType.Move)
        {
            if (this.ui.speedButton.isSelected)
                Time.timeScale = 2;

            RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.Performance);

            yield return null;

            MoveToTileState.instance.useActionPoints = true;
            yield return ProcessState(MoveToTileState.instance);

			{
				var en = this.ProcessActionQueue();
				while (en.MoveNext())
					yield return en.Current;
			}

            // The turn only ends once the stack has spent its full effective speed. Otherwise
            // Logic loops and the same stack can move again or act.
            if (currentStack.actionPointsSpent >= currentStack.GetEffectiveAttributes().effectiveSpeed)
            {
                initiativeLine.Remove(currentActor);
                currentActor.FinishTurn();
                _logicEndTurn = true;
            }

            Time.timeScale = 1f;
            RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DeviceLimit);
            yield break;
        }

        // Activate uses the first Activatable on the target tile and does nothing if there is
        // none.
        if (_decision.type == BattleDecisionType.Activate)
        {
            Activatable p = null;
            var target = _decision.GetTarget(this);
			for (int i = 0; i < target.placeables.Count; ++i)
			{
                p = target.placeables[i] as Activatable;
				if (p != null)
					break;
			}
            if (p == null)
                yield break;

            this.field.ClearAccents();

            // The turn is finished before the activation plays, so the stack cannot act again
            // whatever the activation does.
            initiativeLine.Remove(currentActor);
            currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
            currentActor.FinishTurn();

            if (this.ui.speedButton.isSelected)
                Time.timeScale = 2;

            RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.Performance);

            yield return null;

            // Waits for both the activation's own yields and every animation it added to the
            // sequence before draining queued actions.
            var ans = AnimationSequence.Acquire();
            {
                var en = p.Activate(ans, this.currentStack);
                if (en != null)
                {
                    while (en.MoveNext())
                        yield return en.Current;
                }
            }

            while (!ans.CheckFinished())
                yield return null;

            ans.Release();

			{
				var en = this.ProcessActionQueue();
				while (en.MoveNext())
					yield return en.Current;
			}

            Time.timeScale = 1f;
            RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DeviceLimit);

            _logicEndTurn = true;
            yield break;
        }

        // Default, special and spell actions. Consume reports whether using the action ends the
        // turn; that result is ORed into _logicEndTurn.
        if (_decision.type == BattleDecisionType.DefaultAction || _decision.type == BattleDecisionType.SpecialAction || _decision.type == BattleDecisionType.SpellAction)
        {
            var action = this._decision.GetAction(this);

            this.field.ClearAccents();

            _logicEndTurn |= action.Consume();

            userPlayer.RefreshSpecialButton(); // In some cases special must be disabled only when used

            // When the turn ends, the stack leaves the line and finishes before its action plays.
            if (_logicEndTurn)
            {
                initiativeLine.Remove(currentActor);

                currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
                currentActor.FinishTurn();
            }

            if (this.ui.speedButton.isSelected)
                Time.timeScale = 2;

            RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.Performance);

            yield return null;

            // Target and action are read from the decision again when the queued coroutine runs;
            // ActionCreatureAction in turn queues the target's retaliation.
            _actionQueue.Add(new ActionData() { logic = ActionCreatureAction(), action = action, tile = _decision.GetTarget(this) });

            // Spells show the caster's cast animation and pause half a second before the queued
            // action starts.
            if (_decision.type == BattleDecisionType.SpellAction)
            {
                currentPlayer.CastSpellAnimation();
                yield return new WaitForSeconds(0.5f);
            }

            {
				var en = this.ProcessActionQueue();
				while (en.MoveNext())
					yield return en.Current;
			}

            Time.timeScale = 1f;
            RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DeviceLimit);

            // Re-sorts the line so changes to initiative or order values made by the action take
            // effect before the next actor is picked.
            UpdateInitiativeLine();
            yield break;
        }
    }

	/// <summary>
	/// Runs queued actions first-in first-out. Entries added while one runs, such as a retaliation,
	/// are picked up by the same drain.
	/// </summary>
	private System.Collections.IEnumerator ProcessActionQueue()
	{
		while (_actionQueue.Count > 0)
        {
            var action = _actionQueue[0];
            _actionQueue.RemoveAt(0);

            if (action.logic != null)
            {
                var isSpell = action.action is Spell;
                var spell = action.action as Spell;
                                    
                // For spells cast by a side other than the user's, except "Ice.Trap", the target
                // tile pulses and play waits half a second before the spell plays. The pulse
                // colour depends on whether the tile's creature is an enemy of the current player.
                if (isSpell && currentPlayer.side != PlayerSide.Player && spell.className != "Ice.Trap")//For enemy and ally
                {
                    if (action.tile)
                    {
						var pulse = action.tile.SetPulse(IsEnemy(action.tile.creature, null, null, currentPlayer), 1f);
                        while (pulse.MoveNext())
                            yield return pulse.Current;
                    }
                    
                    yield return new WaitForSeconds(0.5f);
                }
                
                // For a non-user "Ice.Trap" spell the animation is cleared on the spell object
                // itself, so it stays cleared for later casts.
                if (isSpell && currentPlayer.side != PlayerSide.Player && spell.className == "Ice.Trap")
                {
                    spell.actionAnimation = null;
                }
                
                while (action.logic.MoveNext())
                    yield return action.logic.Current;
            }
		}
	}

    /// <summary>
    /// Queued form of AnimateTileActions; it does nothing for a dead or missing stack and waits
    /// until all tile animations finish.
    /// </summary>
    private System.Collections.IEnumerator ActionAnimateTileActionsAction(CreatureStack stack)
    {
        if (!stack || stack.isDead)
            yield break;

        var ans = AnimationSequence.Acquire();
        this.AnimateTileActions(stack, ans);

        while (!ans.CheckFinished())
            yield return null;

        ans.Release();
    }

    /// <summary>
    /// Plays the current decision's action against its target tile, unless the current stack is
    /// missing, dead or flagged skipTurn. Afterwards it queues the target's retaliation.
    /// </summary>
    private System.Collections.IEnumerator ActionCreatureAction()
    {
        if (!currentStack || currentStack.isDead || currentStack.GetEffectiveAttributes().custom.Bool("skipTurn"))
            yield break;

        // The target creature is captured before the action plays, so retaliation is checked
        // against the stack that was on the tile.
        var t = decision.GetTarget(this);
        var target = t ? t.creature : null;

        var action = decision.GetAction(this);
        yield return StartCoroutine(action.Logic(t));

        // Retaliation is queued behind anything the action itself queued.
        this._actionQueue.Add(new ActionData() { logic = ActionRetaliate(target, true) });
    }

    /// <summary>
    /// Lets the target strike back at the current stack.
    /// </summary>
    private System.Collections.IEnumerator ActionRetaliate(CreatureStack targetCreature, bool checkConsumed)
    {
		// If the target tile no longer holds the same creature, for example because it died or was
		// moved, nothing happens.
		var t = decision.GetTarget(this);
        if (!targetCreature || targetCreature.isDead || !t || t.creature != targetCreature)
            yield break;

        var action = decision.GetAction(this);

        // Every condition must hold: the action belongs to the current stack, the target is alive
        // and not marked cantRetaliate, the action allows retaliation, and the attacker is alive
        // without noEnemyRetaliation.
        if (action.owner && action.owner == currentStack && targetCreature && !targetCreature.isDead && !targetCreature.GetEffectiveAttributes().custom.Bool("cantRetaliate") && action.CanProvokeRetaliation(targetCreature) && currentStack && !currentStack.isDead && !currentStack.GetEffectiveAttributes().custom.Bool("noEnemyRetaliation"))
        {
            var retaliate = true;

            // Any effect on the attacker can veto retaliation; animations started by those checks
            // are awaited either way.
            if (currentStack.hasEffects)
            {
                var effects = currentStack.effects;
                var ani = AnimationSequence.Acquire();
                for (var i = 0; i < effects.Count; ++i)
                {
                    if (!effects[i].ShouldReceiveRetaliation(targetCreature, ani))
                    {
                        retaliate = false;
                        break;
                    }
                }

                while (!ani.CheckFinished())
                    yield return null;

                ani.Release();
            }

            if (retaliate)
            {
                // While the retaliation plays it is exposed through the retaliation property, and
                // cleared afterwards.
                var retaliation = targetCreature.Retaliate(currentStack, checkConsumed);
                if (retaliation != null)
                {
                    retaliation.Consume();
                    this.retaliation = retaliation;
                    yield return StartCoroutine(retaliation.Logic(currentStack.tile));
                    this.retaliation = null;
                }
            }
        }
    }

    /// <summary>
    /// Moves any stack to target as if it were acting. The current stack, player, actor and
    /// decision are replaced with a Move for that stack and restored afterwards. It does nothing
    /// for a dead stack or an occupied target, and with checkCanMove also for a stack whose
    /// effective speed is 0.
    /// </summary>
    private System.Collections.IEnumerator ActionMoveStack(CreatureStack stack, FieldTile target, bool useAP, bool checkCanMove)
    {
        if (!stack || stack.isDead || !target.IsFreeForCreature(stack.creature))
            yield break;

        if (checkCanMove)
        {
            var attr = stack.GetEffectiveAttributes();
            if (attr.effectiveSpeed == 0)
                yield break;
        }

        // The caller's turn state is saved because MoveToTileState reads the scene's current stack
        // and decision.
        var oldStack = currentStack;
        var oldDecision = decision;
        var oldPlayer = currentPlayer;
        var oldActor = currentActor;

        currentStack = stack;
        SetDecision(BattleDecision.Move(target.index));
        currentPlayer = stack.player;
        currentActor = stack;

        MoveToTileState.instance.useActionPoints = useAP;
        yield return ProcessState(MoveToTileState.instance);
        // useActionPoints is shared on the state singleton, so it is put back to true for ordinary
        // moves.
        MoveToTileState.instance.useActionPoints = true;

        currentStack = oldStack;
        SetDecision(oldDecision);
        currentPlayer = oldPlayer;
        currentActor = oldActor;
    }

    /// <summary>
    /// Makes any stack take the defense stance with the same save-and-restore of turn state as
    /// ActionMoveStack. It spends that stack's action points and removes it from the initiative
    /// line.
    /// </summary>
    private System.Collections.IEnumerator ActionDefenseStance(CreatureStack stack, bool force)
    {
        if (!stack || stack.isDead)
            yield break;

        // check that defense hasn't been applied yet
        if (!force && stack.effects != null)
        {
            // Without force, a stack already carrying an effect with id "StandardDefense" is left
            // alone so the stance does not stack.
            if (stack.effects.Exists(x => x.id == "StandardDefense"))
                yield break;
        }

        var oldStack = currentStack;
        var oldDecision = decision;
        var oldPlayer = currentPlayer;
        var oldActor = currentActor;

        currentStack = stack;
        SetDecision(BattleDecision.Defend);
        currentPlayer = stack.player;
        currentActor = stack;

        var action = this._decision.GetAction(this);
        action.SetOwner(currentStack);
        action.UpdateState();
        currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed; // defend add points spend till the end

        var old = this.defenseSpell.actionAnimation;
        if (currentStack.creature.hideWaitAndDefend)
            this.defenseSpell.actionAnimation = null;

        yield return StartCoroutine(action.Logic(stack.tile));

        this.defenseSpell.actionAnimation = old;

        initiativeLine.Remove(currentActor);
        currentActor.FinishTurn();

        currentStack = oldStack;
        SetDecision(oldDecision);
        currentPlayer = oldPlayer;
        currentActor = oldActor;
    }

    /// <summary>
    /// Main battle loop. After setup it repeats rounds; each round rebuilds the initiative line and
    /// gives every actor in it a turn. It stops when a winner is found, when a decision ends the
    /// battle, or when a round starts with nobody in the line.
    /// </summary>
    private System.Collections.IEnumerator Logic()
    {
        this.actionNumber = 0;
        this.spellsAppliedAlly = this.spellsAppliedEnemy = 0;

        // Two half-second pauses frame the zoom-in and the appearance of creature indicators; the
        // player is then saved before the first round.
        yield return new WaitForSeconds(0.5f);
        this.zoomIn = true;
        this.ShowIndication();
        yield return new WaitForSeconds(0.5f);

        var save = SaveManager.current.Save(Player.current, true);
        while (!save.IsCompleted)
            yield return null;

        if (this.tutorial != null)
        {
            while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.BattleStart))
                yield return null;
        }

        // The rage button appears only for a user player that has a special button.
        if (userPlayer.hasSpecialButton)
        {
            userPlayer.RefreshSpecialButton();
            ui.rageButton.Show();
        }
        else
        {
            ui.rageButton.Hide();
        }

        // prevPlayer and the first-turn flags live across rounds, so the timer gives each side its
        // initial time only once per battle.
        BattlePlayerBase prevPlayer = null;
        bool playerFirstTurn = true;
        bool enemyFirstTurn = true;

        for (;;)
        {
            // Rounds are counted from 1; the count is raised before battle stats are sent and the
            // timer is told.
            currentRound++;
            this.SendBattleStats();
            battleSceneTimer.currentRound = this.currentRound;
            // check win mode at start of the round
            var winner = CheckWinConditions();
            // A win found at the start of a round ends Logic before any round hooks run.
            if (winner != null)
            {
                StartCoroutine(Win(winner, BattleWinMode.Normal));
                yield break;
            }

			{
				// Every script's DoStartRound is awaited in order.
				var sceneScriptEnumerator = new ScriptRunner(this.scripts, (x => x.DoStartRound()));
				while (sceneScriptEnumerator.MoveNext())
					yield return sceneScriptEnumerator.Current;
			}

            // Each player's new-turn routine starts as its own coroutine and is not awaited.
            for (var i = 0; i < players.Count; ++i)
                StartCoroutine(PlayerNewTurn(players[i]));

            for (var i = 0; i < aliveCreatures.Count; ++i)
                aliveCreatures[i].NewTurn();

            // Checked again because new-turn effects can kill stacks.
            winner = CheckWinConditions();
            if (winner != null)
            {
                StartCoroutine(Win(winner, BattleWinMode.Normal));
                yield break;
            }

            MakeInitiativeLine();

            // An empty line ends Logic without calling Win.
            if (initiativeLine.Count == 0)
                yield break;

			{
				// OnBeforeRoundLoop ignores the null argument; each script's enumerator finishes
				// before the next one starts.
				var sceneScriptEnumerator = new ScriptRunner2<object>(this.scripts, (x,y) => x.OnBeforeRoundLoop(), null);
				while (sceneScriptEnumerator.MoveNext())
					yield return sceneScriptEnumerator.Current;
			}

            if (this.tutorial != null)
            {
                while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.RoundStart))
                    yield return null;
            }

            // One actor per pass. The actor stays at the head until a decision path removes it, so
            // Wait or a partial Move can return to the same actor after re-sorting.
            while (initiativeLine.Count > 0)
            {
                UpdateInitiativeLine();
                if (initiativeLine.Count == 0)
                    break;

                currentState = null;
                _newTurn = true;
                // The head of the freshly sorted line is the actor to play; expired heads are
                // dropped and the loop tries again.
                currentActor = initiativeLine[0];
				if (currentActor.expired)
				{
					initiativeLine.RemoveAt(0);
					continue;
				}

                // Creature actors are stacks themselves, and instant actors wrap one; any other
                // actor type is dropped from the line.
                var t = currentActor.type;
                CreatureStack stack;
                if (t == BattleSceneActorType.Creature)
                    stack = (CreatureStack)currentActor;
                else if (t == BattleSceneActorType.InstantCreature)
                    stack = ((InstantCreatureActor)currentActor).stack;
                else
                {
                    initiativeLine.RemoveAt(0);
                    continue;
                }

                currentStack = stack;
                currentPlayer = stack.player;

                // check win mode in the middle of the round
				winner = CheckWinConditions();
				if (winner != null)
				{
					StartCoroutine(Win(winner, BattleWinMode.Normal));
					yield break;
				}

                // StartTurn runs before effect ticking, so effects see an actor that has begun its
                // turn.
                currentActor.StartTurn();

                // if it got to damage and rip
                if (t == BattleSceneActorType.Creature && stack.effects != null && stack.effects.Count > 0)
                {
                    // Ticks effects marked activateBeforeTurn. Each runs OnBeforeNewTurn, then its
                    // cookies advance once, then OnNewTurn if the effect is still active, with
                    // every animation awaited between steps. The finally resets the time scale to
                    // 1 when this block is left.
                    try 
                    {
                        if (this.ui.speedButton.isSelected)
                            Time.timeScale = 2;

                        bool isDirty = false;

                        var aniSequence = AnimationSequence.Acquire();

						// Iterating a copy lets cookies expire and remove their effect from the
						// stack mid-loop.
						this._utilityEffectList.AddRange(currentStack.effects);

						for (var i = 0; i < this._utilityEffectList.Count; ++i)
						{
							var eff = this._utilityEffectList[i];

                            // An effect is skipped while its stack waits unless it is marked
                            // activateOnWaiting. An effect that already ran this round is also
                            // skipped, since a waiting stack returns later in the same round.
                            if (!eff.activateBeforeTurn || ((!eff.activateOnWaiting && stack.isWaiting) || eff.lastRoundActivated == currentRound))
                                continue;

                            eff.lastRoundActivated = currentRound;
                            isDirty = true;

                            {
								var en = eff.OnBeforeNewTurn(aniSequence);
								if (en != null)
								{
									while (en.MoveNext())
										yield return en.Current;
								}
							}

							while (!aniSequence.CheckFinished())
								yield return null;
							
							// Each cookie advances at most once per round through roundProcessed.
							// A cookie that is over leaves its effect, and an effect left inactive
							// leaves the stack.
							eff.FillCookies(_utilityEffectCookieList);

							for (int k = 0; k < this._utilityEffectCookieList.Count; ++k)
							{
								var cookie = this._utilityEffectCookieList[k];
								if (cookie.effect == null)
									continue;

								if (cookie.roundProcessed == currentRound)
									continue;

								cookie.roundProcessed = currentRound;
								cookie.OnNewTurn();

								if (cookie.IsOver())
								{
									eff.RemoveCookie(cookie);

									if (!eff.isActive && eff.target.effects != null)
										eff.target.effects.Remove(eff);
								}
							}

							this._utilityEffectCookieList.Clear();

							// OnNewTurn only runs for effects that still have an active cookie
							// after the tick.
							if (eff.isActive)
							{
								var en = eff.OnNewTurn(aniSequence);
								if (en != null)
								{
									while (en.MoveNext())
									   yield return en.Current;
								}

								while (!aniSequence.CheckFinished())
									yield return null;
							}
						}

                        this._utilityEffectList.Clear();

                        if (isDirty)
                            currentStack.RefreshEffectIndication();

                        while (!aniSequence.CheckFinished())
                            yield return null;

                        aniSequence.Release();
						aniSequence = null;
                    }
					finally
					{
	                    Time.timeScale = 1f;
	                }
					
                    // tick status effects
                    if (stack.isDead)
                    {
                        // A stack killed by its own effects finishes and leaves the line without
                        // acting; the battle may have ended, so winners are checked next.
                        currentActor.FinishTurn();
                        initiativeLine.Remove(currentActor);
                        continue;
                    }

                    winner = CheckWinConditions();
                    if (winner != null)
                    {
                        StartCoroutine(Win(winner, BattleWinMode.Normal));
                        yield break;
                    }
                }

                // if it isn't a waiting stack pass this logic
            	// in this case skip can be in the middle round
            	// but instant actor haven't IsWaitingORder;
                if (t == BattleSceneActorType.Creature && !stack.isWaiting)
                    stack.InitializeTurn();

                // A skipTurn attribute, for example from a stun effect, spends all points and ends
                // the turn with no decision.
                if (currentStack.GetEffectiveAttributes().custom.Bool("skipTurn"))
                {
                    currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
                    initiativeLine.Remove(currentActor);
                    currentActor.FinishTurn();
                }
                else
                {
                    // A tutorial phase can set skipPhase to take the turn away from the stack.
                    skipPhase = false;
                    if (this.tutorial != null)
                    {
                        while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.TurnStart))
                            yield return null;
                    }

                    if (skipPhase)
                    {
                        currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
                        initiativeLine.Remove(currentActor);
                        currentActor.FinishTurn();
                    }
                    else
                    {
                        // Every creature looks at its default facing, then every alive creature is
                        // told which stack is about to act.
                        RealignStacks();
                        for (var i = aliveCreatures.Count - 1; i >= 0; --i)
                            aliveCreatures[i].NextCreatureTurn(stack);

                        stack.StartTurn();

                        var creature = stack.creature;
                        // The decision is cleared so nothing from the previous actor carries over.
                        this._decision = BattleDecision.None;
                        creature.SetIdle();

                        // Default bottom bar layout; the wait and defense buttons sit at x 181 and
                        // 270.
                        ui.doubleFrameTransform.localPosition = Vector3.zero;
                        this.ui.waitButton.transform.localPosition = new Vector3(181, 52, ui.waitButton.transform.localPosition.z);
                        this.ui.defenseButton.transform.localPosition = new Vector3(270, 52, ui.defenseButton.transform.localPosition.z);

                        // The first special action goes to button 0 and the rest are cleared. Each
                        // extra action activates the next button and shifts the frame right by 100
                        // and the wait and defense buttons to x 282 and 371.
                        if (creature.specialActions != null && creature.specialActions.Length > 0)
                        {
                            this.ui.specialButton[0].action = creature.specialActions[0];
                            for (var j = 1; j < this.ui.specialButton.Length; j++)
                                this.ui.specialButton[j].action = null;

                            for (var j = 1; j < creature.specialActions.Length; j++)
                            {
                                this.ui.specialButton[j].gameObject.SetActive(true);
                                this.ui.specialButton[j].action = creature.specialActions[j];

                                ui.doubleFrameTransform.localPosition = new Vector3(100, 0, 0);
                                this.ui.waitButton.transform.localPosition = new Vector3(282, 52, ui.waitButton.transform.localPosition.z);
                                this.ui.defenseButton.transform.localPosition = new Vector3(371, 52, ui.defenseButton.transform.localPosition.z);
                            }
                        }
                        else
                        {
                            for (var j = 0; j < this.ui.specialButton.Length; j++)
                                this.ui.specialButton[j].action = null;
                        }

                        for (var j = 0; j < this.ui.specialButton.Length; j++)
                            this.ui.specialButton[j].isSelected = false;
                        ui.rageButton.Unselect();

                        // Every script's OnStartTurn runs for this stack and finishes before the
                        // decision loop.
                        var enumerator = new ScriptRunner2<CreatureStack>(this.scripts, ((x, a) => x.OnStartTurn(a)), currentStack);
                        while (enumerator.MoveNext())
                            yield return enumerator.Current;

                        // Player turn timer

                        if (this.isRaidbossBattle && currentPlayer.side == PlayerSide.Enemy)
                        {
                            // In raid boss battles the timer is hidden by zero scale during enemy
                            // turns.
                            if (playerParticleAnim) playerParticleAnim.Stop();
                            this.battleSceneTimer.transform.localScale = new Vector3(0, 0, this.battleSceneTimer.transform.localScale.z);
                        }

                        // First turn!
                        battleSceneTimer.isPlayer = currentPlayer.side == PlayerSide.Player ? true : false;

                        // Each side's first turn gets the initial turn time plus one second, which
                        // the countdown consumes at once; later turns add the timer's increment to
                        // the remaining time.
                        if (battleSceneTimer.isPlayer)
                        {
                            if (playerFirstTurn)
                            {
                                battleSceneTimer.playerTimer = battleSceneTimer.turnTime.Initial + 1; // + 1 sec cause second will be taken from countdown
                                playerFirstTurn = false;
                            }
                            else
                                battleSceneTimer.playerTimer = battleSceneTimer.Increment(battleSceneTimer.playerTimer);
                        }
                        else if ((this.isRaidbossBattle && currentPlayer.side == PlayerSide.Ally) || (!this.isRaidbossBattle && currentPlayer.side == PlayerSide.Enemy))
                        {
                            // The CPU timer runs for the ally side in raid boss battles and for
                            // the enemy side otherwise.
                            if (enemyFirstTurn)
                            {
                                battleSceneTimer.enemyTimer = battleSceneTimer.turnTime.Initial + 1;  // + 1 sec cause second will be taken from countdown
                                enemyFirstTurn = false;
                            }
                            else
                                battleSceneTimer.enemyTimer = battleSceneTimer.Increment(battleSceneTimer.enemyTimer);
                        }

                        // Change player turn
                        if (currentPlayer != prevPlayer && battleSceneTimer.playerTurn.opacityController.opacity == 1.0f)
                        {
                            // Set up the new turn.
                            battleSceneTimer.enemyTurn.opacity = currentPlayer.side == PlayerSide.Player ? 0.0f : 1.0f;
                            // The player and enemy turn banners swap only when the controlling
                            // player changed and the player banner is fully opaque.
                            battleSceneTimer.playerTurn.opacity = currentPlayer.side == PlayerSide.Player ? 1.0f : 0.0f;

                            prevPlayer = currentPlayer;

                            var enumBehavior = currentPlayer.OnPlayerChange(prevPlayer);
                            if (enumBehavior != null)
                                StartCoroutine(enumBehavior);
                        }

                        // At the end of turn new stack can be instant
                        for (;;)
                        {
                            // Decision loop: the same stack can make several decisions, such as a
                            // partial move followed by an attack, until a decision ends the turn.
                            winner = CheckWinConditions();
                            if (winner != null)
                            {
                                StartCoroutine(Win(winner, BattleWinMode.Normal));
                                yield break;
                            }

                            // A stack that died, for example from retaliation, leaves the loop;
                            // its OnEndTurn hooks still run.
                            if (stack.isDead)
                                break;

                            // The controlling player is read each pass because control of a stack
                            // can change during its turn.
                            currentPlayer = stack.player;

                            // Change player turn above if new player turn start
                            battleSceneTimer.isPlayer = currentPlayer.side == PlayerSide.Player ? true : false;

                            if (currentPlayer != prevPlayer && battleSceneTimer.playerTurn.opacityController.opacity == 1.0f)
                            {
                                // Set up the new turn.
                                battleSceneTimer.enemyTurn.opacity = currentPlayer.side == PlayerSide.Player ? 0.0f : 1.0f;
                                battleSceneTimer.playerTurn.opacity = currentPlayer.side == PlayerSide.Player ? 1.0f : 0.0f;

                                prevPlayer = currentPlayer;

                                var enumBehavior = currentPlayer.OnPlayerChange(prevPlayer);
                                if (enumBehavior != null)
                                    StartCoroutine(enumBehavior);
                            }

                            // actionNumber counts every decision requested in the battle, across
                            // all stacks.
                            actionNumber++;

                            // The movement maps and action states are rebuilt before each decision
                            // so they reflect spent points and moved stacks.
                            this.RecalculateActionMap();

                            if (creature.defaultAction != null)
                                creature.defaultAction.UpdateState();

                            if (creature.specialActions != null)
                            {
                                for (int k = 0; k < creature.specialActions.Length; k++)
                                {
                                    var actionT = creature.specialActions[k];
                                    if (actionT == null)
                                        continue;
                                    actionT.UpdateState();
                                }
                            }
                                
                            YieldInstruction yi;
                            // The bottom bar is enabled for this decision and any instruction from
                            // refreshing special buttons is awaited.
                            EnableBottomButtons(out yi);
                            if (yi != null)
                                yield return yi;

                            // Cleared before input so a state that gives no decision leaves None,
                            // which ProcessDecision treats as "ask again".
                            _decision = BattleDecision.None;

                            skipPhase = false;
                            if (this.tutorial != null)
                            {
                                while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.Decide))
                                    yield return null;
                            }

                            // A berserk stack always decides by AI, even on the user's side.
                            var requireAi = currentStack.GetEffectiveAttributes().custom.Bool("berserk");
                            var state = currentPlayer.GetDecisionState(this, currentStack, requireAi);

                            // _newTurn is set whenever the decision state changes, so the new
                            // state's logic is told it is starting fresh.
                            if (state != currentState)
                            {
                                _newTurn = true;
                                currentState = state;
                            }

                            // A tutorial can skip the input phase, leaving the decision that was
                            // cleared above.
                            if (!skipPhase)
                            {
                                processingPlayerInput = true;

                                // The state's enumerator is stepped by hand rather than as a
                                // coroutine, so immediate commands it yields can run without
                                // ending the decision.
                                var processEnum = ProcessState(state, ref _newTurn);
                                while (processEnum.MoveNext())
                                {
                                    var r = processEnum.Current;
                                    // A BattleImmediateCommand first goes to the player's hook,
                                    // then to ProcessCommand; any other value is yielded to Unity
                                    // unchanged.
                                    if ((r != null) && (r is BattleImmediateCommand))
                                    {
                                        var cmd = (BattleImmediateCommand)r;
                                        var commandEnum = currentPlayer.OnBeforeProcessCommand(this, state, cmd);
                                        if (commandEnum != null)
                                        {
                                            while (commandEnum.MoveNext())
                                                yield return commandEnum.Current;
                                        }

                                        commandEnum = ProcessCommand((BattleImmediateCommand)r);
                                        if (commandEnum != null)
                                        {
                                            while (commandEnum.MoveNext())
                                                yield return commandEnum.Current;
                                        }
                                    }
                                    else
                                    {
                                        yield return r;
                                    }
                                }

                                processingPlayerInput = false;
                            }

                            skipPhase = false;
                            if (this.tutorial != null)
                            {
                                while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.Decided))
                                    yield return null;
                            }

                            // Both flags are reset before the player's hook, which can also
                            // rewrite the decision by reference.
                            this._logicEndTurn = false;
                            this._logicEndBattle = false;
                            {
								var en = currentPlayer.OnBeforeProcessDecision(this, state, ref _decision);
								if (en != null)
								{
									while (en.MoveNext())
										yield return en.Current;
								}
							}

                            var process = ProcessDecision();
                            while (process.MoveNext())
                                yield return process.Current;

                            if (this.tutorial != null)
                            {
                                while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.ActionEnd))
                                    yield return null;
                            }

                            // Ending the battle stops Logic at once; Win, started elsewhere,
                            // finishes the scene.
                            if (_logicEndBattle)
                                yield break;

                            // An ended turn leaves the decision loop; otherwise the same stack is
                            // asked again.
                            if (_logicEndTurn)
                                break;

                            // A stack that gained skipTurn during its decision, for example from
                            // its own action, loses the rest of its turn.
                            if (currentStack.skipTurn || currentStack.GetEffectiveAttributes().custom.Bool("skipTurn"))
                            {
                                currentStack.actionPointsSpent = currentStack.GetEffectiveAttributes().effectiveSpeed;
                                initiativeLine.Remove(currentActor);
                                currentActor.FinishTurn();
                                break;
                            }
                        }

                        // Every script's OnEndTurn runs for this stack once the decision loop
                        // ends.
                        enumerator = new ScriptRunner2<CreatureStack>(this.scripts, ((x, a) => x.OnEndTurn(a)), currentStack);
                        while (enumerator.MoveNext())
                            yield return enumerator.Current;
                    }
                }

                // The TurnEnd tutorial phase runs for every actor, skipped or not.
                if (this.tutorial != null)
                {
                    while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.TurnEnd))
                        yield return null;
                }

                // update effects if needed
                if (t == BattleSceneActorType.Creature && currentStack.hasFinishedTurn && stack.effects != null && stack.effects.Count > 0)
                {
                	// After a creature finishes its turn, effects not marked activateBeforeTurn
                	// run here with the same steps as before the turn. The finally resets the time
                	// scale.
                	try 
                    {
                        if (this.ui.speedButton.isSelected)
                            Time.timeScale = 2;

                        bool isDirty = false;

                        var aniSequence = AnimationSequence.Acquire();

						this._utilityEffectList.AddRange(currentStack.effects);

						for (var i = 0; i < this._utilityEffectList.Count; ++i)
						{
							var eff = this._utilityEffectList[i];

							// Effects that already ran before the turn are skipped, so each effect
							// runs in at most one of the two windows.
							if (eff.activateBeforeTurn)
								continue;

							isDirty = true;

							{
								var en = eff.OnBeforeNewTurn(aniSequence);
								if (en != null)
								{
									while (en.MoveNext())
										yield return en.Current;
								}
							}

							while (!aniSequence.CheckFinished())
								yield return null;

							eff.FillCookies(_utilityEffectCookieList);
							
							for (int k = 0; k < this._utilityEffectCookieList.Count; ++k)
							{
								var cookie = this._utilityEffectCookieList[k];
								if (cookie.effect == null)
									continue;

								// The roundProcessed check still stops a cookie from advancing
								// twice in one round.
								if (cookie.roundProcessed == currentRound)
									continue;

								cookie.roundProcessed = currentRound;
								cookie.OnNewTurn();

								if (cookie.IsOver())
								{
									eff.RemoveCookie(cookie);
									
									if (!eff.isActive && eff.target.effects != null)
										eff.target.effects.Remove(eff);
								}
							}

							this._utilityEffectCookieList.Clear();

							if (eff.isActive)
							{
								var en = eff.OnNewTurn(aniSequence);
								if (en != null)
								{
									while (en.MoveNext())
									   yield return en.Current;
								}

								while (!aniSequence.CheckFinished())
									yield return null;
							}
						}

                        this._utilityEffectList.Clear();

                        if (isDirty)
                            currentStack.RefreshEffectIndication();

                        while (!aniSequence.CheckFinished())
                            yield return null;

                        aniSequence.Release();
						aniSequence = null;
                    }
					finally
					{
	                    Time.timeScale = 1f;
	                }
                }
            }

            // The RoundEnd tutorial phase runs once every actor has played; the outer loop then
            // starts the next round.
            if (this.tutorial != null)
            {
                while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.RoundEnd))
                    yield return null;
            }
        }
    }

	/// <summary>
	/// Handles commands yielded during input. Mana adds intValue runes to the current player and
	/// marks the command complete. Other command types do nothing.
	/// </summary>
	private System.Collections.IEnumerator ProcessCommand(BattleImmediateCommand command)
	{
		if (command.type == BattleImmediateCommandType.Mana)
		{
			var an = AnimationSequence.Acquire();
			this.currentPlayer.AddRunes(command.intValue, true, an);
			command.Complete(true);
			// When the rune animation is still running, the returned enumerator waits and then
			// releases the sequence; otherwise it is released here and null is returned.
			if (!an.CheckFinished())
				return Utilities.WaitForAnimationAndRelease(an);

			an.Release();
		}

		return null;
	}

    /// <summary>
    /// These adders queue work for the next ProcessActionQueue drain, which runs at the end of the
    /// current decision.
    /// </summary>
    public void AddMoveStackAction(CreatureStack stack, FieldTile target, bool useAP, bool checkCanMove)
    {
        _actionQueue.Add(new ActionData() { logic = ActionMoveStack(stack, target, useAP, checkCanMove) });
    }

    public void AddDefenseStanceAction(CreatureStack stack, bool force)
    {
        _actionQueue.Add(new ActionData() { logic = ActionDefenseStance(stack, force) });
    }

    public void AddRetaliateAction(CreatureStack stack, bool checkConsumed)
    {
        _actionQueue.Add(new ActionData() { logic = ActionRetaliate(stack, checkConsumed) });
    }

    public void AddCreatureAction()
    {
        _actionQueue.Add(new ActionData() { logic = ActionCreatureAction() });
    }

    public void AddAnimateTileActionsAction(CreatureStack stack)
    {
        _actionQueue.Add(new ActionData() { logic = ActionAnimateTileActionsAction(stack) });
    }

	
    /// <summary>
    /// Every living stack looks at its default facing.
    /// </summary>
    public void RealignStacks()
    {
		for (var i = this.totalCreatures.Count - 1; i >= 0; --i)
        {
            var c = this.totalCreatures[i];
            if (c != null && !c.isDead)
                c.creature.LookDefault();
        }
    }

    /// <summary>
    /// Deals 10000 raw damage with a 100% critical chance to the first living CPU stack until the
    /// CPU army is empty. The loop depends on dead stacks leaving aliveArmy.
    /// </summary>
    private System.Collections.IEnumerator KillAll()
    {
        if (this.ui.speedButton.isSelected)
            Time.timeScale = 2;

        RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.Performance);

        yield return null;

        var s = AnimationSequence.Acquire();

        // Hits are repeated because one hit may not kill a large stack; all animations go into one
        // sequence and are awaited at the end.
        while(this.cpuPlayer.aliveArmy.Count > 0)
        {
            var c = this.cpuPlayer.aliveArmy[0];
            
            var ad = new ActionDamage();
			ad.minValue = 10000;
			ad.maxValue = 10000;
			ad.criticalPercent = 100;
			ad.type = ActionDamageType.Raw;

            c.TakeActionDamage(null, null, ad, 1f, s);
        }

        while (!s.CheckFinished())
            yield return null;

        s.Release();

        Time.timeScale = 1f;
        RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DeviceLimit);
    }

    /// <summary>
    /// Same as KillAll but for one stack, looping until it is dead.
    /// </summary>
    private System.Collections.IEnumerator Kill(CreatureStack stack)
    {
        if (this.ui.speedButton.isSelected)
            Time.timeScale = 2;

        RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.Performance);

        yield return null;

        var s = AnimationSequence.Acquire();

        while (!stack.isDead)
        {
            var ad = new ActionDamage();
			ad.minValue = 10000;
			ad.maxValue = 10000;
			ad.criticalPercent = 100;
			ad.type = ActionDamageType.Raw;

            stack.TakeActionDamage(null, null, ad, 1f, s);
        }

        while (!s.CheckFinished())
            yield return null;

        s.Release();

        Time.timeScale = 1f;
        RalteNex.PlatformConfiguration.current.SetFps(RalteNex.PlatformConfigurationFps.DeviceLimit);
    }

    /// <summary>
    /// Counts living stacks by their starting owner. Stacks of the user and duel players form one
    /// side, CPU stacks the other, and neutral stacks are not counted. A stack under another
    /// player's control therefore still counts for its original owner.
    /// </summary>
    private BattlePlayerBase CheckWinConditions()
    {
        var count1 = 0;
        var count2 = 0;

        var isPlayerStackAlive = false;

        for (var i = 0; i < totalCreatures.Count; i++)
        {
            if (!totalCreatures[i] || totalCreatures[i].isDead)
                continue;

			// In raid boss battles, duel player stacks count for the user's side, but only the
			// user's own stacks count as a survivor.
			if (totalCreatures[i].startPlayer == this.userPlayer || totalCreatures[i].startPlayer == this.duelPlayer)
			{
				if (this.isRaidbossBattle)
				{
					if (totalCreatures[i].startPlayer == this.userPlayer)
						isPlayerStackAlive = true;
				}
					
				++count1;
			}
			else if (totalCreatures[i].startPlayer == this.cpuPlayer)
				++count2;
        }

        // Once the user has no stack left in a raid boss battle, the exit button asks to escape,
        // which surrenders the battle. This is applied on every check, including each frame from
        // UpdateRunes.
        if (this.isRaidbossBattle && isPlayerStackAlive == false)
        {
            this.ui.exitButton.Tap = (b) =>
            {
                var popup = PromptPopup.Create(20, Localization.GetMessage("Popups.EscapeBattlePrompt"));
                popup.onResult = (p) => {
                    if (p.result == PromptPopupResult.Yes)
                        StartCoroutine(EscapeBattle());
                };
            };
        }

        // No user or duel stack left means the CPU player wins; this is checked first, so a board
        // with no stacks at all is a CPU win.
        if (count1 == 0)
            return this.cpuPlayer;

        if (count2 == 0)
            return this.userPlayer;

        return null;
    }

    /// <summary>
    /// Ends the battle for the given winner, or for none. It records the end time, lets players
    /// react, settles the static BattleResult and grants rewards. It notifies the world map and
    /// scripts, then either returns to the previous scene or shows the end popup.
    /// </summary>
    private System.Collections.IEnumerator Win(BattlePlayerBase player, BattleWinMode mode)
    {
        _battleEndTime = Time.unscaledTime;

        {
	        // A null entry in players is logged and skipped, and each player's OnBeforeWin is
	        // awaited in turn.
	        for (var i = 0; i < this.players.Count; ++i)
	        {
	            var p = this.players[i];
	            if (!p)
	            {
	                Debug.LogError("Empty player in battle!");
	                continue;
	            }

				var en = p.OnBeforeWin(this, player, mode);
				if (en != null)
				{
					while (en.MoveNext())
						yield return en.Current;
				}
	        }
        }

        // BattleResult is static, so it is reset before this battle's results are written.
        BattleResult.Reset();

        // Only a winner on the Player side counts as a win; a null winner, as from EndBattle, is a
        // loss.
        var win = player && player.side == PlayerSide.Player;
        BattleResult.win = win;
        BattleResult.winMode = mode;

        // Scripts can configure the result; the configuration's or zero defaults apply only when
        // no script did.
        var sceneScriptEnumerator = new ScriptRunner(this.scripts, (x => x.DoConfigureBattleResult()));
        while (sceneScriptEnumerator.MoveNext())
            yield return sceneScriptEnumerator.Current;

        if (!BattleResult.isConfigured)
            this.ConfigureBattleResultDefault();

        // Gold is scaled when AI battle was switched on before aiBattleMinRound. For example, with
        // minimum round 3, activation in round 1 and factor 0.5, goldPlus 200 becomes 100.
        var i1 = this.aiBattleActivatedRound;
        if (i1 != null && i1.Value < Player.current.cache.vars.aiBattleMinRound)
        {
            var aiBattleGoldFactor = Player.current.cache.vars.aiBattleGoldFactor;
            BattleResult.goldPlus = Mathf.RoundToInt(BattleResult.goldPlus * aiBattleGoldFactor);
            BattleResult.goldMinus = Mathf.RoundToInt(BattleResult.goldMinus * aiBattleGoldFactor);
        }

        // goldMinus is capped at the non-negative goldPlus: goldPlus 100 and goldMinus 150 give
        // goldMinus 100, and a negative goldPlus caps it at 0.
        var minus = Mathf.Max(0, BattleResult.goldPlus);
        BattleResult.goldMinus = Mathf.Min(minus, BattleResult.goldMinus);
		
        // XP goes through the level-band scaling before it is granted.
        BattleResult.xp = RecalculateBattleResultXP(BattleResult.xp);
		
        // Gold, XP and item resources go to the player before the world map and scripts are
        // notified.
        Player.current.AddGold(BattleResult.gold);
        Player.current.AddXP(BattleResult.xp);
        if (BattleResult.itemResources != null)
        {
            for (var i = 0; i < BattleResult.itemResources.Count; ++i)
                Player.current.AddItemResource(BattleResult.itemResources[i]);
        }

        // A win sends only the win flag, finish time and id. A loss adds the final gold and round,
        // replacing the provisional record Launch sent under the same id.
        if (!String.IsNullOrEmpty(nodeName) && !String.IsNullOrEmpty(eventName))
		{
			var notificationNodeName = nodeName;
			var notificationEventName = eventName;
			var notificationPackage = win ? (JObject)new JObject()
				{
					{ "win", true },
					{ "finishedOn", DateTime.UtcNow },
					{ "id", this._randomNotificationId },
				}
				: new JObject()
				{
					{ "win", false },
					{ "finishedOn", DateTime.UtcNow },
					{ "gold", BattleResult.gold },
					{ "round", this.currentRound },
					{ "id", this._randomNotificationId },
				};
			BravelandOnline.WorldMap.NotifyEvent(notificationNodeName, notificationEventName, notificationPackage);
		}

		// Every script's DoWin or DoLose is awaited, then each player's OnWin.
		sceneScriptEnumerator = win ? new ScriptRunner(this.scripts, (x => x.DoWin())) : new ScriptRunner(this.scripts, (x => x.DoLose()));
        while (sceneScriptEnumerator.MoveNext())
            yield return sceneScriptEnumerator.Current;

        // Unlike the OnBeforeWin loop, null players are not skipped here.
        for (var i = 0; i < this.players.Count; ++i)
        {
            var p = this.players[i];

			var en = p.OnWin(this, player);
			if (en != null)
			{
				while (en.MoveNext())
					yield return en.Current;
			}
        }

        if (this.configuration != null)
            this.configuration.BattleEnd(this, player && player.side == PlayerSide.Player);

        BravelandOnline.Core.Player.current.ReportBattleFinish(this);

        if (this.tutorial != null)
        {
            while (this.tutorial.ProcessPhase(this, BattleTutorialPhase.BattleEnd))
                yield return null;
        }

        // With hideWinPopup set, scripts' DoReturnToWorldMap runs and the previous scene loads
        // with no end popup.
        if (this.hideWinPopup)
        {
            sceneScriptEnumerator = new ScriptRunner(this.scripts, (x => x.DoReturnToWorldMap()));
            while (sceneScriptEnumerator.MoveNext())
                yield return sceneScriptEnumerator.Current;

            LoadPreviousScene();
            yield break;
        }

        // A popup prototype set on the static result takes priority over the scene's own.
        var prototype = BattleResult.battleEndPopupPrototype;
        if (!prototype)
            prototype = this.winPopup;

        var wp = (BattleEndPopup)Popup.Spawn(prototype);
        wp.isPvpBattle = BattleResult.isPvpBattle;

        wp.noHealing = this.hideHealing;

        // OK runs scripts' DoReturnToWorldMap. If the first step already yields something, the
        // rest runs in a coroutine before leaving; otherwise the scene loads at once.
        wp.OK = () => {
            var sceneScriptEnumerator2 = new ScriptRunner(this.scripts, (x => x.DoReturnToWorldMap()));
            if (sceneScriptEnumerator2.MoveNext())
            {
                StartCoroutine(WaitAndExitCoroutine(sceneScriptEnumerator2));
                return;
            }

            LoadPreviousScene();
        };

        wp.gameObject.SetActive(true);
    }

    /// <summary>
    /// Lets the configuration fill the result and falls back to zero gold and XP when it does not
    /// mark the result configured.
    /// </summary>
    public void ConfigureBattleResultDefault()
    {
        if (this.configuration != null)
            this.configuration.ConfigureBattleResult(this);

        if (!BattleResult.isConfigured)
        {
            BattleResult.isConfigured = true;
            BattleResult.goldPlus = 0;
            BattleResult.goldMinus = 0;
            BattleResult.xp = 0;
        }
    }

    /// <summary>
    /// Sums positive gold across rewards; zero or negative amounts are ignored.
    /// </summary>
    public int GetRewardGold()
    {
        if (this._rewards == null)
            return 0;

        var res = 0;
        for (var i = 0; i < this._rewards.Count; ++i)
        {
            if (this._rewards[i].gold > 0)
                res += this._rewards[i].gold;
        }

        return res;
    }

    /// <summary>
    /// Collects the item resources that have a non-empty id; it returns null rather than an empty
    /// list when there are none.
    /// </summary>
    public List<ItemResource> GetRewardItemResources()
    {
        if (this._rewards == null)
            return null;

        // A first counting pass sizes the list exactly.
        var count = 0;
        for (var i = 0; i < this._rewards.Count; ++i)
        {
            if (!String.IsNullOrEmpty(this._rewards[i].itemResource.id))
                ++count;
        }

        if (count == 0)
            return null;

        List<ItemResource> res = null;
        for (var i = 0; i < this._rewards.Count; ++i)
        {
            if (!String.IsNullOrEmpty(this._rewards[i].itemResource.id))
            {
                if (res == null)
                    res = new List<ItemResource>(count);

                res.Add(this._rewards[i].itemResource);
            }
        }
        
        return res;
    }

	/// <summary>
	/// Drains each runner in turn and then loads the previous scene. A runner that was already
	/// advanced, like the one from the end popup, first yields the instruction it holds.
	/// </summary>
	private System.Collections.IEnumerator WaitAndExitCoroutine(params ScriptRunner[] wait)
    {
        if (wait != null)
        {
            for (var i = 0; i < wait.Length; ++i)
            {
                // A runner with no current instruction is advanced once; if it has nothing left it
                // is skipped.
                if (wait[i].Current == null && !wait[i].MoveNext())
                    continue;

                do
                {
                    yield return wait[i].Current;
                }
                while (wait[i].MoveNext());
            }
        }

        LoadPreviousScene();
    }

    /// <summary>
    /// sceneToReturn takes priority over the static previousScene; with both empty the battle scene
    /// stays loaded.
    /// </summary>
    public void LoadPreviousScene()
    {
        if (!String.IsNullOrEmpty(this.sceneToReturn))
            Loader.LoadLevel(this.sceneToReturn);
        else if (!String.IsNullOrEmpty(previousScene))
            Loader.LoadLevel(previousScene);
    }

    /// <summary>
    /// Remaining movement is effective speed minus points already spent, floored at 0. For example,
    /// speed 4 with 1 spent gives 3, and both maps are rebuilt for that budget.
    /// </summary>
    public void RecalculateActionMap()
    {
        var stack = this.currentStack;
		var maxPointsSpendActions = stack.GetEffectiveAttributes().effectiveSpeed;
		var pointsLeft = Mathf.Max (maxPointsSpendActions - stack.actionPointsSpent, 0);
        
        // build normal map
        CalculateActionMap(pointsLeft);

        // build other map
        CalculateActionMapOther(pointsLeft);
    }

    /// <summary>
    /// Shows the duel player's runes, or the CPU player's when there is no duel player, every frame
    /// until a winner exists.
    /// </summary>
    private System.Collections.IEnumerator UpdateRunes()
    {
        while (CheckWinConditions() == null)
        {
            this.ui.duelEnemyTextMana.text = (duelPlayer != null) ? duelPlayer.runes.ToString() : cpuPlayer.runes.ToString();
            yield return null;
        }
    }

    /// <summary>
    /// Builds the wider movement map that TrimPath uses. Step counts spread over the whole field,
    /// not only within the budget, and tile types stay None. The current stack's tile is the start
    /// with value 0.
    /// </summary>
    private void CalculateActionMapOther(int pointsLeft)
    {
        var startX = currentStack.tile.tileX;
        var startY = currentStack.tile.tileY;

        var tileMap = mapOther;
        
        for (var i1 = 0; i1 < mapWidth; ++i1)
        {
            for (var j = 0; j < mapHeight; ++j)
            {
                tileMap[i1, j].type = BattleTileType.None;
                tileMap[i1, j].hint = false;
                tileMap[i1, j].marked = false;
                tileMap[i1, j].value = -1;
            }
        }

        // The shared Utilities.BreadthQueue is cleared first because CalculateActionMap uses the
        // same queue.
        tileMap[startX, startY].marked = true;
        tileMap[startX, startY].value = 0;
        tileMap[startX, startY].type = BattleTileType.Self;
        Utilities.BreadthQueue.Clear();
        Utilities.BreadthQueue.Enqueue(new IntVector2(startX, startY));

        while(Utilities.BreadthQueue.Count > 0)
        {
            var current = Utilities.BreadthQueue.Dequeue();
            var val = tileMap[current.x, current.y].value + 1;
            
            foreach (var dir in Utilities.Directions)
            {
                var pos = current + dir;
                var fieldTile = field.GetTileAtIndex(pos);
                // A tile is marked on first sight, even when impassable, so it is never looked at
                // again.
                if (fieldTile == null || tileMap[pos.x, pos.y].marked)
                    continue;

                tileMap[pos.x, pos.y].marked = true;

                // Impassable tiles keep value -1 and are not expanded.
                if (!currentStack.creature.CanPassThroughTile(fieldTile))
                    continue;

                // Exactly at the budget, only a tile free for the creature gets a value and is
                // expanded. For example, with pointsLeft 3, an occupied tile at distance 3 stays
                // -1, and routes through it are not followed.
                if (val != pointsLeft || (val == pointsLeft && field.GetTileAtIndex(pos).IsFreeForCreature(currentStack.creature)))
                {
                    tileMap[pos.x, pos.y].value = val;
                    Utilities.BreadthQueue.Enqueue(pos);
                }
            }
        }
    }

    /// <summary>
    /// Builds the action map: step counts from the current stack's tile and a type for each tile.
    /// The start is Self; free tiles under the budget are Move, free tiles exactly at the budget
    /// are MoveLast, and activatable tiles in range get spike types. Tiles beyond the budget still
    /// get a value but keep type None.
    /// </summary>
    private void CalculateActionMap(int pointsLeft)
    {
        var startX = currentStack.tile.tileX;
        var startY = currentStack.tile.tileY;
        var tileMap = this.map;

        for (var i = 0; i < this.mapWidth; ++i)
        {
            for (var j = 0; j < this.mapHeight; ++j)
            {
                tileMap[i, j].type = BattleTileType.None;
                tileMap[i, j].hint = false;
                tileMap[i, j].marked = false;
                tileMap[i, j].value = -1;
            }
        }

        tileMap[startX, startY].marked = true;
        tileMap[startX, startY].value = 0;
        tileMap[startX, startY].type = BattleTileType.Self;
        Utilities.BreadthQueue.Clear();
        Utilities.BreadthQueue.Enqueue(new IntVector2(startX, startY));

        while (Utilities.BreadthQueue.Count > 0)
        {
            var current = Utilities.BreadthQueue.Dequeue();
            var val = tileMap[current.x, current.y].value + 1;

            foreach (var dir in Utilities.Directions)
            {
                var pos = current + dir;
                var fieldTile = field.GetTileAtIndex(pos);
                if (fieldTile == null || tileMap[pos.x, pos.y].marked)
                    continue;

                // A tile is marked when first seen, so the first and shortest route sets its value
                // and type.
                tileMap[pos.x, pos.y].marked = true;

                var passThrough = currentStack.creature.CanPassThroughTile(fieldTile);

                var issp = false;

                // Only tiles within the budget are checked for activatables, and the first
                // qualifying one decides the tile's type.
                if (val <= pointsLeft)
                {
                    for (int i = 0; i < fieldTile.placeables.Count; ++i)
                    {
                        var spike = fieldTile.placeables[i] as Activatable;
                        if (spike != null)
                        {
                            // A passable activatable only counts when it is marked as a target and
                            // the creature can pass the tile; non-passable ones always count.
                            if (spike.isPassable && (!spike.markAsTarget || !passThrough))
                                continue;

                            issp = true;
                            // Ice trap tiles seen on the user's turn show as a damage attack when
                            // the stack still has steps left after reaching them, and as plain
                            // damage at exactly the budget; other activatables show as passable or
                            // non-passable spikes.
                            if (fieldTile.placeables[i].name.Contains("IceTrap") && currentPlayer.side == PlayerSide.Player)
                                tileMap[pos.x, pos.y].type = val < pointsLeft ? BattleTileType.SpikeDamageAttack : val == pointsLeft ? BattleTileType.SpikeDamage : BattleTileType.SpikeDamageOutOfMove;
                            else
                                tileMap[pos.x, pos.y].type = spike.isPassable ? BattleTileType.SpikePassable : BattleTileType.SpikeNonPassable;
                            break;
                        }   
                    }   
                }

                // Impassable tiles keep value -1 and are not expanded, though a spike type set
                // above stays.
                if (!passThrough)
                    continue;

                tileMap[pos.x, pos.y].value = val;
                // A spike tile never becomes Move or MoveLast, and an occupied tile keeps type
                // None while still carrying a value and being expanded.
                if (!issp && fieldTile.IsFreeFor(currentStack))
                {
                    if (val < pointsLeft)
                        tileMap[pos.x, pos.y].type = BattleTileType.Move;
                    else if (val == pointsLeft)
                        tileMap[pos.x, pos.y].type = BattleTileType.MoveLast;
                }
    
                Utilities.BreadthQueue.Enqueue(pos);
            }
        }
    }

    /// <summary>
    /// Rebuilds a stack's effects from every player's effects, the creature's features and the
    /// scene scripts, keeping the same amount of missing health.
    /// </summary>
    private void InitializeCreature(CreatureStack stack)
    {
		// damage is hit points minus maximum before effects change the maximum, so it is zero or
		// negative for a wounded stack.
		var damage = stack.hitPoints - stack.GetEffectiveAttributes().maxHitPoints;

        if (stack.effects == null)
            stack.effects = new List<CreatureStackEffect>(3);

        // Every player may add effects, not only the stack's owner.
        for (var i = 0; i < this.players.Count; ++i)
            this.players[i].AddCreatureEffects(stack);

        var creatureFeatures = stack.creature.GetComponentsInChildren<CreatureFeature>();
        for (var i = 0; i < creatureFeatures.Length; ++i)
        {
            ICreatureStackEffectBuilder cf = creatureFeatures[i];
            if (!cf.CanAffect(stack))
                continue;

            stack.AddEffectToList(cf.CreateEffect());
        }

        // Scripts get to adjust each stack after features are applied.
        BattleScene.ScriptRunner.Run(this.scripts, ((s, arg) => { s.InitializeCreatureStack(arg); }), stack);

		// Marked dirty so the next effective-attribute read includes the new effects.
		stack.SetAttributesDirty();

		// Keeps the same missing amount against the new maximum, with at least 1 hit point. For
		// example, hit points 30 of 40 give damage -10; if effects raise the maximum to 50, hit
		// points become 40.
		stack.hitPoints = Mathf.Max(1, damage + stack.GetEffectiveAttributes().maxHitPoints);

        // Stacks created while indication is hidden are hidden as well.
        if (!this._indicationVisible)
            stack.HideIndication();

		stack.RefreshEffectIndication();
    }

    /// <summary>
    /// Runs the state's logic as a Unity coroutine; yielding the returned Coroutine waits for the
    /// state to finish. newTurn is always false here.
    /// </summary>
    private Coroutine ProcessState(BattleStateBase state)
    {
		state.scene = this;
        return StartCoroutine(state.Logic(false));
    }

    /// <summary>
    /// Returns the state's raw enumerator so Logic can step it by hand; the newTurn flag is passed
    /// in and cleared, so only the first run after a state change sees true.
    /// </summary>
    private System.Collections.IEnumerator ProcessState(BattleStateBase state, ref bool newTurn)
    {
		state.scene = this;
		var nt = newTurn;
        newTurn = false;
        return state.Logic(nt);
    }

    /// <summary>
    /// The side that is not current wins. If the current player is neither the user nor the CPU
    /// player, no winner is declared.
    /// </summary>
    private void Exit(BattleWinMode mode)
    {
        if (currentPlayer == userPlayer)
            StartCoroutine(Win(cpuPlayer, mode));
        else if (currentPlayer == cpuPlayer)
            StartCoroutine(Win(userPlayer, mode));
    }

    /// <summary>
    /// The user player's hook sees an Exit decision first, then the CPU player wins by surrender.
    /// Changes the hook makes to the local decision are not used afterwards.
    /// </summary>
    private System.Collections.IEnumerator EscapeBattle()
    {
		var decision = BattleDecision.Exit;
        var en = userPlayer.OnBeforeProcessDecision(this, null, ref decision);
		if (en != null)
		{
			while (en.MoveNext())
				yield return en.Current;
		}

        StartCoroutine(Win(cpuPlayer, BattleWinMode.Surrender));
		yield break;
    }

    /// <summary>
    /// Drives a player's StartNewTurn, which may be null, as its own coroutine.
    /// </summary>
    private System.Collections.IEnumerator PlayerNewTurn(BattlePlayerBase battlePlayer)
    {
		var en = battlePlayer.StartNewTurn();
        if (en != null)
        {
            while (en.MoveNext())
                yield return en.Current;
        }
    }

    private void OnButtonSettingsTap()
    {
        Popup.Spawn(this.settingsPopupPrototype);
    }

    /// <summary>
    /// Reports per-round stats only for PvP configurations with a script and a user player. Dropped
    /// mana is the sum of refillMana, and diamonds spent are the start diamonds minus the current
    /// balance.
    /// </summary>
    public void SendBattleStats()
    {
        var pvp = this.configuration as BravelandOnline.PvpBattleConfiguration;
        if (pvp != null && pvp.script != null && userPlayer != null)
        {
            // Worked case: refill entries 2, 3 and 1 give 6 dropped mana.
            int droppedMana = 0;
            var refillMana = userPlayer.refillMana;
            if (refillMana != null)
            {
	            for (var i = 0; i < refillMana.Count; ++i)
	            {
	                droppedMana += refillMana[i];
	            }
	        }

            float retreatFreezeFactor = 0;
            if (cpuPlayer)
            {
                // The retreat factor is the CPU army's dead leadership over its full leadership,
                // or 0 when the full value is near zero. For example, 50 dead out of 200 gives
                // 0.25.
                var total = BravelandOnline.BattleConfiguration.CalcFullLeadership(cpuPlayer.totalArmy);
                retreatFreezeFactor = Mathf.Abs(total) > Mathf.Epsilon ? BravelandOnline.BattleConfiguration.CalcDeadLeadership(cpuPlayer.totalArmy) / total : 0.0f;
            }
            pvp.ReportStats(pvp.script.kills, userPlayer.consumedRunes, userPlayer.startDiamonds - Player.current.diamonds, currentRound, droppedMana, retreatFreezeFactor);
        }
    }

	/// <summary>
	/// Set once the opening zoom starts in Logic.
	/// </summary>
	public bool zoomIn { get; private set; }

	/// <summary>
	/// Counts decisions requested this battle, reset when Logic starts.
	/// </summary>
	public int actionNumber { get; private set; }

	/// <summary>
	/// Raised at the start of every round; 0 before the first round, when Launch sends its start
	/// notification.
	/// </summary>
	public int currentRound { get; private set; }

	public int spellsAppliedEnemy { get; set; }

	public int spellsAppliedAlly { get; set; }

	public string sceneToReturn { get; set; }

	public bool hideHealing { get; set; }

	public bool hideWinPopup { get; set; }

	public bool showEncountered { get; set; }

	public bool isRaidbossBattle { get; set; }

	/// <summary>
	/// The retaliation playing right now, or null outside ActionRetaliate.
	/// </summary>
	public ActionBase retaliation { get; private set; }

	public IRandom random { get; set; }

	public bool aiBattleAllowed { get; private set; }

	/// <summary>
	/// Round of the first AI battle activation, or null if AI battle was never switched on.
	/// </summary>
	public int? aiBattleActivatedRound { get; private set; }

	public bool aiBattleActivated { get; private set; }

	/// <summary>
	/// True only when a configuration exists and disables tasks.
	/// </summary>
	public bool disableTasks
	{
		get { return this.configuration != null && this.configuration.disableTasks; }
	}

    /// <summary>
    /// Not serialized: Launch expects the players to be in this list when it runs.
    /// </summary>
    [NonSerialized]
    internal readonly List<BattlePlayerBase> players = new List<BattlePlayerBase>(4);

	/// <summary>
	/// Its actionAnimation is cleared for creatures that hide wait and defend, and restored after
	/// each defense.
	/// </summary>
	public Spell defenseSpell;

    public Popup settingsPopupPrototype;
    public UnityEngine.GameObject damageIndicatorPrototype;
	public UnityEngine.GameObject criticalDamageIndicatorPrototype;
    public UnityEngine.GameObject healingIndicatorPrototype;
    public UnityEngine.GameObject missIndicatorPrototype;
    public UnityEngine.GameObject evasionIndicatorPrototype;
    public UnityEngine.GameObject creatureStackIndicationPrototype;

    public AnimationBase waitAnimation;
	public AnimationBase onNewTurnAnimation;
    public CreatureCountAnimation creatureCountAnimationPrototype;
    public CreatureHitAnimation creatureHitAnimationPrototype;
    public AnimationBase itemResourceAnimationPrototype;

    public BattleEndPopup winPopup;

    public UnitInfoShortPopup unitInfoPopupPrototype;
    public UnitInfoFullPopup unitInfoFullPopupPrototype;
    public InfoPopup infoPopupPrototype;

    public Chat chatPrototype;
    public BattleTutorialMessage tutorialMessagePrototype;
    public BattleTutorialMessageArrow tutorialMessageArrowPrototype;
    public BattleTutorialMessageCorner tutorialMessageWaitPrototype;
    public BattleTutorialMessageCorner tutorialMessageCenterPrototype;
    
    public BravelandOnline.BattleSceneUI ui;
    public BattleSceneTimer battleSceneTimer;

    public PPSpriteBundle uiSpriteBundle;
    public PPSpriteBundle abilitiesSpriteBundle;

    public PPSpriteBundle[] preloadSpriteBundles;

    public string[] preloadSounds;

	/// <summary>
	/// Handles requested in Launch and released in reverse order by DoDestroy.
	/// </summary>
	private List<PPSound> _preloadedSounds;

    public GameObject help;

    public LeagueAnimation leagueAnimationPrototype;

    public BattleHeroBubble battleHeroBubblePrototype;

    public ParticleAnimation playerParticle;
    /// <summary>
    /// Stopped on raid boss enemy turns; null is tolerated.
    /// </summary>
    [NonSerialized]
    public ParticleAnimation playerParticleAnim;

    [NonSerialized]
    internal Field field;
    [NonSerialized]
    public BravelandOnline.BattleLog log;

	[NonSerialized]
	public BattleTutorial tutorial;
	[NonSerialized]
	public BattlePlayerBase userPlayer;
	[NonSerialized]
	public BattlePlayerBase cpuPlayer;
	[NonSerialized]
	public BattlePlayerBase duelPlayer;
	[NonSerialized]
	public BattlePlayerBase neutralPlayer;
	[NonSerialized]
    internal Transform placeables;
    [NonSerialized]
    internal BattleSceneScriptBase[] scripts;

    /// <summary>
    /// Movement maps built by RecalculateActionMap each decision, sized in Launch. map carries
    /// types for display; mapOther carries step counts beyond the movement budget.
    /// </summary>
    [NonSerialized]
    internal BattleTile[,] map;
    [NonSerialized]
    internal BattleTile[,] mapOther;
    [NonSerialized]
    internal int mapWidth;
    [NonSerialized]
    internal int mapHeight;
    [NonSerialized]
    internal PPTouchLayer touchLayer;
    /// <summary>
    /// The actor being played, the stack it acts with and the controlling player. Queued move and
    /// defense actions swap all three and restore them afterwards.
    /// </summary>
    [NonSerialized]
	internal IBattleSceneActor currentActor;

	[NonSerialized]
    internal CreatureStack currentStack;

    [NonSerialized]
    public BattlePlayerBase currentPlayer;

    /// <summary>
    /// Pool of scratch grids for GetDistance; each holds its own queue.
    /// </summary>
    private Stack<UtilityMap> _utilityMaps = new Stack<UtilityMap>();

    /// <summary>
    /// Starts visible, but Launch hides indication and Logic shows it again after the opening
    /// pause.
    /// </summary>
    private bool _indicationVisible = true;

    [NonSerialized]
    internal List<CreatureStack> totalCreatures;
    [NonSerialized]
    internal List<CreatureStack> aliveCreatures;
    [NonSerialized]
    internal List<IBattleSceneActor> initiativeLine;

    [NonSerialized]
    internal bool disableHover;

    /// <summary>
    /// Set by tutorial phases to skip the current stack's turn or input step; reset before each
    /// phase that reads it.
    /// </summary>
    [NonSerialized]
    public bool skipPhase;

    [NonSerialized]
    internal Camera worldCamera;
    [NonSerialized]
    internal Camera uiCamera;

    [NonSerialized]
    internal bool killAll;
    [NonSerialized]
    internal CreatureStack kill;

    private List<BattleReward> _rewards = new List<BattleReward>(3);

    /// <summary>
    /// True while the decision state's enumerator is being stepped.
    /// </summary>
    [NonSerialized]
    internal bool processingPlayerInput;

	/// <summary>
	/// Tells the next ProcessState whether the decision state is starting fresh; set at each actor
	/// and on every state change.
	/// </summary>
	private bool _newTurn;
	private BattleStateBase currentState;

	/// <summary>
	/// Written by ProcessDecision and read by Logic right after, to end the turn or the battle.
	/// </summary>
	private bool _logicEndTurn;
	private bool _logicEndBattle;

	/// <summary>
	/// Reused buffers for iterating effects and cookies while the originals change; every user
	/// clears them when done.
	/// </summary>
	private List<CreatureStackEffect> _utilityEffectList = new List<CreatureStackEffect>(3);
	private List<CreatureStackEffectCookie> _utilityEffectCookieList = new List<CreatureStackEffectCookie>(3);

    /// <summary>
    /// Pending action coroutines; ProcessDecision clears it first, and ProcessActionQueue removes
    /// items from the front.
    /// </summary>
    private List<ActionData> _actionQueue = new List<ActionData>(3);

	private PPSound _missSound;

	private BravelandOnline.BattleConfiguration _configuration;
	/// <summary>
	/// True once GrabConfiguration has run, so a null configuration is cached rather than grabbed
	/// again.
	/// </summary>
	private bool _configurationGrabbed;

	/// <summary>
	/// Shared by the start and end notifications so the world map can match them.
	/// </summary>
	private int _randomNotificationId;

	private BattleDecision _decision;

	/// <summary>
	/// Unscaled times set when Logic starts and when Win begins; battleTime reads them.
	/// </summary>
	private float? _battleStartTime;
	private float? _battleEndTime;
}
