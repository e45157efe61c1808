using BravelandOnline.Field;

/// <summary>
/// An object standing on a tile of the battle field (a rock, a trap): the field puts it on the tile nearest to it.
/// </summary>
public class Placeable : FieldObject
{
	/// <summary>Whether creatures may walk over the tile and stand on it.</summary>
	public bool isPassable;
}
