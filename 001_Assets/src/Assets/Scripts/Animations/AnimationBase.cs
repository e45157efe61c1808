/*
 * Base for scene animations that can be pooled per prototype prefab. GetAnimation hands out an
 * instance with a reference count of one, and Retain and Release adjust that count. The last
 * Release stops the instance; if it was cloned from a prototype, it is also deactivated and pushed
 * onto that prototype's shared stack for reuse. A prototype already active in the hierarchy is
 * returned as is, with no count reset.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

public abstract class AnimationBase : MonoBehaviour, IAnimation, IRefCountObject
{
	private static readonly Dictionary<AnimationBase, Stack<AnimationBase>> _pools = new Dictionary<AnimationBase, Stack<AnimationBase>>();

	private AnimationBase _prototype;

	private int _refCount;

	public CreatureStack owner { get; protected set; }

	public FieldTile target { get; protected set; }

	public virtual string currentEvent => null;

	public abstract bool isFinished { get; }

	public bool isPooled => (object)_prototype != null;

	public abstract void Play();

	public virtual void Stop()
	{
	}

	public virtual void SetAnimationSequence(AnimationSequence animationSequence)
	{
	}

	public virtual void ReleaseAnimationSequence(AnimationSequence animationSequence)
	{
	}

	public virtual void SetOwner(CreatureStack stack)
	{
		owner = stack;
	}

	public virtual void SetTarget(FieldTile tile)
	{
		target = tile;
	}

	public static AnimationBase GetAnimation(AnimationBase prototype)
	{
		if (!prototype)
		{
			return null;
		}
		if (prototype.gameObject.activeInHierarchy)
		{
			return prototype;
		}
		AnimationBase result = null;
		Stack<AnimationBase> pool;
		if (_pools.TryGetValue(prototype, out pool))
		{
			// Destroyed instances left on the stack test false and are skipped.
			while (!result && pool.Count > 0)
			{
				result = pool.Pop();
			}
		}
		if (!result)
		{
			result = Instantiate(prototype);
			result._prototype = prototype;
		}
		result._refCount = 1;
		result.gameObject.SetActive(true);
		return result;
	}

	IRefCountObject IRefCountObject.Retain()
	{
		_refCount++;
		return this;
	}

	public void Release()
	{
		// A count already at zero makes extra Release calls do nothing.
		if (_refCount == 0 || --_refCount > 0)
		{
			return;
		}
		Stop();
		if (!isPooled || !this)
		{
			return;
		}
		owner = null;
		target = null;
		gameObject.SetActive(false);
		Stack<AnimationBase> pool;
		if (!_pools.TryGetValue(_prototype, out pool))
		{
			_pools[_prototype] = pool = new Stack<AnimationBase>();
		}
		pool.Push(this);
	}
}
