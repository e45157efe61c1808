using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A scripted battle lesson: Logic yields the states the battle waits on, one after another.
/// </summary>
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
