/*
 * The helper behaviour of a GlobalSingleton2; destroying it drops its singleton if that singleton
 * is still current.
 */
using UnityEngine;

public class GlobalSingletonHelper2<T, B> : MonoBehaviour
    where T : GlobalSingleton2<T, B>
    where B : GlobalSingletonHelper2<T, B>
{
    protected T _singleton;

    internal void Attach(T singleton)
    {
        _singleton = singleton;
    }

    private void OnDestroy()
    {
        if (_singleton != null)
            GlobalSingleton<T>.Drop(_singleton);
        _singleton = null;
    }
}
