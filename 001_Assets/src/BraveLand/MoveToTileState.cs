/*
 * Battle state that walks the current stack to the decision's target tile as a coroutine. Move
 * finds a path through the scene's distance search and lets each stack effect react before and
 * after the walk. It then animates tile by tile, assigns the stack to the last tile it may occupy,
 * runs tile actions and notifies every scene script. The path buffer is static and shared by all
 * calls.
 */
using System.Collections;
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public class MoveToTileState : BattleStateBase
{
    public static readonly MoveToTileState instance = new MoveToTileState();

    public bool useActionPoints = true;

    /// <summary>
    /// Scratch list reused by every Move call; it is cleared, reversed and copied to an array
    /// before the first yield, so later moves don't disturb a walk already under way.
    /// </summary>
    private static readonly List<IntVector2> _path = new List<IntVector2>();

    public override IEnumerator Logic(bool newCreature)
    {
        return Move(scene, scene.currentStack, scene.decision.GetTarget(scene), useActionPoints);
    }

    public static IEnumerator Move(BattleScene scene, CreatureStack stack, FieldTile target, bool useActionPoints)
    {
        // Nothing happens for a missing or dead stack, a missing target, the stack's own tile, or
        // a target the stack may not occupy.
        if (!stack || stack.isDead || !target || target == stack.tile || !target.IsFreeFor(stack))
            yield break;

        _path.Clear();
        // An unreachable target (int.MaxValue) or an empty path ends the move with nothing done;
        // otherwise the list is flipped into walking order.
        if (scene.GetDistance(stack.tile.index, target.index, _path, stack) == int.MaxValue || _path.Count == 0)
            yield break;
        _path.Reverse();
        var path = _path.ToArray();

        var from = stack.tile;
        var creature = stack.creature;
        // ToArray takes a copy, so both notification loops see the same effects even if the
        // stack's effect list changes meanwhile.
        var effects = stack.effects != null ? stack.effects.ToArray() : new CreatureStackEffect[0];
        for (var i = 0; i < effects.Length; i++)
            yield return Run(effects[i].OnBeginMove(from, target));

        creature.SetMoving();
        // stop is the last tile walked that the stack may occupy; a tile it only passes through
        // never becomes its final tile.
        var stop = from;
        var transform = stack.transform;
        for (var i = 0; i < path.Length; i++)
        {
            var tile = scene.field.GetTileAtIndex(path[i]);
            var start = transform.position;
            var end = tile.transform.position;
            end.z = scene.field.GetZForY(end.y);
            creature.Look(end.x < start.x);
            // Travel time is distance over moveSpeed, with speeds below 1 treated as 1; e.g. a
            // 3-unit step at speed 6 takes 0.5 s.
            var time = Vector2.Distance(start, end) / Mathf.Max(1f, creature.moveSpeed);
            for (var t = 0f; t < time; t += Time.deltaTime)
            {
                transform.position = Vector3.Lerp(start, end, t / time);
                yield return null;
            }
            transform.position = end;
            // Every tile entered costs one action point, including tiles the stack only passes
            // through.
            if (useActionPoints)
                stack.actionPointsSpent++;
            if (tile.IsFreeFor(stack))
                stop = tile;
            // The walk ends early only on a tile the stack may occupy whose shouldStop says so.
            if (stop == tile && tile.shouldStop(stack))
                break;
        }

        scene.field.AssignStackToTile(stack, stop);
        creature.SetIdle();

        for (var i = 0; i < effects.Length; i++)
            yield return Run(effects[i].OnEndMove(from, target, stop));

        var animationSequence = AnimationSequence.Acquire();
        yield return Run(scene.CheckTileActions(stack, animationSequence));
        yield return Utilities.WaitForAnimationAndRelease(animationSequence);

        // The null check sits in the loop condition so a scene without scripts skips the loop, and
        // empty entries are skipped inside.
        for (var i = 0; scene.scripts != null && i < scene.scripts.Length; i++)
        {
            if (scene.scripts[i])
                yield return Run(scene.scripts[i].OnCreatureMoved(stack));
        }
    }

    /// <summary>
    /// Drains a nested coroutine step by step inside the calling one; a null enumerator yields
    /// nothing.
    /// </summary>
    private static IEnumerator Run(IEnumerator enumerator)
    {
        while (enumerator != null && enumerator.MoveNext())
            yield return enumerator.Current;
    }
}
