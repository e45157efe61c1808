/*
 * Defines what a battle scene script must provide: nine lifecycle steps that each return a
 * YieldInstruction or null, plus optional turn, movement and creature hooks that do nothing by
 * default.
 */
using System.Collections;
using UnityEngine;

public abstract class BattleSceneScriptBase : MonoBehaviour
{
    /// <summary>
    /// The builder sorts scripts in ascending order of this value, so a lower priority is placed
    /// earlier in scene.scripts. The default is 0.
    /// </summary>
    public virtual int priority { get { return 0; } }

    public abstract YieldInstruction DoConfigure();
    public abstract YieldInstruction DoStart();
    public abstract YieldInstruction DoLoaded();
    public abstract YieldInstruction DoShow();
    public abstract YieldInstruction DoConfigureBattleResult();
    public abstract YieldInstruction DoWin();
    public abstract YieldInstruction DoLose();
    public abstract YieldInstruction DoReturnToWorldMap();
    public abstract YieldInstruction DoStartRound();

    /// <summary>
    /// The IEnumerator hooks return null by default, meaning there is nothing to run.
    /// </summary>
    public virtual IEnumerator OnBeforeRoundLoop()
    {
        return null;
    }

    public virtual IEnumerator OnStartTurn(CreatureStack stack)
    {
        return null;
    }

    public virtual IEnumerator OnEndTurn(CreatureStack stack)
    {
        return null;
    }

    public virtual IEnumerator OnCreatureMoved(CreatureStack stack)
    {
        return null;
    }

    public virtual void OnCreatureAfterDeath(CreatureStack stack, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
    { }

    public virtual void InitializeCreatureStack(CreatureStack stack)
    { }
}
