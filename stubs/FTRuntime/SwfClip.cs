// Stand-in for FTRuntime.SwfClip (Flash Tools): holds the clip asset, the current frame of its first sequence and the tint; nothing is drawn.
using System;
using UnityEngine;

namespace FTRuntime
{
	public class SwfClip : MonoBehaviour
	{
		[SerializeField]
		SwfClipAsset _clip;
		[SerializeField]
		Color _tint = Color.white;
		int _currentFrame;

		public event Action<SwfClip> OnChangeClipEvent;

		public SwfClipAsset clip
		{
			get { return _clip; }
			set
			{
				_clip = value;
				_currentFrame = 0;
				if (OnChangeClipEvent != null)
					OnChangeClipEvent(this);
			}
		}

		public Color tint
		{
			get { return _tint; }
			set { _tint = value; }
		}

		public int currentFrame
		{
			get { return _currentFrame; }
			set { _currentFrame = Mathf.Clamp(value, 0, Mathf.Max(0, frameCount - 1)); }
		}

		internal int frameCount
		{
			get { return _clip && _clip.Sequences.Count > 0 ? _clip.Sequences[0].Frames.Count : 0; }
		}
	}
}
