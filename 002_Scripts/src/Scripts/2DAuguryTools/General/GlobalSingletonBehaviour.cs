/// <summary>
/// A MonoBehaviour that exists once for the whole application, on a persistent GameObject named by ResolveGameObjectName
/// (plug-ins send their callbacks to that name); it creates itself when first asked for.
/// </summary>
public class GlobalSingletonBehaviour<T> : AutoSingletonBehaviour<T> where T : GlobalSingletonBehaviour<T>
{
    internal override bool isGlobal
    {
        get { return true; }
    }
}
