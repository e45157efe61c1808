/*
 * Battle state that waits, frame by frame, for the user to decide what the current stack does.
 * Each frame it takes the player's selected action or the creature's default, re-highlights the
 * field when that action changes, and turns the first tile whose touch ended into a decision:
 * spell, special action, default action or move. A spell that needs no target is decided without
 * any tap. Mark clears the perimeter list, lets the action prepare through
 * StartWaitingState(this), then highlights whatever BuildPerimeter added by then.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class WaitingForPlayerActionState : BattleStateBase
{
    public static readonly WaitingForPlayerActionState instance = new WaitingForPlayerActionState();

    private readonly List<FieldTile> _perimeter = new List<FieldTile>();

    public override IEnumerator Logic(bool newCreature)
    {
        // scene is filled from the current BattleScene singleton when not set yet.
        if (scene == null)
            scene = SingletonBehaviour<BattleScene>.current;
        var stack = scene.currentStack;
        ActionBase marked = null;
        for (;;)
        {
            var action = GetAction(stack);
            // The field is re-marked only when the action changes or a new creature starts, not
            // every frame.
            if (action != marked || newCreature)
            {
                newCreature = false;
                marked = action;
                Mark(stack, action);
                // A spell with target type None that is available and accepts a null target is
                // decided at once, ending the loop without a tap.
                if (action is Spell && action.targetType == ActionTargetType.None && action.IsAvailable() && action.CanTarget(null))
                {
                    scene.SetDecision(BattleDecision.SpellAction(action.className, null));
                    break;
                }
            }
            var tile = GetTappedTile();
            if (tile && Decide(stack, action, tile))
                break;
            yield return null;
        }
        // Highlights are removed only after a decision has been set.
        scene.field.ClearAccents();
    }

    /// <summary>
    /// Adds every tile at exactly range steps from center by the scene's distance; the list isn't
    /// cleared here, so repeated calls accumulate until the next Mark.
    /// </summary>
    public void BuildPerimeter(IntVector2 center, int range)
    {
        var field = scene.field;
        for (var x = 0; x < field.tilesWidth; x++)
        {
            for (var y = 0; y < field.tilesHeight; y++)
            {
                var tile = field.GetTileAtIndex(x, y);
                if (tile && scene.GetDistance(center, tile.index) == range)
                    _perimeter.Add(tile);
            }
        }
    }

    private ActionBase GetAction(CreatureStack stack)
    {
        var action = scene.currentPlayer ? scene.currentPlayer.selectedAction : null;
        return action ? action : stack.creature.GetDefaultAction();
    }

    private void Mark(CreatureStack stack, ActionBase action)
    {
        var field = scene.field;
        field.ClearAccents();
        _perimeter.Clear();
        if (action)
        {
            action.UpdateState();
            action.StartWaitingState(this);
        }
        for (var i = 0; i < _perimeter.Count; i++)
            _perimeter[i].SetAccent(BattleTileType.Perimeter);
        var available = action && action.IsAvailable();
        for (var x = 0; x < field.tilesWidth; x++)
        {
            for (var y = 0; y < field.tilesHeight; y++)
            {
                var tile = field.GetTileAtIndex(x, y);
                if (!tile)
                    continue;
                // MarkTarget's answer wins; otherwise the stack's own tile is Self and reachable
                // tiles are Move, or MoveLast when reaching them uses all action points (with 3
                // points: 1 or 2 steps give Move, 3 give MoveLast).
                var check = available ? action.MarkTarget(tile, false) : ActionTargetCheckInfo.None;
                if (check != ActionTargetCheckInfo.None)
                    tile.SetAccent(check == ActionTargetCheckInfo.ActionHalf ? BattleTileType.TargetHalf : BattleTileType.Target);
                else if (tile == stack.tile)
                    tile.SetAccent(BattleTileType.Self);
                else if (CanMoveTo(stack, tile))
                    tile.SetAccent(scene.map[x, y].value < stack.GetActionPoints() ? BattleTileType.Move : BattleTileType.MoveLast);
            }
        }
    }

    private FieldTile GetTappedTile()
    {
        // Only the first touch found in the Ended state counts; it may map to no tile, which the
        // caller treats as no tap.
        var touches = scene.touchLayer.Touches;
        for (var i = 0; i < touches.Count; i++)
        {
            if (touches[i].State == PPTouchState.Ended)
                return scene.field.GetTileAtPosition(touches[i].Position);
        }
        return null;
    }

    /// <summary>
    /// A tile is reachable when its step count in scene.map is from 1 up to the stack's action
    /// points, it isn't the stack's own tile and the stack may occupy it.
    /// </summary>
    private bool CanMoveTo(CreatureStack stack, FieldTile tile)
    {
        var steps = scene.map[tile.tileX, tile.tileY].value;
        return tile != stack.tile && steps > 0 && steps <= stack.GetActionPoints() && tile.IsFreeFor(stack);
    }

    private bool Decide(CreatureStack stack, ActionBase action, FieldTile tile)
    {
        if (action && action.IsAvailable() && action.CanTarget(tile))
        {
            if (action is Spell)
            {
                scene.SetDecision(BattleDecision.SpellAction(action.className, tile.index));
                return true;
            }
            // A special action is sent by its index in specialActions; the default action, and any
            // action not in that list (index -1), is sent as DefaultAction.
            var index = System.Array.IndexOf(stack.creature.specialActions, action);
            scene.SetDecision(index >= 0 && action != stack.creature.defaultAction ? BattleDecision.SpecialAction(index, tile.index) : BattleDecision.DefaultAction(tile.index));
            return true;
        }
        // A tile the action can't target falls back to a move; false keeps the loop waiting for
        // another tap.
        if (!CanMoveTo(stack, tile))
            return false;
        scene.SetDecision(BattleDecision.Move(tile.index));
        return true;
    }
}
