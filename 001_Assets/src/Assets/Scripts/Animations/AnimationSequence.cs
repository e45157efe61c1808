/*
 * Groups the animations of one action so callers can poll them together. Monitor or Play registers
 * an animation and attaches it to the sequence. ScanEvents collects each animation's event label
 * when it changes, and CheckFinished needs every registered animation to be done. Cleanup detaches
 * every animation, releases pooled AnimationBase instances and clears the per-sequence extras
 * store.
 */
using System.Collections.Generic;
using RalteNex;

public sealed class AnimationSequence : PooledObject<AnimationSequence, object>
{
	private readonly List<IAnimation> _animations = new List<IAnimation>();

	private readonly List<string> _lastEvents = new List<string>();

	private readonly List<string> _currentEvents = new List<string>();

	private readonly Dictionary<ActionExtraParameter, object> _extras = new Dictionary<ActionExtraParameter, object>();

	public List<string> currentEvents
	{
		get { return _currentEvents; }
	}

	public static AnimationSequence Acquire()
	{
		return AcquireInternal(null);
	}

	public void Monitor(IAnimation animation)
	{
		if (animation == null)
		{
			return;
		}
		animation.SetAnimationSequence(this);
		_animations.Add(animation);
		// _lastEvents stays index-aligned with _animations; starting at null means the first
		// non-null label counts as new.
		_lastEvents.Add(null);
	}

	public void Play(IAnimation animation, CreatureStack owner, FieldTile target)
	{
		if (animation == null)
		{
			return;
		}
		Monitor(animation);
		animation.SetOwner(owner);
		animation.SetTarget(target);
		animation.Play();
	}

	public bool ScanEvents()
	{
		_currentEvents.Clear();
		for (int i = 0; i < _animations.Count; i++)
		{
			string e = _animations[i].currentEvent;
			// Only a changed label is reported, so a label still showing on a later scan is not
			// reported twice, and a change back to null resets the slot without reporting
			// anything.
			if (e == _lastEvents[i])
			{
				continue;
			}
			_lastEvents[i] = e;
			if (!string.IsNullOrEmpty(e))
			{
				_currentEvents.Add(e);
			}
		}
		return _currentEvents.Count > 0;
	}

	public object GetExtra(ActionExtraParameter parameter)
	{
		object value;
		return _extras.TryGetValue(parameter, out value) ? value : null;
	}

	public void SetExtra(ActionExtraParameter parameter, object value)
	{
		_extras[parameter] = value;
	}

	public bool CheckFinished()
	{
		for (int i = 0; i < _animations.Count; i++)
		{
			if (!_animations[i].isFinished)
			{
				return false;
			}
		}
		return true;
	}

	protected override void Cleanup()
	{
		for (int i = 0; i < _animations.Count; i++)
		{
			_animations[i].ReleaseAnimationSequence(this);
			AnimationBase pooled = _animations[i] as AnimationBase;
			if (pooled != null && pooled.isPooled)
			{
				pooled.Release();
			}
		}
		_animations.Clear();
		_lastEvents.Clear();
		_currentEvents.Clear();
		_extras.Clear();
	}
}
