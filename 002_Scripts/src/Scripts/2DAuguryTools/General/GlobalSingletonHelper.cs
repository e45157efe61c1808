using UnityEngine;

/// <summary>
/// The MonoBehaviour side of a GlobalSingletonWithBehaviour. _singleton is null when the helper was not made by its singleton.
/// </summary>
public class GlobalSingletonHelper<T, H> : MonoBehaviour
	where T : GlobalSingletonWithBehaviour<T, H>
	where H : GlobalSingletonHelper<T, H>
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
