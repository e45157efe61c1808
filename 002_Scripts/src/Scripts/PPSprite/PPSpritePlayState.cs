/*
 * Holds the per-instance playback state of a sprite animation, including frame timing, loop count,
 * play speed, named event callbacks kept sorted by name, a lazily acquired cookie, and slot
 * handlers and slot states kept sorted by slot index. AddSlotHandler resolves a slot name to an
 * index, makes sure a SlotState exists for it, inserts the handler and may fire it at once.
 * SlotHandlerCallback moves every slot state to CurrentFrame and walks the handler list with one
 * cursor, which works only because both collections share the same index order. Transfer hands the
 * state to another copy, and Cleanup releases it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
		
/// <summary>
/// Internal data structure.
/// </summary>
public struct PPSpritePlayState
{
	/// <summary>
	/// Indexed by the integer value of the event type. A handler runs only when its status equals
	/// the entry. For non-Normal types the status is then incremented, so a handler added with
	/// status 0 can match the entry 0 once, become 1, and then match the entries of 1.
	/// </summary>
	static readonly int[] AllowedInStatus = { 1, 0, 1 };
	
	struct SlotState
	{
		/// <summary>
		/// Bit flags in each per-frame byte of slotData. Every set bit except SlotVisible consumes
		/// one float from slotValuesFloat, always in the order offset x, offset y, scale x, scale
		/// y, rotation, so floatIndex stays aligned only if frames are read strictly in sequence.
		/// </summary>
		const byte SlotVisible = 1;
		const byte SlotOffsetX = 2;
		const byte SlotOffsetY = 4;
		const byte SlotScaleX = 8;
		const byte SlotScaleY = 16;
		const byte SlotRotation = 32;
		
		public int index;         // slot index in the animation
		public int floatIndex;    // next float (relative to the beginning of the slot's range)
		public int frame;         // next frame
		public Vector2 offset;
		public Vector2 scale;
		public float rotation;
		public bool visible;
		
		/// <summary>
		/// Reset ends with Step(1), so a new slot sits at frame 0 with frame 0's data applied.
		/// </summary>
		public static SlotState Create(int index, PPSpriteAnimation animation)
		{
			var slot = new SlotState();
			slot.index = index;
			slot.Reset(animation);
			return slot;
		}
		
		public void Reset(PPSpriteAnimation animation)
		{
			frame = -1;
			floatIndex = 0;
			offset = Vector2.zero;
			scale = Vector2.one;
			rotation = 0f;
			visible = true;
			Step(1, animation);
		}
		
		/// <summary>
		/// Intermediate frames only update floats, and visibility is taken from the last frame
		/// alone. For example, from frame 0, Step(3) reads the bytes at dataStart+1 and +2 inside
		/// the loop and +3 at the end, leaving frame at 3.
		/// </summary>
		public void Step(int frames, PPSpriteAnimation animation)
		{
			if(frames <= 0)
				return;
			var slotData = animation.atlas.slotData;
			var floats = animation.atlas.slotValuesFloat;
			// Starts one before the byte to read, because every read pre-increments it. This is
			// why Reset sets frame to -1.
			int dataIndex = animation.slots[index].dataStart + frame;
			int floatAt = animation.slots[index].floatStart + floatIndex;
			for(; frames > 1; --frames) {
				var data = (byte)slotData[++dataIndex];
				if((data & SlotOffsetX) != 0)
					offset.x = floats[floatAt++];
				if((data & SlotOffsetY) != 0)
					offset.y = floats[floatAt++];
				if((data & SlotScaleX) != 0)
					scale.x = floats[floatAt++];
				if((data & SlotScaleY) != 0)
					scale.y = floats[floatAt++];
				if((data & SlotRotation) != 0)
					rotation = floats[floatAt++];
				++frame;
			}
			var data_ = (byte)slotData[++dataIndex];
			visible = (data_ & SlotVisible) != 0;
			if((data_ & SlotOffsetX) != 0)
				offset.x = floats[floatAt++];
			if((data_ & SlotOffsetY) != 0)
				offset.y = floats[floatAt++];
			if((data_ & SlotScaleX) != 0)
				scale.x = floats[floatAt++];
			if((data_ & SlotScaleY) != 0)
				scale.y = floats[floatAt++];
			if((data_ & SlotRotation) != 0)
				rotation = floats[floatAt++];
			++frame;
			floatIndex = floatAt - animation.slots[index].floatStart;
		}
		
		public void MakeData(PPSpriteSlotEventType type, PPSprite sprite, out PPSpriteSlotEventData data)
		{
			var scl = sprite.scale;
			var off = sprite.offset;
			data.type = type;
			data.visible = visible;
			// The rotation flips sign when exactly one sprite scale axis is negative. For example,
			// with scl (-1,1), a rotation of 30 becomes -30. With an offset of (2,3) and off
			// (5,0), position becomes (3,3).
			data.rotation = Mathf.Sign(scl.x) * Mathf.Sign(scl.y) * rotation;
			data.position = new Vector2(scl.x * offset.x + off.x, scl.y * offset.y + off.y);
			data.scale = new Vector2(scl.x * scale.x, scl.y * scale.y);
		}
	}
	
	struct SlotHandler
	{
		public int index;
		public int status;
		public PPSpriteSlotHandlerCallback callback;
	}
	
	// Any access to following fields must be accompanied by a IsReady check!
	public int Index;
	public PPSpriteAnimation Animation;
	public PPSpriteBundle Bundle;
	public bool Loop;
	public int LoopedTimes;
	public bool IsPlaying;
	public int CurrentFrame;
	public float TimeSinceLastFrame; // in seconds
	public float FrameTime; // in seconds, per frame
	public float PlaySpeed;
	public int PlayTo; // frame to stop playing at
	public bool IsReady; // for PPSpriteInstance: has been initialized
	
	public List<KeyValuePair<string, PPSpriteEventCallback>> events;           // sorted by name
	
	public PPSpriteAnimationCookie cookie;
	
	List<SlotHandler> slotHandlers;   // sorted by index
	SlotState[] slotStates;           // sorted by index
	
	internal PPSpriteAnimationCookie GetCookie()
	{
		// The cookie is created on first request. isFinished starts from IsPlaying, so a cookie
		// fetched after playback stopped already reads as finished.
		if(cookie == null) {
			cookie = PPSpriteAnimationCookie.Acquire();
			cookie.isFinished = !IsPlaying;
		}
		return cookie;
	}
	
	internal void Initialize()
	{
		PlaySpeed = 1f;
	}
	
	internal void Transfer(ref PPSpritePlayState target)
	{
		// After the copy, the source drops its references, so a later Cleanup on the source cannot
		// release or clear the cookie and lists now owned by target.
		target = this;
		cookie = null;
		events = null;
		slotHandlers = null;
		slotStates = null;
		Animation = null;
		Bundle = null;
		IsReady = false;
	}

	internal void Cleanup()
	{
		if(cookie != null) {
			cookie.currentEvents.Clear();
			cookie.isFinished = true;
			cookie.Release();
			cookie = null;
		}
		// The lists are cleared and kept for reuse, while the slotStates array is discarded.
		if(events != null)
			events.Clear();
		if(slotHandlers != null)
			slotHandlers.Clear();
		slotStates = null;
		Animation = null;
		Bundle = null;
		IsReady = false;
	}

	// Add an event
	internal void AddEvent(string name, PPSpriteEventCallback callback)
	{
		if(events == null) {
			events = new List<KeyValuePair<string, PPSpriteEventCallback>>(1) {
				new KeyValuePair<string, PPSpriteEventCallback>(name, callback)
			};
		}
		else {
			// The new entry goes after every existing entry with the same name, so equal names
			// keep their insertion order. For example, with [a,b,b,c], adding b finds index 1,
			// advances to 3 and inserts there.
			int index = BinarySearchFirst(events, name);
			if(index >= 0) {
				++index;
				while(index < events.Count && events[index].Key == name)
					++index;
			}
			else {
				index = ~index;
			}
			events.Insert(index, new KeyValuePair<string, PPSpriteEventCallback>(name, callback));
		}
	}

	// Activate a slot event handler
	internal void AddSlotHandler(string name, PPSpriteSlotHandlerCallback callback, PPSprite sprite, bool activate)
	{
		// Find slot index
		if(Animation == null || Animation.slots == null)
			return;
		// The search runs backward, so if names repeat, the last slot with the name wins.
		int index = Animation.slots.Length - 1;
		for(; index >= 0; --index) {
			if(Animation.slots[index].name == name)
				break;
		}
		if(index < 0)
			return;
		
		// Create a slot state
		int insertIndex;
		if(slotStates == null) {
			slotStates = new SlotState[1] { SlotState.Create(index, Animation) };
			insertIndex = 0;
		}
		else if((insertIndex = BinarySearchFirst(slotStates, index)) < 0) {
			insertIndex = ~insertIndex;
			Array.Resize(ref slotStates, slotStates.Length + 1);
			for(int i = slotStates.Length - 1; i > insertIndex; --i)
				slotStates[i] = slotStates[i - 1];
			slotStates[insertIndex] = SlotState.Create(index, Animation);
		}
		
		// Add a slot handler
		if(slotHandlers == null) {
			slotHandlers = new List<SlotHandler>(1) {
				new SlotHandler { index = index, status = activate ? 1 : 0, callback = callback }
			};
		}
		else {
			// Searching for index+1 yields the position after all handlers of this slot, which
			// appends the new one to them. For example, with indices [0,2,2,5], adding 2 searches
			// for 3, gets ~3, and inserts at 3.
			int where = BinarySearchFirst(slotHandlers, index + 1);
			if(where < 0)
				where = ~where;
			slotHandlers.Insert(where, new SlotHandler { index = index, status = activate ? 1 : 0, callback = callback });
		}
		
		// Should activate the event now?
		if(activate) {
			PPSpriteSlotEventData eventData;
			slotStates[insertIndex].MakeData(PPSpriteSlotEventType.Started, sprite, out eventData);
			callback(name, sprite, ref eventData);
		}
	}
	
	// Activate slot event handlers (throw events)
	internal void SlotHandlerCallback(PPSpriteSlotEventType type, PPSprite sprite, bool force)
	{
		if(slotStates == null)
			return;
		var slots = slotStates;
		var handlers = slotHandlers;
		int index = 0;
		PPSpriteSlotEventData eventData;
		int currentFrame = CurrentFrame;
		for(int i = 0; i < slots.Length; ++i) {
			bool atStart;
			// Playback moved backward, for example on a loop, so the slot replays from frame 0.
			// atStart is also true whenever the slot must advance, and Normal events fire only
			// then or when forced.
			if(currentFrame < slots[i].frame) {
				slots[i].Reset(Animation);
				atStart = true;
			} else {
				atStart = currentFrame > slots[i].frame;
			}
			// The step is capped at the last frame. For example, with frameCount 10, slot frame 0
			// and currentFrame 15, the step is min(15, 9) = 9.
			var step = Mathf.Min(currentFrame - slots[i].frame, Animation.frameCount - slots[i].frame - 1);
			if(step > 0)
				slots[i].Step(step, Animation);
			var slotName = Animation.slots[slots[i].index].name;
			slots[i].MakeData(type, sprite, out eventData);
			while(index < handlers.Count && handlers[index].index == slots[i].index) {
				var handler = handlers[index];
				if(handler.status == AllowedInStatus[(int)type]) {
					// List indexing returns a struct copy, so the updated status must be written
					// back as a new element.
					if(type != PPSpriteSlotEventType.Normal)
						handlers[index] = new SlotHandler {
							index = handler.index,
							status = handler.status + 1,
							callback = handler.callback
						};
					if(atStart || force || type != PPSpriteSlotEventType.Normal)
						handlers[index].callback(slotName, sprite, ref eventData);
				}
				++index;
			}
		}
	}
	
	internal void RefreshSlots(PPSprite sprite)
	{
		if(!IsReady || slotHandlers == null)
			return;
		// force makes every Normal-status handler fire even when its slot did not change frame.
		SlotHandlerCallback(PPSpriteSlotEventType.Normal, sprite, true);
	}
	
	private static int BinarySearchFirst(SlotState[] list, int index)
	{
		// Keeps list[lo] < index <= list[hi]. The result is the first matching position, or the
		// bitwise complement of the insertion point.
		int lo = -1, hi = list.Length;
		while(lo + 1 != hi) {
			var mid = (lo + hi) / 2;
			if(list[mid].index - index < 0)
				lo = mid;
			else
				hi = mid;
		}
		if(hi >= list.Length)
			return ~list.Length;
		if(list[hi].index != index)
			return ~hi;
		return hi;
	}
	
	internal static int BinarySearchFirst<T>(List<KeyValuePair<string, T>> list, string value)
	{
		int lo = -1, hi = list.Count;
		while(lo + 1 != hi) {
			var mid = (lo + hi) / 2;
			// AddEvent relies on this invariant-culture ordering, so inserts and searches sort the
			// list the same way.
			if(StringComparer.InvariantCulture.Compare(list[mid].Key, value) < 0)
				lo = mid;
			else
				hi = mid;
		}
		if(hi >= list.Count)
			return ~list.Count;
		if(StringComparer.InvariantCulture.Compare(list[hi].Key, value) != 0)
			return ~hi;
		return hi;
	}
	
	private static int BinarySearchFirst(List<SlotHandler> list, int index)
	{
		int lo = -1, hi = list.Count;
		while(lo + 1 != hi) {
			var mid = (lo + hi) / 2;
			if(list[mid].index - index < 0)
				lo = mid;
			else
				hi = mid;
		}
		if(hi >= list.Count)
			return ~list.Count;
		if(list[hi].index != index)
			return ~hi;
		return hi;
	}
}
