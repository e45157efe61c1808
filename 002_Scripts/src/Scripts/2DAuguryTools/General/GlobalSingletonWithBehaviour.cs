/// <summary>
/// A global singleton with a helper MonoBehaviour on its own persistent GameObject, which gives it
/// the player loop (Update, coroutines). Destroying the helper drops the singleton.
/// </summary>
public class GlobalSingletonWithBehaviour<T, H> : GlobalSingleton2<T, H>
    where T : GlobalSingletonWithBehaviour<T, H>
    where H : GlobalSingletonHelper<T, H>
{
}
