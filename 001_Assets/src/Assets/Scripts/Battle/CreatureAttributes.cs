/*
 * Serializable combat stats plus a lazily created JSON object of custom flags that is not
 * serialized. effectiveSpeed is 0 when "cantMove" is set and never negative. Assign copies every
 * stat and replaces the custom entries in place.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

[Serializable]
public class CreatureAttributes
{
	public int maxHitPoints = 10;

	public int speed = 3;

	public int initiative = 10;

	public int physicalDefense;

	public int magicalDefense;

	public float physicalDefenseFactor = 1f;

	public float magicalDefenseFactor = 1f;

	public float damageFactor = 1f;

	[NonSerialized]
	private JObject _custom;

	public JObject custom
	{
		get { return _custom ?? (_custom = new JObject()); }
	}

	public int effectiveSpeed
	{
		get { return custom.Bool("cantMove") ? 0 : Mathf.Max(0, speed); }
	}

	public void Assign(CreatureAttributes other)
	{
		maxHitPoints = other.maxHitPoints;
		speed = other.speed;
		initiative = other.initiative;
		physicalDefense = other.physicalDefense;
		magicalDefense = other.magicalDefense;
		physicalDefenseFactor = other.physicalDefenseFactor;
		magicalDefenseFactor = other.magicalDefenseFactor;
		damageFactor = other.damageFactor;

		// Clearing in place keeps the same object, so anyone holding the custom reference sees the
		// new contents.
		var c = custom;
		var keys = new List<string>();
		// Keys are gathered first so entries are not removed while the same object is being
		// enumerated.
		foreach (var pair in c)
			keys.Add(pair.Key);
		for (var i = 0; i < keys.Count; i++)
			c.Remove(keys[i]);
		// Reads the field rather than the property so an empty source does not get a custom object
		// created.
		if (other._custom != null)
		{
			foreach (var pair in other._custom)
				c[pair.Key] = pair.Value;
		}
	}
}
