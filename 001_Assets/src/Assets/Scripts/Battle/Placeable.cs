/*
 * Field object that carries a flag saying whether it is passable.
 */
using BravelandOnline.Field;

public class Placeable : FieldObject
{
	public bool isPassable;
}
