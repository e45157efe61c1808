/*
 * Gives a global singleton a helper MonoBehaviour on its own GameObject that survives scene loads,
 * so the plain object can receive Unity callbacks.
 */
using UnityEngine;

public class GlobalSingleton2<T, B> : GlobalSingleton<T>
    where T : GlobalSingleton2<T, B>
    where B : GlobalSingletonHelper2<T, B>
{
    protected B _helper;

    internal override void CreateHelper()
    {
        var obj = new GameObject(ResolveHelperName());
        Object.DontDestroyOnLoad(obj);
        _helper = AddHelper(obj);
        _helper.Attach((T)this);
    }

    protected virtual B AddHelper(GameObject obj)
    {
        return obj.AddComponent<B>();
    }

    protected virtual string ResolveHelperName()
    {
        return typeof(T).Name;
    }
}
