/*
 * Adapts the battle scene lifecycle calls to coroutine hooks. Each sealed Do method calls its
 * matching On method; when that returns an enumerator, it runs it as a coroutine on this component
 * and returns the Coroutine so the caller can yield on it. Subclasses override only the On hooks
 * they need. A hook left at its default returns null, so its Do method starts nothing and returns
 * null.
 */
using System.Collections;
using UnityEngine;

public abstract class BattleSceneScript : BattleSceneScriptBase
{
    /// <summary>
    /// Sealed so every subclass goes through this null check and coroutine start; to change a step,
    /// override its On hook instead.
    /// </summary>
    public sealed override YieldInstruction DoConfigure()
    {
        var result = OnConfigure();
        // The coroutine belongs to this component, so Unity stops it if this GameObject is
        // deactivated or destroyed, and starting it requires the GameObject to be active.
        return result != null ? StartCoroutine(result) : null;
    }

    public sealed override YieldInstruction DoStart()
    {
        var result = OnStart();
        return result != null ? StartCoroutine(result) : null;
    }

    public sealed override YieldInstruction DoLoaded()
    {
        var result = OnLoaded();
        return result != null ? StartCoroutine(result) : null;
    }

    public sealed override YieldInstruction DoShow()
    {
        var result = OnShow();
        return result != null ? StartCoroutine(result) : null;
    }

    public sealed override YieldInstruction DoConfigureBattleResult()
    {
        var result = OnConfigureBattleResult();
        return result != null ? StartCoroutine(result) : null;
    }

    public sealed override YieldInstruction DoWin()
    {
        var result = OnWin();
        return result != null ? StartCoroutine(result) : null;
    }

    public sealed override YieldInstruction DoLose()
    {
        var result = OnLose();
        return result != null ? StartCoroutine(result) : null;
    }

    public sealed override YieldInstruction DoReturnToWorldMap()
    {
        var result = OnReturnToWorldMap();
        return result != null ? StartCoroutine(result) : null;
    }

    public sealed override YieldInstruction DoStartRound()
    {
        var result = OnStartRound();
        return result != null ? StartCoroutine(result) : null;
    }

    protected virtual IEnumerator OnConfigure()
    {
        return null;
    }

    protected virtual IEnumerator OnStart()
    {
        return null;
    }

    protected virtual IEnumerator OnLoaded()
    {
        return null;
    }

    protected virtual IEnumerator OnShow()
    {
        return null;
    }

    protected virtual IEnumerator OnConfigureBattleResult()
    {
        return null;
    }

    protected virtual IEnumerator OnWin()
    {
        return null;
    }

    protected virtual IEnumerator OnLose()
    {
        return null;
    }

    protected virtual IEnumerator OnReturnToWorldMap()
    {
        return null;
    }

    protected virtual IEnumerator OnStartRound()
    {
        return null;
    }
}
