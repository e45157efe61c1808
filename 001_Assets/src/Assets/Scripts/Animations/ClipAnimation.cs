/*
 * Pooled wrapper that tracks a playing SWF clip controller for a sequence. Initialize subscribes
 * to the clip's change event. currentEvent reports the first frame label passed since the last
 * poll. isFinished turns true once the clip changes, stops playing or Stop is called. Attaching to
 * a sequence retains the wrapper and detaching releases it.
 */
using FTRuntime;
using RalteNex;
using UnityEngine;

public sealed class ClipAnimation : PooledObject<ClipAnimation, SwfClipController>, IAnimation
{
	private SwfClipController _controller;

	private SwfClip _clip;

	private bool _changed;

	private int _lastFrame;

	private int _eventFrame = -1;

	private string _event;

	public static ClipAnimation Acquire(SwfClipController controller)
	{
		return AcquireInternal(controller);
	}

	protected override void Initialize(SwfClipController data)
	{
		_controller = data;
		_clip = data ? data.clip : null;
		_changed = false;
		_eventFrame = -1;
		_event = null;
		if (_clip)
		{
			// Starting one frame back lets the current frame's own label count on the first poll.
			_lastFrame = _clip.currentFrame - 1;
			_clip.OnChangeClipEvent += OnChangeClip;
		}
	}

	protected override void Cleanup()
	{
		if (_clip)
		{
			_clip.OnChangeClipEvent -= OnChangeClip;
		}
		_controller = null;
		_clip = null;
	}

	private void OnChangeClip(SwfClip clip)
	{
		_changed = true;
	}

	public bool isFinished
	{
		get { return _changed || !_controller || !_controller.isPlaying; }
	}

	public string currentEvent
	{
		get
		{
			if (_changed || !_clip || !_clip.clip || _clip.clip.Sequences.Count == 0)
			{
				return null;
			}
			int frame = _clip.currentFrame;
			if (frame != _lastFrame)
			{
				_event = FindLabel(_clip.clip.Sequences[0], _lastFrame, frame);
				_lastFrame = frame;
				_eventFrame = Time.frameCount;
			}
			// A found label is reported only during the Unity frame in which it was found, so
			// repeated polls in that frame agree and later frames get null.
			return _eventFrame == Time.frameCount ? _event : null;
		}
	}

	private static string FindLabel(SwfClipAsset.Sequence sequence, int from, int to)
	{
		int count = sequence.Frames.Count;
		// Walks frames from+1 to to, wrapping modulo count; e.g. count 10, from 8, to 1 checks 9,
		// 0, 1. An empty sequence skips the loop.
		for (int i = from + 1; count > 0; i++)
		{
			int index = i % count;
			string[] labels = sequence.Frames[index].Labels;
			if (labels != null && labels.Length > 0)
			{
				return labels[0];
			}
			if (index == to)
			{
				break;
			}
		}
		return null;
	}

	public void SetAnimationSequence(AnimationSequence animationSequence)
	{
		Retain();
	}

	public void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
		Release();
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
		_changed = true;
	}
}
