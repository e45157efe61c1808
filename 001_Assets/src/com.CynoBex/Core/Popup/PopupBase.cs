/*
 * Keeps a static list of registered popups. popupsCount drops destroyed entries before counting,
 * and Register ignores repeats.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupBase : MonoBehaviour
{
    private static readonly List<PopupBase> s_open = new List<PopupBase>();

    public static int popupsCount
    {
        get
        {
            s_open.RemoveAll(p => !p);
            return s_open.Count;
        }
    }

    protected static void Register(PopupBase popup)
    {
        if (!s_open.Contains(popup))
        {
            s_open.Add(popup);
        }
    }
}
