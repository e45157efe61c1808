// Stand-in for UnityEngine.Events.UnityAction, the listener delegates of UnityEvent, by number of arguments.
namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
