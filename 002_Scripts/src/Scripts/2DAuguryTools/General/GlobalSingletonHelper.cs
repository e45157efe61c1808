/// <summary>
/// The helper type for GlobalSingletonWithBehaviour; it adds nothing of its own.
/// </summary>
public class GlobalSingletonHelper<T, H> : GlobalSingletonHelper2<T, H>
    where T : GlobalSingletonWithBehaviour<T, H>
    where H : GlobalSingletonHelper<T, H>
{
}
