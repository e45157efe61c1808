/*
 * One grid cell: holds its living occupant, the placeables on it, a pile of dead stacks and
 * stacked indicators, and answers whether an object may enter. Setup must run first, since it
 * stores the Field that neighbour enumeration and indicator placement use. Enumerating a tile
 * yields its in-grid neighbours through Utilities.Directions and Field.GetTileAtIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Field;
using UnityEngine;

public class FieldTile : MonoBehaviour, IEnumerable<FieldTile>
{
	[NonSerialized]
	public CreatureStack creature;

	[NonSerialized]
	public readonly List<Placeable> placeables = new List<Placeable>();

	public GameObject accentObject;

	public PPSprite pulseSprite;

	public Color enemyPulseColor = new Color(1f, 0.3f, 0.3f);

	public Color allyPulseColor = new Color(0.3f, 1f, 0.3f);

	public float indicatorSpacing = 24f;

	/// <summary>
	/// Ordered oldest to newest, so the last entry is the top.
	/// </summary>
	private readonly List<CreatureStack> _deadCreatures = new List<CreatureStack>();

	private readonly List<FieldTileIndicator> _indicators = new List<FieldTileIndicator>();

	public Field field { get; private set; }

	public IntVector2 index { get; private set; }

	public int tileX
	{
		get { return index.x; }
	}

	public int tileY
	{
		get { return index.y; }
	}

	public void Setup(Field field, int x, int y)
	{
		this.field = field;
		index = new IntVector2(x, y);
		SetAccent(BattleTileType.None);
		if (pulseSprite)
			pulseSprite.gameObject.SetActive(false);
	}

	public bool IsFreeFor(FieldObject obj)
	{
		// Another creature blocks; the object's own stack does not.
		if (creature && creature != obj)
			return false;

		for (var i = 0; i < placeables.Count; ++i)
		{
			var p = placeables[i];
			// An impassable placeable blocks anything, and a placeable is blocked by any other
			// placeable.
			if (p && p != obj && (!p.isPassable || obj is Placeable))
				return false;
		}

		return true;
	}

	public bool IsFreeForCreature(Creature creature)
	{
		return IsFreeFor(creature ? creature.stack : null);
	}

	public bool shouldStop(CreatureStack stack)
	{
		var activatable = GetActivatable();
		return activatable != null && activatable.markAsTarget && activatable.CanActivate(stack);
	}

	public Activatable GetActivatable()
	{
		for (var i = 0; i < placeables.Count; ++i)
		{
			// The first Activatable found wins.
			var activatable = placeables[i] as Activatable;
			if (activatable)
				return activatable;
		}
		return null;
	}

	public CreatureStack GetTopDeadCreature()
	{
		for (var i = _deadCreatures.Count - 1; i >= 0; --i)
		{
			// Skips entries that were destroyed or revived.
			if (_deadCreatures[i] && _deadCreatures[i].isDead)
				return _deadCreatures[i];
		}
		return null;
	}

	public void AddDeadCreature(CreatureStack stack)
	{
		// Removing first moves a re-added stack to the top without duplicating it.
		_deadCreatures.Remove(stack);
		_deadCreatures.Add(stack);
	}

	public void RemoveDeadCreature(CreatureStack stack)
	{
		_deadCreatures.Remove(stack);
	}

	public void AddIndicator(FieldTileIndicator indicator, float height)
	{
		if (!indicator)
			return;

		// Destroyed indicators are purged first, so the spacing counts only live ones; with two
		// live indicators and spacing 24 a new one sits at height + 48.
		_indicators.RemoveAll(x => !x);
		var position = transform.position;
		position.y += height + indicatorSpacing * _indicators.Count;
		position.z = field.GetZForY(transform.position.y) - 10f;
		indicator.transform.SetParent(transform, true);
		indicator.transform.position = position;
		indicator.gameObject.SetActive(true);
		_indicators.Add(indicator);
	}

	public void AddFlyOut(FlyOut flyOut)
	{
		if (!flyOut)
			return;

		var position = transform.position;
		// An occupied tile raises the fly-out by half the creature's visual height.
		if (creature)
			position.y += 0.5f * creature.creature.visualHeight;
		position.z = field.GetZForY(transform.position.y) - 10f;
		flyOut.transform.SetParent(transform, true);
		flyOut.transform.position = position;
		flyOut.gameObject.SetActive(true);
	}

	public IEnumerator SetPulse(bool enemy, float time)
	{
		if (pulseSprite)
		{
			pulseSprite.color = enemy ? enemyPulseColor : allyPulseColor;
			pulseSprite.gameObject.SetActive(true);
		}

		// PingPong(2t / time, 1) rises from 0 to 1 and back once over the duration; Max avoids
		// dividing by zero, and a non-positive time skips the loop.
		for (var t = 0f; t < time; t += Time.deltaTime)
		{
			if (pulseSprite)
				pulseSprite.opacity = Mathf.PingPong(2f * t / Mathf.Max(time, 0.01f), 1f);
			yield return null;
		}

		if (pulseSprite)
			pulseSprite.gameObject.SetActive(false);
	}

	public void SetAccent(BattleTileType type)
	{
		if (accentObject)
			accentObject.SetActive(type != BattleTileType.None);
	}

	public IEnumerator<FieldTile> GetEnumerator()
	{
		// Directions falling outside the grid or on empty slots are skipped.
		for (var i = 0; i < Utilities.Directions.Length; ++i)
		{
			var neighbour = field.GetTileAtIndex(index + Utilities.Directions[i]);
			if (neighbour != null)
				yield return neighbour;
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
