/*
 * Slides the owner creature toward the target tile while its current clip animation plays, then
 * raises a follow-up event for one frame. Play stops any earlier run and starts MoveCoroutine,
 * which retains the creature's last clip animation so isFinished can follow it, eases the position
 * over a time derived from distance and move speed, snaps to the end point and sets the depth from
 * the field. After the move it looks one tile past the target in the move direction and chooses
 * outputEventWithTarget or outputEventWithoutTarget. Stop, also called from
 * ReleaseAnimationSequence, cancels the coroutine and releases any held cookie.
 */
using System;
using System.Collections;
using RalteNex;
using UnityEngine;

public class CreatureMoveAnimationSpeed : AnimationBase
{
	public string outputEventWithTarget;

	public string outputEventWithoutTarget;

	/// <summary>
	/// Value returned by currentEvent; set only for the single frame after the move ends, otherwise
	/// null.
	/// </summary>
	private string _currentEvent;

	public EasingType easing;

	private PPSpriteAnimationCookie _cookie;

	/// <summary>
	/// Handle of the running MoveCoroutine, kept so Stop can cancel it; cleared when the coroutine
	/// reaches its end.
	/// </summary>
	private IEnumerator _coroutine;

	private ClipAnimation _cookieClip;

	public override bool isFinished
	{
		get
		{
			if (owner.creature is CreatureSprite)
			{
				return _cookie == null || _cookie.isFinished;
			}
			return _cookieClip == null || _cookieClip.isFinished;
		}
	}

	public override string currentEvent => _currentEvent;

	public override void Play()
	{
		// Stopping first releases anything retained by a previous run, so each Play holds at most
		// one retain on the clip.
		Stop();
		_coroutine = MoveCoroutine(owner.creature as CreatureClip);
		StartCoroutine(_coroutine);
	}

	public override void Stop()
	{
		if (_coroutine != null)
		{
			StopCoroutine(_coroutine);
			_coroutine = null;
		}
		if (_cookie != null)
		{
			((PooledObject<PPSpriteAnimationCookie, UnityEngine.Object>)_cookie).Release();
			_cookie = null;
		}
		if (_cookieClip != null)
		{
			_cookieClip.Release();
			_cookieClip = null;
		}
	}

	public override void SetOwner(CreatureStack stack)
	{
		owner = stack;
	}

