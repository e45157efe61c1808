/*
 * Builds the battle grid on Awake and maps world positions to tiles. Rows are staggered: a tile's
 * x index is its column plus row / 2, so the tile array is wider than the column count and some
 * slots stay null. Stacks and placeables are snapped to the nearest suitable tile, and their z is
 * derived from their screen y through GetZForY. FieldTile neighbour lookups call back into
 * GetTileAtIndex, which returns null for out-of-range or empty slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Field : SingletonBehaviour<Field>
{
	public int rows = 5;

	public int columns = 9;

	public float tileWidth = 90f;

	public float tileHeight = 70f;

	public float depthPerRow = 2f;

	public FieldTile tilePrototype;

	[NonSerialized]
	public FieldTile[,] tiles;

	public int tilesWidth { get; private set; }

	public int tilesHeight { get; private set; }

	protected override void DoAwake()
	{
		base.DoAwake();
		Build();
	}

	private void Build()
	{
		// Example: 5 rows and 9 columns give 9 + 4 / 2 = 11 slots across; row y fills x from y / 2
		// to y / 2 + 8.
		tilesWidth = columns + (rows - 1) / 2;
		tilesHeight = rows;
		tiles = new FieldTile[tilesWidth, tilesHeight];
		for (var y = 0; y < rows; ++y)
		{
			for (var c = 0; c < columns; ++c)
			{
				var x = c + y / 2;
				// Without a prototype a bare FieldTile object is created.
				var tile = tilePrototype ? Instantiate(tilePrototype, transform) : new GameObject().AddComponent<FieldTile>();
				tile.name = "Tile_" + x + "_" + y;
				tile.transform.SetParent(transform, false);
				// Subtracting half a tile per row staggers the rows while the grid stays centred.
				// Example with width 90: row 0 column 0 sits at -360, row 1 column 0 at -405, row
				// 2 column 0 at -360.
				tile.transform.localPosition = new Vector3(((x - 0.5f * y) - 0.5f * (columns - 1)) * tileWidth, (0.5f * (rows - 1) - y) * tileHeight, 20f);
				tile.Setup(this, x, y);
				tiles[x, y] = tile;
			}
		}
	}

	public FieldTile GetTileAtIndex(int x, int y)
	{
		if (tiles == null || x < 0 || y < 0 || x >= tilesWidth || y >= tilesHeight)
			return null;
		return tiles[x, y];
	}

	public FieldTile GetTileAtIndex(IntVector2 index)
	{
		return GetTileAtIndex(index.x, index.y);
	}

	public FieldTile GetTileAtPosition(Vector3 position)
	{
		// Positions farther than 0.6 tile widths from every tile return null.
		return FindNearestTile(position, null, 0.6f * tileWidth);
	}

	public float GetZForY(float y)
	{
		// Z changes by depthPerRow per tileHeight of y relative to the field; for example 70 units
		// above the field adds 2.
		return transform.position.z + (y - transform.position.y) * depthPerRow / tileHeight;
	}

	public void AssignStackToTile(CreatureStack stack, FieldTile tile)
	{
		// The old tile is released only if this stack is its occupant.
		if (stack.tile && stack.tile.creature == stack)
			stack.tile.creature = null;

		stack.tile = tile;
		if (!tile)
			return;

		// A dead stack keeps its tile reference without occupying it.
		if (!stack.isDead)
			tile.creature = stack;

		var position = tile.transform.position;
		position.z = GetZForY(position.y);
		stack.transform.position = position;
		if (!stack.isDead)
			stack.creature.SetIdle();
	}

	public void AssignStacks()
	{
		var stacks = SingletonBehaviour<BattleScene>.current.totalCreatures;
		for (var i = 0; i < stacks.Count; ++i)
		{
			var stack = stacks[i];
			// Stacks already occupying their tile are left in place.
			if (!stack || stack.isDead || (stack.tile && stack.tile.creature == stack))
				continue;

			// Only tiles free for this stack count, at any distance.
			var tile = FindNearestTile(stack.transform.position, stack, float.MaxValue);
			if (tile == null)
			{
				Debug.LogError("No free tile for " + stack.name);
				continue;
			}

			AssignStackToTile(stack, tile);
			stack.creature.LookDefault();
		}
	}

	public void AssignPlaceable(Placeable placeable, FieldTile tile)
	{
		if (placeable.tile)
			placeable.tile.placeables.Remove(placeable);

		placeable.tile = tile;
		if (!tile)
			return;

		tile.placeables.Add(placeable);
		var position = tile.transform.position;
		// Placeables sit one unit farther along z than a stack on the same tile.
		position.z = GetZForY(position.y) + 1f;
		placeable.transform.position = position;
	}

	public void AssignPlaceables(Transform root)
	{
		var placeables = root.GetComponentsInChildren<Placeable>();
		for (var i = 0; i < placeables.Length; ++i)
		{
			var tile = FindNearestTile(placeables[i].transform.position, null, float.MaxValue);
			if (tile != null)
				AssignPlaceable(placeables[i], tile);
		}
	}

	public void ClearAccents()
	{
		for (var x = 0; x < tilesWidth; ++x)
		{
			for (var y = 0; y < tilesHeight; ++y)
			{
				if (tiles[x, y] != null)
					tiles[x, y].SetAccent(BattleTileType.None);
			}
		}
	}

	private FieldTile FindNearestTile(Vector3 position, CreatureStack freeFor, float maxDistance)
	{
		FieldTile result = null;
		var best = maxDistance;
		for (var x = 0; x < tilesWidth; ++x)
		{
			for (var y = 0; y < tilesHeight; ++y)
			{
				var tile = tiles[x, y];
				if (tile == null || (freeFor && !tile.IsFreeFor(freeFor)))
					continue;

				// Vector2 conversion drops z, so only the x and y distance counts.
				var distance = Vector2.Distance(position, tile.transform.position);
				// Strict comparison keeps the first tile found on ties, scanning x then y, and
				// excludes tiles at exactly maxDistance.
				if (distance < best)
				{
					best = distance;
					result = tile;
				}
			}
		}
		return result;
	}
}
