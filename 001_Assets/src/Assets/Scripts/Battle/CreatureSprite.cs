/*
 * Implements Creature on top of a PPSprite: each state change plays a named animation and wraps
 * the sprite's cookie in a SpriteAnimation, whose finished state and first current event come from
 * that cookie. An action started through SetAction is polled in Update, and the creature falls
 * back to idle once it finishes, unless it was marked dead in the meantime.
 */
using UnityEngine;

public class CreatureSprite : Creature
{
	private sealed class SpriteAnimation : IAnimation
	{
		private readonly PPSpriteAnimationCookie _cookie;

		public SpriteAnimation(PPSpriteAnimationCookie cookie)
		{
			_cookie = cookie;
		}

		public bool isFinished
		{
			// A null cookie, from a missing sprite or a failed TryPlay, reads as already finished.
			get { return _cookie == null || _cookie.isFinished; }
		}

		public string currentEvent
		{
			get { return _cookie != null && _cookie.currentEvents.Count > 0 ? _cookie.currentEvents[0] : null; }
		}

		public void SetAnimationSequence(AnimationSequence animationSequence)
		{
		}

		public void ReleaseAnimationSequence(AnimationSequence animationSequence)
		{
		}

		public void SetOwner(CreatureStack stack)
		{
		}

		public void SetTarget(FieldTile tile)
		{
		}

		public void Play()
		{
		}

		public void Stop()
		{
		}
	}

	public PPSprite sprite;

	private SpriteAnimation _action;

	private bool _dead;

	public override void SetIdle()
	{
		_action = null;
		_dead = false;
		Play(idleAnimation);
	}

	public override void SetMoving()
	{
		_action = null;
		Play(MoveAnimation);
	}

	public override void SetAlive()
	{
		SetIdle();
	}

	public override IAnimation SetDead(bool immediate)
	{
		_action = null;
		_dead = true;
		return Play(DeadAnimation);
	}

	public override IAnimation SetAction(string name)
	{
		_action = Play(name);
		return _action;
	}

	public override void SetOpacityController(PPOpacityController controller)
	{
		if (!sprite)
			return;

		// Unregister from the previous controller before switching, so the sprite is not left
		// registered with two controllers.
		if (sprite.opacityController)
			sprite.opacityController.Unregister(sprite);
		sprite.opacityController = controller;
		if (controller)
			controller.Register(sprite);
	}

	private SpriteAnimation Play(string name)
	{
		// When there is no sprite or the name cannot be played, the result still exists but
		// carries no cookie, so it is finished at once.
		if (!sprite || !sprite.TryPlay(name))
			return new SpriteAnimation(null);

		return new SpriteAnimation(sprite.GetCookie());
	}

	private void Update()
	{
		// Only a tracked action triggers the return to idle, and never while dead, so the dead
		// pose stays after SetDead.
		if (_action != null && _action.isFinished && !_dead)
			SetIdle();
	}
}
