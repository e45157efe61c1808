/*
 * Unity PropertyAttribute carrying an optional source string, set through its constructor.
 */
using UnityEngine;

public class PPSpritePropertyAttribute : PropertyAttribute
{
	public string source
	{
		get;
		set;
	}

	public PPSpritePropertyAttribute()
	{
	}

	public PPSpritePropertyAttribute(string source)
	{
		this.source = source;
	}
}
