/// <summary>
/// A scene singleton whose GameObject is kept across scene loads.
/// </summary>
public class GlobalSingletonBehaviour<T> : AutoSingletonBehaviour<T> where T : GlobalSingletonBehaviour<T>
{
    internal override bool isGlobal
    {
        get { return true; }
    }
}
