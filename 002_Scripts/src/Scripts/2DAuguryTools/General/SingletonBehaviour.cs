/*
 * Keeps one instance of T in s_current. The first instance to wake takes the slot, and later ones
 * remove their component. Global instances are kept across scene loads. DoAwake and DoDestroy run
 * only for the instance that holds the slot.
 */
using UnityEngine;

public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
{
    protected static T s_current;

    public static T current
    {
        get { return s_current; }
        protected set { s_current = value; }
    }

    internal virtual bool isGlobal
    {
        get { return false; }
    }

    private void Awake()
    {
        if (s_current && s_current != this)
        {
            // Only the duplicate component is destroyed, not its GameObject.
            Destroy(this);
            return;
        }
        s_current = (T)this;
        if (isGlobal)
            DontDestroyOnLoad(gameObject);
        DoAwake();
    }

    private void OnDestroy()
    {
        if (s_current != this)
            return;
        DoDestroy();
        s_current = null;
    }

    protected virtual void DoAwake()
    {
    }

    protected virtual void DoDestroy()
    {
    }

    protected virtual string ResolveGameObjectName()
    {
        return typeof(T).Name;
    }
}
