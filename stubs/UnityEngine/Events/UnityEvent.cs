// Stand-in for UnityEngine.Events.UnityEvent: calls its listeners in the order they were added. Listeners added at run time are not copied by Instantiate, as in Unity.
using System;

namespace UnityEngine.Events
{
	[Serializable]
	public class UnityEvent
	{
		UnityAction m_Calls;

		public void AddListener(UnityAction call) { m_Calls += call; }

		public void Invoke()
		{
			if (m_Calls != null) m_Calls();
		}
	}
}
