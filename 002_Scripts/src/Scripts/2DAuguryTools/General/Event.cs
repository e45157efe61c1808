/*
 * Typed listener lists that call their delegates in the order added, with zero, one or two
 * arguments. Fire walks a copy, so listeners added or removed during a fire affect only later
 * fires. Null listeners are ignored. A listener added twice runs twice, and RemoveListener takes
 * out one copy.
 */
using System;
using System.Collections.Generic;

namespace RalteNex
{
    public abstract class EventBase<TListener> where TListener : Delegate
    {
        private readonly List<TListener> _listeners = new List<TListener>();

        public void AddListener(TListener listener)
        {
            if (listener != null)
                _listeners.Add(listener);
        }

        public void RemoveListener(TListener listener)
        {
            _listeners.Remove(listener);
        }

        protected TListener[] listeners
        {
            get { return _listeners.ToArray(); }
        }
    }

    public class Event : EventBase<Action>
    {
        public void Fire()
        {
            foreach (var listener in listeners)
                listener();
        }
    }

    public class Event<T> : EventBase<Action<T>>
    {
        public void Fire(T value)
        {
            foreach (var listener in listeners)
                listener(value);
        }
    }

    public class Event<T1, T2> : EventBase<Action<T1, T2>>
    {
        public void Fire(T1 value1, T2 value2)
        {
            foreach (var listener in listeners)
                listener(value1, value2);
        }
    }
}
