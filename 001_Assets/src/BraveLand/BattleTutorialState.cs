/*
 * Base for a tutorial step that processes normal and decision phases, returning a bool, setting
 * done, and possibly replacing the passed decision.
 */
using UnityEngine;
using Random = System.Random;

public abstract class BattleTutorialState
{
    public abstract bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done);
    public abstract bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done);
}
