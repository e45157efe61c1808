/// <summary>
/// An empty component that is reached as a singleton through its SingletonBehaviour base.
/// </summary>
public class FieldPlaceables : SingletonBehaviour<FieldPlaceables>
{
}
