/*
 * Component that picks count free, creature-less field tiles, skipping the edge columns. The seed
 * is drawn once from the battle's random source or the default one. The pick is cached on first
 * read, so later reads return the same list.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class InfernalPoints : MonoBehaviour
	{
		public int count = 3;
		public int edgeColumns = 2;

		private int? _seed;
		private List<FieldTile> _points;

		public void EnsureSet(IRandom random)
		{
			if (!_seed.HasValue)
				_seed = random.Range(int.MinValue, int.MaxValue);
		}

		public List<FieldTile> points
		{
			get
			{
				if (_points != null)
					return _points;

				var scene = SingletonBehaviour<BattleScene>.current;
				EnsureSet(scene.random ?? DefaultRandom.instance);

				var candidates = new List<FieldTile>();
				var tiles = SingletonBehaviour<global::Field>.current;
				// Edge columns are skipped on both sides. For example, width 10 with edgeColumns 2
				// scans x from 2 to 7.
				for (int x = edgeColumns; x < tiles.tilesWidth - edgeColumns; x++)
				{
					for (int y = 0; y < tiles.tilesHeight; y++)
					{
						var tile = tiles.GetTileAtIndex(x, y);
						if (tile != null && tile.creature == null && tile.IsFreeFor(null))
							candidates.Add(tile);
					}
				}

				var random = new System.Random(_seed.Value);
				_points = new List<FieldTile>(count);
				// Fewer candidates than count yields a shorter list.
				while (_points.Count < count && candidates.Count > 0)
				{
					var i = random.Next(candidates.Count);
					_points.Add(candidates[i]);
					candidates.RemoveAt(i);
				}
				return _points;
			}
		}
	}
}
