using System.Collections.Generic;
using RalteNex;

/// <summary>
/// An object keeping an eye on a sprite animation. On its return, you should call its Release method.
/// </summary>
/// <remarks>
/// When an animation is made to play again, all the associated cookies go live again, reflecting the current
/// state of the animation (e.g. previously fired events will not be fired twice).
/// </remarks>
public class PPSpriteAnimationCookie : PooledObject<PPSpriteAnimationCookie,UnityEngine.Object>
{
    /// <summary>
    /// A flag to see if the animation is done.
    /// </summary>
    public bool isFinished { get; internal set; }
	
	/// <summary>
	/// List of events fired with the most recent RenderFrame() call.
	/// </summary>
	public List<string> currentEvents { get; private set; }

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	public PPSpriteAnimationCookie ()
	{
		// Allocated once per instance; Cleanup clears the list instead of replacing it, so the
		// same list is reused each time the cookie comes back from the pool.
		currentEvents = new List<string>(1);
	}
	
	public static PPSpriteAnimationCookie Acquire ()
	{
		return AcquireInternal (null);
	}

	/// <summary>
	/// Runs when the cookie returns to the pool, so a reacquired cookie starts unfinished and with
	/// no events.
	/// </summary>
	protected override void Cleanup()
	{
		isFinished = false;
		currentEvents.Clear();
	}
}
