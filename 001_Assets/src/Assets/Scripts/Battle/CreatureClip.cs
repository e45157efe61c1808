/*
 * Creature drawn by an SWF clip controller, with a small state machine: idle and moving loop,
 * action and dead play once. Each Play releases the previous ClipAnimation handle, looks up the
 * clip by name in the creature's swf and returns a new handle. If the clip or controller is
 * missing, that handle is acquired with null. Update returns to idle when an action finishes and
 * occasionally plays the rare idle animation.
 */
using System;
using FTRuntime;
using UnityEngine;

public class CreatureClip : Creature
{
	private enum State
	{
		Idle,
		Moving,
		Action,
		Dead
	}

	public string creatureSwf;

	public SwfClipController clipController;

	public SwfClipOpacity clipOpacity;

	public float rareIdleInterval = 8f;

	private State _state;

	private float _idleTime;

	public ClipAnimation lastClipAnimation { get; private set; }

	public override void SetIdle()
	{
		_state = State.Idle;
		_idleTime = 0f;
		Play(idleAnimation, true);
	}

	public override void SetMoving()
	{
		_state = State.Moving;
		Play(MoveAnimation, true);
	}

	public override void SetAlive()
	{
		SetIdle();
	}

	public override IAnimation SetDead(bool immediate)
	{
		_state = State.Dead;
		var animation = Play(DeadAnimation, false);
		// Immediate death sets currentFrame to int.MaxValue instead of playing the death clip from
		// the start.
		if (immediate && clipController && clipController.clip && clipController.clip.clip)
			clipController.clip.currentFrame = int.MaxValue;
		return animation;
	}

	public override IAnimation SetAction(string name)
	{
		_state = State.Action;
		return Play(name, false);
	}

	public override void SetOpacityController(PPOpacityController controller)
	{
		if (!clipOpacity)
			return;

		// The old controller is unregistered first so the clip is never registered with two
		// controllers.
		if (clipOpacity.opacityController)
			clipOpacity.opacityController.Unregister(clipOpacity);
		clipOpacity.opacityController = controller;
		if (controller)
			controller.Register(clipOpacity);
	}

	public void SetZ(float z, bool offset)
	{
		var position = transform.position;
		position.z = offset ? position.z + z : z;
		transform.position = position;
	}

	private ClipAnimation Play(string name, bool loop)
	{
		if (lastClipAnimation != null)
		{
			lastClipAnimation.Release();
			lastClipAnimation = null;
		}

		var swf = CreatureSwf.Find(creatureSwf);
		var info = swf ? swf.FindClipAsset(name) : null;
		if (info == null || !clipController || !clipController.clip)
		{
			lastClipAnimation = ClipAnimation.Acquire(null);
			return lastClipAnimation;
		}

		clipController.clip.clip = info.asset;
		// Idle and move force looping; one-shot clips use the clip's own loop mode.
		clipController.loopMode = loop ? SwfClipController.LoopModes.Loop : info.loopMode;
		clipController.Play(true);
		lastClipAnimation = ClipAnimation.Acquire(clipController);
		return lastClipAnimation;
	}

	private void Update()
	{
		// A null handle also counts as finished, so the creature goes straight back to idle.
		if (_state == State.Action && (lastClipAnimation == null || lastClipAnimation.isFinished))
		{
			SetIdle();
		}
		else if (_state == State.Idle && !string.IsNullOrEmpty(rareIdleAnimation))
		{
			_idleTime += Time.deltaTime;
			// After rareIdleInterval seconds there is a 50% chance to play the rare idle; a miss
			// resets the timer. A hit switches to the Action state, and SetIdle resets the timer
			// once that animation finishes.
			if (_idleTime >= rareIdleInterval && UnityEngine.Random.value < 0.5f)
				SetAction(rareIdleAnimation);
			else if (_idleTime >= rareIdleInterval)
				_idleTime = 0f;
		}
	}
}
