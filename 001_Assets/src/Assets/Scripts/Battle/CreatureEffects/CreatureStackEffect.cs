/*
 * Defines the runtime side of a creature stack effect. A CreatureStackEffect attached to one
 * target stack holds its cookies, one per application. It has virtual hooks for attributes,
 * actions, damage, death, turns and movement, and by default these do nothing, allow, or return
 * null. The generic layers add a typed cookie list, with Activate on the first cookie and
 * Deactivate after the last, and keep the builder that created the effect. While attached, each
 * cookie points back to its effect, and cumulative cookies mark the target's attributes dirty as
 * they join or leave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreatureStackEffectDescription
{
	public PPSpriteBundle iconBundle;
	
	public string iconSprite;

	public string title;

	public string text;

	/// <summary>
	/// The default scale is 1; the builders in these files pass their own, defaulting to 0.5.
	/// </summary>
	public float iconScale = 1f;
}

public abstract class CreatureStackEffect
{
	public CreatureStack target;

	public int lastRoundActivated;

	public abstract string id
	{
		get;
	}

	public bool activateOnWaiting
	{
		get;
		set;
	}

	public bool activateBeforeTurn
	{
		get;
		set;
	}

	public CreatureStackEffectFlags flags
	{
		get;
		set;
	}

	public abstract bool isActive
	{
		get;
	}

	public abstract CreatureStackEffectType type
	{
		get;
	}

	public virtual bool hasDescription
	{
		get
		{
			return false;
		}
	}

	public abstract CreatureStackEffectIndication GetIndication();

    public virtual CreatureStackEffectDescription GetDescription()
    {
		return null;
    }

    public virtual void AddCookie(CreatureStackEffectCookie cookie)
	{
		// empty
	}

	public virtual void RemoveCookie(CreatureStackEffectCookie cookie)
    {
		// empty
    }

	public virtual void FillCookies(List< CreatureStackEffectCookie > cookieList)
	{
		// empty
	}

	public virtual void Clean()
	{
		// empty
	}

	public virtual void Affect(CreatureAttributes attributes)
	{
		// empty
	}

	public virtual void BeforeSendAction(ActionBase action, CreatureStack target, ref ActionState state)
	{
		// empty
	}

	public virtual void BeforeReceiveAction(CreatureStack source, ActionBase action, ref ActionState state, AnimationSequence animationSequence)
	{
		// empty
	}

	public virtual void AffectDealtDamage(ActionBase action, CreatureStack target, ref DamageInput damage)
	{
		// empty
	}

	public virtual void AffectDealtDamageValue(ActionBase action, CreatureStack target, bool critical, ActionDamageType type, ref int value)
	{
		// empty
	}

	public virtual void AffectTakenDamage(CreatureStack source, ActionBase action, ref DamageInput damage)
	{
		// empty
	}

	public virtual void AffectTakenDamageValue(CreatureStack source, ActionBase action, bool critical, ActionDamageType type, ref int value)
	{
		// empty
	}

	public virtual void OnDamageDealt(ActionBase action, CreatureStack target, int value, bool critical, AnimationSequence animationSequence)
	{
		// empty
	}

	public virtual void OnDamageTaken(CreatureStack source, ActionBase action, int value, bool critical, AnimationSequence animationSequence)
	{
		// empty
	}

    public virtual void OnDeath(CreatureStack killer, ActionBase action, AnimationSequence animationSequence, out bool preventAfterDeath, out AfterDeathHandler afterDeath)
    {
		// By default death is not changed and no after-death handler is supplied.
		preventAfterDeath = false;
		afterDeath = null;
    }

	public virtual bool ShouldReceiveRetaliation(CreatureStack source, AnimationSequence animationSequence)
	{
		// By default retaliation is allowed.
		return true;
	}

    public virtual void OnGlobalDeath(CreatureStack victim, CreatureStack killer, ActionBase action, AnimationSequence animationSequence)
    {
		// empty
    }

    public virtual void OnActionAnimationStart(ActionBase action, AnimationSequence animationSequence)
    {
		// empty
    }

    public virtual ActionFilterTargetReason CheckIncomingEffect(CreatureStackEffectBuilder eff)
    {
		return ActionFilterTargetReason.None;
    }

    public virtual IEnumerator OnBeforeNewTurn(AnimationSequence animationSequence)
	{
		return null;
	}

	public virtual IEnumerator OnNewTurn(AnimationSequence animationSequence)
	{
		return null;
	}

	/// <summary>
	/// Activate and Deactivate mark attributes dirty. Overrides that don't call base, such as the
	/// empty ones in these builders, skip this.
	/// </summary>
	public virtual void Activate()
	{
		target.SetAttributesDirty();
	}

	public virtual void Deactivate()
	{
		target.SetAttributesDirty();
	}

	public virtual CreatureStackEffectVisual GetVisualization()
	{
		return null;
	}

	public virtual IEnumerator OnBeginMove(FieldTile from, FieldTile to)
	{
		return null;
	}

	public virtual IEnumerator OnEndMove(FieldTile from, FieldTile to, FieldTile stopTile)
	{
		return null;
	}
}

public abstract class CreatureStackEffect< T > : CreatureStackEffect where T : CreatureStackEffectCookie
{
	/// <summary>
	/// The list starts with a capacity of 2.
	/// </summary>
	protected readonly List< T > cookies = new List< T >(2);

	public override bool isActive
	{
		get
		{
			return cookies.Count > 0;
		}
	}

	public override void AddCookie(CreatureStackEffectCookie cookie)
	{
		if(cookie == null)
		{
			throw new System.ArgumentNullException("cookie");
		}
		
		// The back reference is set before Activate and OnAdded, because a cumulative cookie's
		// OnAdded reads effect.target.
		cookie.effect = this;
		// The cast throws InvalidCastException if the cookie is not a T.
		cookies.Add((T)cookie);

		// Activate runs only when the count goes from 0 to 1, not for later cookies.
		if(cookies.Count == 1)
		{
			Activate();
		}
		cookie.OnAdded();
	}

	public override void RemoveCookie(CreatureStackEffectCookie cookie)
	{
		if(cookie == null)
		{
			return;
		}

		// A cookie that is not in the list is ignored. OnRemoved runs before effect is cleared,
		// because a cumulative cookie's OnRemoved reads effect.target.
		if(cookies.Remove((T)cookie))
		{
			cookie.OnRemoved();
			cookie.effect = null;
			if(cookies.Count == 0)
			{
				Deactivate();
			}
		}
	}

	public override void FillCookies(List< CreatureStackEffectCookie > cookieList)
	{
		for(var i = 0; i < cookies.Count; i ++)
		{
			cookieList.Add(cookies[i]);
		}
	}

	public override void Clean()
	{
		// An empty list returns early, so Deactivate does not run for an effect that is already
		// inactive.
		if(cookies.Count == 0)
		{
			return ;
		}

		foreach(var cookie in cookies)
		{
			cookie.OnRemoved();
			cookie.effect = null;
		}
		// Deactivate runs once, after every cookie has been notified and dropped.
		cookies.Clear();
		Deactivate();
	}

	public override CreatureStackEffectIndication GetIndication()
	{
		var indication = CreatureStackEffectIndication.None;
		// Cookies are read newest first and None is skipped. Positive, None, Negative gives Both;
		// Positive, Positive gives Positive; all None gives None.
		for(var i = cookies.Count - 1; i >= 0; i--)
		{
			var cookieIndication = cookies[i].indication;
			if(cookieIndication == CreatureStackEffectIndication.None)
			{
				continue ;
			}

			if(indication == CreatureStackEffectIndication.None)
			{
				indication = cookieIndication;
			}
			else if(indication != cookieIndication)
			{
				indication = CreatureStackEffectIndication.Both;
				break;
			}
		}
		return indication;
	}
}

public abstract class CreatureStackEffect< T1, T2 > : CreatureStackEffect< T2 >
	where T1 : CreatureStackEffectBuilder
	where T2 : CreatureStackEffectCookie
{
	protected readonly T1 builder;

	public CreatureStackEffect(T1 builder)
	{
		this.builder = builder;
	}
	
	public override string id
	{
		get
		{
			return builder.className;
		}
	}

	public override CreatureStackEffectVisual GetVisualization()
	{
		// The cast makes the check use Unity's null comparison, which is also false for a
		// destroyed builder. A comparison on the generic T1 would test the reference only.
		return ((UnityEngine.Object)builder != null) ? builder.visualization : null;
	}
}

public abstract class CreatureStackEffectCookie
{
	public CreatureStackEffectIndication indication;

	public CreatureStackEffect effect;

    public BattlePlayerBase player;

    public int roundProcessed;

    /// <summary>
    /// count defaults to 1. BurnEffect passes it to TakeActionDamage.
    /// </summary>
    public int count = 1;

    public abstract string id
    {
        get;
    }

    /// <summary>
    /// By default a cookie is over at its first check unless a subclass overrides this.
    /// </summary>
    public virtual bool IsOver()
	{
		return true;
	}

    public virtual void OnAdded()
    {
		// empty
    }

    public virtual void OnRemoved()
    {
		// empty
    }

	public virtual void OnNewTurn()
	{
		// empty
	}
}

public abstract class CumulativeCreatureStackEffectCookie : CreatureStackEffectCookie
{
	public override void OnAdded()
	{
		effect.target.SetAttributesDirty();
	}

	public override void OnRemoved()
	{
		effect.target.SetAttributesDirty();
	}
}
