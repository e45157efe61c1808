// Stand-in for FTRuntime.SwfClipController (Flash Tools): plays the SwfClip beside it, advancing its frames over simulated time at the clip's frame rate.
using UnityEngine;

namespace FTRuntime
{
	[RequireComponent(typeof(SwfClip))]
	public class SwfClipController : MonoBehaviour
	{
		public enum LoopModes
		{
			Once,
			Loop
		}

		public LoopModes loopMode = LoopModes.Once;
		public float rateScale = 1f;

		float _tick;
		bool _playing;

		public bool isPlaying
		{
			get { return _playing; }
		}

		public SwfClip clip
		{
			get { return GetComponent<SwfClip>(); }
		}

		public void Play(bool rewind = true)
		{
			if (rewind)
				clip.currentFrame = 0;
			_tick = 0f;
			_playing = true;
		}

		void Update()
		{
			var c = clip;
			if (!_playing || !c || !c.clip)
				return;
			_tick += Time.deltaTime * rateScale * c.clip.FrameRate;
			for (; _tick >= 1f && _playing; _tick -= 1f)
			{
				if (c.currentFrame < c.frameCount - 1)
					c.currentFrame++;
				else if (loopMode == LoopModes.Loop)
					c.currentFrame = 0;
				else
					_playing = false;
			}
		}
	}
}
