/// <summary>
/// A GlobalSingleton2 whose helper must be a GlobalSingletonHelper; it adds nothing else.
/// </summary>
public class GlobalSingletonWithBehaviour<T, H> : GlobalSingleton2<T, H>
    where T : GlobalSingletonWithBehaviour<T, H>
    where H : GlobalSingletonHelper<T, H>
{
}
