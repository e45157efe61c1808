/// <summary>
/// A persistent, self-creating MonoBehaviour singleton (see GlobalSingletonBehaviour).
/// </summary>
public class Singleton<T> : GlobalSingletonBehaviour<T> where T : Singleton<T>
{
}
