/*
 * Base for tutorial scripts. Logic yields the state sequence that BattleTutorial runs, and scene
 * is not serialized, so it must be assigned at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BattleTutorialLogic : MonoBehaviour
{
    [System.NonSerialized]
    public BattleScene scene;

    public abstract IEnumerator<BattleTutorialState> Logic();

    protected string GetMessage(string key)
    {
        return RalteNex.Localization.GetMessage(key);
    }
}
