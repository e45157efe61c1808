// Stand-in for UnityEngine.Events.UnityEvent<T0>: calls its listeners with the argument, in the order they were added.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEvent<T0>
	{
		UnityAction<T0> m_Calls;

		public void AddListener(UnityAction<T0> call) { m_Calls += call; }

		public void RemoveAllListeners() { m_Calls = null; }

		public void Invoke(T0 arg0)
		{
			if (m_Calls != null) m_Calls(arg0);
		}
	}
}
