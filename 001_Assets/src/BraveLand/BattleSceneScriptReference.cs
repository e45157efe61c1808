/*
 * Links battle scene lifecycle steps to coroutines on a separate Script component, chosen by
 * method names stored as strings. Each Do method starts the named coroutine through
 * StartCoroutine(string) and returns it. It returns null when the component is unassigned or the
 * name is null or empty. DoShow has no name field and always returns null.
 */
using UnityEngine;

public class BattleSceneScriptReference : BattleSceneScriptBase
{
    public Script script;

    [ScriptEvent]
    public string onConfigure;
    [ScriptEvent]
    public string onStart;
    [ScriptEvent]
    public string onLoaded;
    [ScriptEvent]
    public string onConfigureBattleResult;
    [ScriptEvent]
    public string onWin;
    [ScriptEvent]
    public string onLose;
    [ScriptEvent]
    public string onReturnToWorldMap;
    [ScriptEvent]
    public string onExit;
    [ScriptEvent]
    public string onStartRound;

    public override YieldInstruction DoConfigure()
    {
        // The coroutine runs on script, not on this component, so it depends on that component's
        // object being active and alive. A name that matches no coroutine method is not checked
        // here; Unity reports it at run time.
        return (script != null && !string.IsNullOrEmpty(onConfigure)) ? script.StartCoroutine(onConfigure) : null;
    }

    public override YieldInstruction DoStart()
    {
        return (script != null && !string.IsNullOrEmpty(onStart)) ? script.StartCoroutine(onStart) : null;
    }

    public override YieldInstruction DoLoaded()
    {
        return (script != null && !string.IsNullOrEmpty(onLoaded)) ? script.StartCoroutine(onLoaded) : null;
    }

    public override YieldInstruction DoConfigureBattleResult()
    {
        return (script != null && !string.IsNullOrEmpty(onConfigureBattleResult)) ? script.StartCoroutine(onConfigureBattleResult) : null;
    }

    public override YieldInstruction DoWin()
    {
        return (script != null && !string.IsNullOrEmpty(onWin)) ? script.StartCoroutine(onWin) : null;
    }

    public override YieldInstruction DoLose()
    {
        return (script != null && !string.IsNullOrEmpty(onLose)) ? script.StartCoroutine(onLose) : null;
    }

    public override YieldInstruction DoReturnToWorldMap()
    {
        return (script != null && !string.IsNullOrEmpty(onReturnToWorldMap)) ? script.StartCoroutine(onReturnToWorldMap) : null;
    }

    public override YieldInstruction DoStartRound()
    {
        return (script != null && !string.IsNullOrEmpty(onStartRound)) ? script.StartCoroutine(onStartRound) : null;
    }

    public override YieldInstruction DoShow() { return null; }
}
