/*
 * Adapts a plain IEnumerator into a pooled IAnimation that can also be iterated. Stepping forwards
 * to the wrapped enumerator and drops it once exhausted, which is what makes isFinished true;
 * Play, SetOwner and SetTarget do nothing. Attaching to an animation sequence retains the pooled
 * instance and releasing the sequence releases it again.
 */
using System.Collections;
using RalteNex;

public class EnumeratorAnimation : PooledObject<EnumeratorAnimation, IEnumerator>, IAnimation, IEnumerator
{
	private IEnumerator _enumerator;

	public bool isFinished => _enumerator == null;

	public string currentEvent => null;

	object IEnumerator.Current => (_enumerator != null) ? _enumerator.Current : null;

	bool IEnumerator.MoveNext()
	{
		if (_enumerator == null)
		{
			return false;
		}
		if (!_enumerator.MoveNext())
		{
			_enumerator = null;
			return false;
		}
		return true;
	}

	void IEnumerator.Reset()
	{
		if (_enumerator != null)
		{
			_enumerator.Reset();
		}
	}

	public static EnumeratorAnimation Acquire(IEnumerator enumerator)
	{
		// Null input yields null rather than a pooled wrapper around nothing.
		if (enumerator == null)
		{
			return null;
		}
		return AcquireInternal(enumerator);
	}

	protected override void Initialize(IEnumerator data)
	{
		_enumerator = data;
	}

	protected override void Cleanup()
	{
		_enumerator = null;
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

	/// <summary>
	/// Stopping only drops the enumerator, which makes isFinished true and later MoveNext calls
	/// return false.
	/// </summary>
	void IAnimation.Stop()
	{
		_enumerator = null;
	}
}
