/*
 * Targets only the tiles listed by the scene's InfernalPoints component that are free for the
 * owner; with no component or no owner, nothing qualifies. currentTargets clears and refills the
 * same list on each read, so a held reference changes on the next read, including the one
 * CheckTarget makes.
 */
using System.Collections.Generic;
using RalteNex;

public class ActionTargetingInfernalPoints : ActionTargeting
{
	private readonly List<FieldTile> _currentTargets = new List<FieldTile>();

	public List<FieldTile> currentTargets
	{
		get
		{
			_currentTargets.Clear();
			var scene = SingletonBehaviour<BattleScene>.current;
			var points = scene.GetComponent<BravelandOnline.InfernalPoints>();
			var stack = owner;
			if (points && stack)
			{
				var tiles = points.points;
				for (var i = 0; i < tiles.Count; i++)
				{
					if (tiles[i] && tiles[i].IsFreeFor(stack))
						_currentTargets.Add(tiles[i]);
				}
			}
			return _currentTargets;
		}
	}

	public override ActionTargetCheckInfo CheckTarget(FieldTile tile)
	{
		return tile && currentTargets.Contains(tile) ? ActionTargetCheckInfo.Action : ActionTargetCheckInfo.None;
	}
}
