using UnityEngine;

/// <summary>
/// A global singleton with a helper MonoBehaviour on its own persistent GameObject, which gives it
/// the player loop (Update, coroutines). Destroying the helper drops the singleton.
/// </summary>
public class GlobalSingletonWithBehaviour<T, H> : GlobalSingleton<T>
	where T : GlobalSingletonWithBehaviour<T, H>
	where H : GlobalSingletonHelper<T, H>
{
	protected H _helper;

	internal override void CreateHelper()
	{
		var obj = new GameObject(typeof(T).Name);
		Object.DontDestroyOnLoad(obj);
		_helper = obj.AddComponent<H>();
		_helper.Attach((T)this);
	}
}
