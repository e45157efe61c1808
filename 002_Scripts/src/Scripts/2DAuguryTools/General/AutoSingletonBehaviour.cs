/*
 * Makes current create an instance when none exists. It first adopts one already in the scene,
 * otherwise it adds the component to a new GameObject, whose Awake fills s_current.
 */
using UnityEngine;

public class AutoSingletonBehaviour<T> : SingletonBehaviour<T> where T : AutoSingletonBehaviour<T>
{
    public static new T current
    {
        get
        {
            if (!s_current)
                Initialize();
            return s_current;
        }
    }

    public static void Initialize()
    {
        if (s_current)
            return;
        var placed = FindObjectOfType<T>();
        if (placed)
        {
            s_current = placed;
            return;
        }
        var obj = new GameObject(typeof(T).Name);
        var instance = obj.AddComponent<T>();
        // The object is renamed after AddComponent because the name comes from the instance's
        // virtual ResolveGameObjectName.
        obj.name = instance.ResolveGameObjectName();
    }
}