	public override void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Stop();
	}

	private IEnumerator MoveCoroutine(CreatureClip c)
	{
		while (true)
		{
			_currentEvent = null;
			_cookieClip = c.lastClipAnimation;
			if (_cookieClip != null)
			{
				// Retained so the clip stays valid while isFinished reads it; the matching Release
				// happens after the move or in Stop.
				_cookieClip.Retain();
			}
			if (c.lastClipAnimation.isFinished)
			{
				break;
			}
			if (c.clipController.clip == null || c.clipController.clip.clip == null || c.clipController.clip.clip.Sequences.Count == 0)
			{
				break;
			}
			global::FTRuntime.SwfClipAsset.Sequence sequence = c.clipController.clip.clip.Sequences[0];
			int endFrame = sequence.Frames.Count - 1;
			// Frames left in the first sequence; if the clip is already on its last frame there is
			// no time to move in.
			int frameCount = endFrame - c.clipController.clip.currentFrame;
			if (frameCount <= 0)
			{
				break;
			}
			Vector2 start = owner.transform.position;
			Vector2 end = target.transform.position;
			float dist = Vector2.Distance(start, end);
			// Twice the move speed is used, e.g. a distance of 4 units at moveSpeed 2 gives 4 / 4
			// = 1 second.
			float animationTime = dist / (c.moveSpeed * 2f);
			if (dist <= 0f)
			{
				break;
			}
			float time = 0f;
			Transform tr = owner.transform;
			Vector3 p = tr.position;
			Field f = SingletonBehaviour<BattleScene>.current.field;
			EasingFunc e = Easings.easings[easing];
			// The loop also ends early when the clip finishes, so the slide never outlasts the
			// animation; the end position is applied below either way.
			while (time < animationTime && !_cookieClip.isFinished)
			{
				float t = e(0f, 1f, time / animationTime);
				p.x = Mathf.Lerp(start.x, end.x, t);
				p.y = Mathf.Lerp(start.y, end.y, t);
				tr.position = p;
				yield return null;
				time += Time.deltaTime;
			}
			p.x = end.x;
			p.y = end.y;
			tr.position = p;
			// Depth follows the final y so the creature sorts correctly against others on the
			// field.
			c.SetZ(f.GetZForY(p.y), false);
			break;
			
		}
		_coroutine = null;
		if (_cookieClip != null)
		{
			BattleScene current = SingletonBehaviour<BattleScene>.current;
			// Tile distance from owner to target; dividing the tile offset by it gives the step
			// direction, e.g. an offset of (2, 0) at distance 2 looks at the tile one further
			// along x.
			int dist2 = current.GetDistance(owner.tile.index, new IntVector2(target.tileX, target.tileY), null);
			int dirx = target.tileX - owner.tile.tileX;
			int diry = target.tileY - owner.tile.tileY;
			int targetTileX = target.tileX + dirx / dist2;
			int targetTileY = target.tileY + diry / dist2;
			FieldTile creatureTarget = current.field.GetTileAtIndex(targetTileX, targetTileY);
			_cookieClip.Release();
			_cookieClip = null;
			// An enemy on the tile beyond the target selects outputEventWithTarget.
			if (creatureTarget != null && creatureTarget.creature != null && current.IsEnemy(owner, null, creatureTarget.creature, null) && outputEventWithTarget != null)
			{
				_currentEvent = ((!string.IsNullOrEmpty(outputEventWithTarget)) ? outputEventWithTarget : null);
			}
			// Checked after the enemy case, so a blocked path, a missing tile beyond, or an empty
			// tile beyond when outputEventWithoutTarget is set, overrides it with
			// outputEventWithoutTarget.
			if (ShouldStop(target, dist2) || creatureTarget == null || (creatureTarget != null && creatureTarget.creature == null && outputEventWithoutTarget != null))
			{
				_currentEvent = ((!string.IsNullOrEmpty(outputEventWithoutTarget)) ? outputEventWithoutTarget : null);
			}
			// The event stays visible for exactly one frame, then is cleared.
			yield return null;
			_currentEvent = null;
		}
	}

	/// <summary>
	/// Picks the first entry in Utilities.Directions whose signs match the owner-to-target offset,
	/// straight or diagonal, then walks dist tiles from the owner along it and returns true as soon
	/// as a tile's shouldStop accepts the owner; false when no direction matches or nothing stops.
	/// </summary>
	private bool ShouldStop(FieldTile target, int dist)
	{
		int dx = target.tileX - owner.tile.tileX;
		int dy = target.tileY - owner.tile.tileY;
		int direction = -1;
		for (int i = 0; i < Utilities.DirectionCount; i++)
		{
			int stepX = Utilities.Directions[i].x;
			int stepY = Utilities.Directions[i].y;
			if (stepX == 0 && stepY != 0 && dx == 0 && dy / stepY > 0)
			{
				direction = i;
				break;
			}
			if (stepY == 0 && stepX != 0 && dy == 0 && dx / stepX > 0)
			{
				direction = i;
				break;
			}
			if (stepX != 0 && stepY != 0 && dx / stepX > 0 && dy / stepY > 0)
			{
				direction = i;
				break;
			}
		}
		if (direction == -1)
		{
			return false;
		}
		BattleScene current = SingletonBehaviour<BattleScene>.current;
		FieldTile fieldTile = current.field.GetTileAtIndex(owner.tile.index);
		for (int j = 0; j < dist; j++)
		{
			fieldTile = current.field.GetTileAtIndex(fieldTile.index + Utilities.Directions[direction]);
			if (fieldTile.shouldStop(owner))
			{
				return true;
			}
		}
		return false;
	}
}
