/// <summary>
/// A global singleton that creates itself, under a shorter name.
/// </summary>
public class Singleton<T> : GlobalSingletonBehaviour<T> where T : Singleton<T>
{
}
