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
}
