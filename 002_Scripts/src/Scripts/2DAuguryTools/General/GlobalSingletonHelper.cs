/// <summary>
/// The MonoBehaviour side of a GlobalSingletonWithBehaviour. _singleton is null when the helper was not made by its singleton.
/// </summary>
public class GlobalSingletonHelper<T, H> : GlobalSingletonHelper2<T, H>
    where T : GlobalSingletonWithBehaviour<T, H>
    where H : GlobalSingletonHelper<T, H>
{
}
