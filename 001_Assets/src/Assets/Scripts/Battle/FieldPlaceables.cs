/// <summary>
/// The root of a battle scene's placeable objects; its object is the neutral army's when the scene names none.
/// </summary>
public class FieldPlaceables : SingletonBehaviour<FieldPlaceables>
{
}
