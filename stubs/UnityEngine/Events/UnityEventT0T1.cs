// Stand-in for UnityEngine.Events.UnityEvent<T0,T1>: calls its listeners with both arguments (named arg0 and arg1, as callers name them), in the order they were added.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public abstract class UnityEvent<T0, T1>
	{
		UnityAction<T0, T1> m_Calls;

		public void AddListener(UnityAction<T0, T1> call) { m_Calls += call; }

		public void Invoke(T0 arg0, T1 arg1)
		{
			if (m_Calls != null) m_Calls(arg0, arg1);
		}
	}
}
