using System;
using System.Collections.Generic;

namespace RalteNex
{
    /// <summary>
    /// A list of listeners called in the order they were added; a listener may remove itself while it is called.
    /// </summary>
    public class Event
    {
        private readonly List<Action> _listeners = new List<Action>();

        public void AddListener(Action listener)
        {
            if (listener != null)
                _listeners.Add(listener);
        }

        public void RemoveListener(Action listener)
        {
            _listeners.Remove(listener);
        }

        public void Fire()
        {
            foreach (var listener in _listeners.ToArray())
                listener();
        }
    }

    public class Event<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        public void AddListener(Action<T> listener)
        {
            if (listener != null)
                _listeners.Add(listener);
        }

        public void RemoveListener(Action<T> listener)
        {
            _listeners.Remove(listener);
        }

        public void Fire(T value)
        {
            foreach (var listener in _listeners.ToArray())
                listener(value);
        }
    }

    public class Event<T1, T2>
    {
        private readonly List<Action<T1, T2>> _listeners = new List<Action<T1, T2>>();

        public void AddListener(Action<T1, T2> listener)
        {
            if (listener != null)
                _listeners.Add(listener);
        }

        public void RemoveListener(Action<T1, T2> listener)
        {
            _listeners.Remove(listener);
        }

        public void Fire(T1 value1, T2 value2)
        {
            foreach (var listener in _listeners.ToArray())
                listener(value1, value2);
        }
    }
}
