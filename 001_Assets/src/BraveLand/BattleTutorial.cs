/*
 * Drives a scripted battle tutorial. BattleTutorialLogic.Logic yields a sequence of state objects,
 * and each phase or decision phase reported here is passed to the current state. A state that
 * reports done is dropped, and the next state sees the same phase in the same call. Otherwise the
 * state's hold flag is returned to the caller. The static factories build the private states:
 * timed waits, skipping or waiting until a stack's turn, issuing a fixed command, and limiting the
 * user to a given decision or selection. Once the sequence ends, every call returns false.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Phases in battle order. UntilState compares them by value, so TurnStart through ActionEnd must
/// stay in sequence.
/// </summary>
public enum BattleTutorialPhase
{
    BattleStart,
    RoundStart,
    TurnStart,
    Decide,
    Decided,
    ActionEnd,
    TurnEnd,
    RoundEnd,
    BattleEnd
}

public enum BattleTutorialDecisionPhase
{
    SelectStart,
    SelectSwitch,
    SpecialPopupStart,
    SpecialPopupEnd
}

public class BattleTutorial
{
    private readonly BattleTutorialLogic _logic;
    /// <summary>
    /// Created lazily from the logic's enumerator on the first Current call.
    /// </summary>
    private IEnumerator<BattleTutorialState> _states;
    private BattleTutorialState _state;
    /// <summary>
    /// Set when the enumerator is exhausted; Current then always returns null.
    /// </summary>
    private bool _finished;

    public BattleTutorial(BattleTutorialLogic logic)
    {
        _logic = logic;
    }

    public bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase)
    {
        // For example, a WaitState that has just expired is dropped, and the following state
        // handles this same phase at once.
        for (var state = Current(); state != null; state = Current())
        {
            bool done;
            // Only an unfinished state's hold value is returned; values from finished states are
            // discarded.
            var hold = state.ProcessPhase(scene, phase, out done);
            if (!done)
                return hold;

            _state = null;
        }

        return false;
    }

    public bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision)
    {
        for (var state = Current(); state != null; state = Current())
        {
            bool done;
            var hold = state.ProcessDecisionPhase(scene, phase, ref decision, out done);
            if (!done)
                return hold;

            _state = null;
        }

        return false;
    }

    /// <summary>
    /// Returns the active state, pulling the next one from the enumerator only when none is active.
    /// </summary>
    private BattleTutorialState Current()
    {
        if (_state != null || _finished)
            return _state;

        if (_states == null)
            _states = _logic.Logic();

        // Null items yielded by the logic are skipped rather than ending the sequence.
        while (_state == null)
        {
            if (!_states.MoveNext())
            {
                _finished = true;
                break;
            }

            _state = _states.Current;
        }

        return _state;
    }

    public static BattleTutorialState Wait(float seconds)
    {
        return new WaitState { seconds = seconds };
    }

    public static BattleTutorialState SkipUntil(CreatureStack stack)
    {
        return new UntilState { stack = stack, skip = true };
    }

    public static BattleTutorialState SkipUntil(CreatureStack stack, BattleTutorialDecisionPhase phase)
    {
        return new UntilState { stack = stack, skip = true, phase = phase };
    }

    public static BattleTutorialState WaitUntil(CreatureStack stack, BattleTutorialDecisionPhase phase)
    {
        return new UntilState { stack = stack, phase = phase };
    }

    public static BattleTutorialState Command(BattleDecision decision)
    {
        return new CommandState { decision = decision };
    }

    public static BattleTutorialState WaitForUser(BattleDecisionType type, FieldTile tile, bool lockSelection = false)
    {
        return new WaitForUserState { type = type, tile = tile, lockSelection = lockSelection };
    }

    public static BattleTutorialState WaitForUserSelect(BattleDecisionType type, ActionBase action)
    {
        return new WaitForUserSelectState { type = type, action = action };
    }

    /// <summary>
    /// A null currentPlayer counts as not the user's turn.
    /// </summary>
    private static bool IsUserTurn(BattleScene scene)
    {
        return scene.currentPlayer && scene.currentPlayer.side == PlayerSide.Player;
    }

    /// <summary>
    /// Holds every phase until seconds have passed since its first call, not since creation. For
    /// example, Wait(2) first called at time 10 is done at time 12 or later.
    /// </summary>
    private class WaitState : BattleTutorialState
    {
        public float seconds;
        private float? _end;

        private bool Hold(out bool done)
        {
            if (_end == null)
                _end = Time.time + seconds;

            done = Time.time >= _end.Value;
            return !done;
        }

        public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
        {
            return Hold(out done);
        }

        public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
        {
            return Hold(out done);
        }
    }

    private class UntilState : BattleTutorialState
    {
        public CreatureStack stack;
        public bool skip;
        public BattleTutorialDecisionPhase? phase;

        public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
        {
            // A missing or dead stack ends the wait, so the tutorial cannot stall on it.
            done = !stack || stack.isDead;
            // Only phases from TurnStart to ActionEnd, by enum order, are examined.
            if (done || phase < BattleTutorialPhase.TurnStart || phase > BattleTutorialPhase.ActionEnd)
                return false;

            var reached = scene.currentStack == stack;
            // In skip mode, other stacks' turns are marked to be skipped at turn start.
            if (!reached && skip && phase == BattleTutorialPhase.TurnStart)
                scene.skipPhase = true;

            // With a decision phase set, reaching the stack is not enough; ProcessDecisionPhase
            // must also see that phase during its turn.
            done = reached && this.phase == null;
            return false;
        }

        public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
        {
            done = !stack || stack.isDead || (scene.currentStack == stack && this.phase == phase);
            return false;
        }
    }

    private class CommandState : BattleTutorialState
    {
        public BattleDecision decision;
        private CreatureStack _stack;
        private bool _issued;

        public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
        {
            // Captures the stack whose turn is current at the first call.
            if (!_stack)
                _stack = scene.currentStack;

            done = false;
            if (phase == BattleTutorialPhase.Decide)
            {
                // Ends without acting if the command was already issued or the turn has passed to
                // another stack.
                if (_issued || scene.currentStack != _stack)
                {
                    done = true;
                    return false;
                }

                // Sets the fixed decision and marks the phase skipped, so no user choice is taken
                // for this turn.
                scene.SetDecision(decision);
                scene.skipPhase = true;
                _issued = true;
            }
            else if (phase == BattleTutorialPhase.ActionEnd || phase == BattleTutorialPhase.TurnEnd)
            {
                // Finishes at the end of the action or turn only after the command was issued.
                done = _issued;
            }

            return false;
        }

        public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
        {
            done = false;
            return false;
        }
    }

    private class WaitForUserState : BattleTutorialState
    {
        public BattleDecisionType type;
        public FieldTile tile;
        public bool lockSelection;

        public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
        {
            done = false;
            // Checks only after a decision is made on the user's turn.
            if (phase != BattleTutorialPhase.Decided || !IsUserTurn(scene))
                return false;

            var decision = scene.decision;
            // The decision must match both the type and the target tile. Otherwise it is cleared,
            // and the state keeps waiting.
            if (decision.type == type && decision.GetTarget(scene) == tile)
                done = true;
            else
                scene.SetDecision(BattleDecision.None);

            return false;
        }

        public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
        {
            done = false;
            // With lockSelection, any decision of another type is cancelled in every decision
            // phase except SelectStart.
            if (lockSelection && phase != BattleTutorialDecisionPhase.SelectStart && decision.type != type)
                decision.cancel = true;

            return false;
        }
    }

    private class WaitForUserSelectState : BattleTutorialState
    {
        public BattleDecisionType type;
        public ActionBase action;

        public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
        {
            done = false;
            // Any decision made on the user's turn is cleared; only a matching selection moves
            // this state on.
            if (phase == BattleTutorialPhase.Decided && IsUserTurn(scene))
                scene.SetDecision(BattleDecision.None);

            return false;
        }

        public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
        {
            done = false;
            if (phase != BattleTutorialDecisionPhase.SelectSwitch)
                return false;

            // Done only when the user switches to the given type and action; any other switch is
            // cancelled.
            if (decision.type == type && decision.action == action)
                done = true;
            else
                decision.cancel = true;

            return false;
        }
    }
}
