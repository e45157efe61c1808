/*
 * A plain-object singleton created on first use of current, through a constructor that may be
 * non-public. A subclass then gets to create its helper and run DoAwake. The instance is dropped,
 * with DoDestroy, when the application quits or when Drop is called with the current instance.
 */
using System;
using UnityEngine;

public class GlobalSingleton<T> where T : class
{
    private static T s_current;

    public static T current
    {
        get
        {
            if (s_current == null)
                Initialize();
            return s_current;
        }
    }

    public static void Initialize()
    {
        if (s_current != null)
            return;

        var instance = (T)Activator.CreateInstance(typeof(T), true);
        // s_current is set before the hooks run, so code inside them that reads current finds this
        // instance instead of creating another.
        s_current = instance;
        Application.quitting += Quit;

        // Only a T derived from this class gets the helper and awake hooks; any other T is just
        // stored.
        var singleton = instance as GlobalSingleton<T>;
        if (singleton != null)
        {
            singleton.CreateHelper();
            singleton.DoAwake();
        }
    }

    private static void Quit()
    {
        Application.quitting -= Quit;
        var singleton = s_current as GlobalSingleton<T>;
        s_current = null;
        if (singleton != null)
            singleton.DoDestroy();
    }

    internal static void Drop(GlobalSingleton<T> singleton)
    {
        if (s_current != singleton)
            return;
        Application.quitting -= Quit;
        s_current = null;
        singleton.DoDestroy();
    }

    internal virtual void CreateHelper()
    {
    }

    protected virtual void DoAwake()
    {
    }

    protected virtual void DoDestroy()
    {
    }
}
