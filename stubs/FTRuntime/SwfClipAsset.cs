// Stand-in for FTRuntime.SwfClipAsset (Flash Tools): a converted swf clip, its sequences of frames and its frame rate; the frames carry their labels and no meshes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FTRuntime
{
	public class SwfClipAsset : ScriptableObject
	{
		[Serializable]
		public class Frame
		{
			public string[] Labels = new string[0];
		}

		[Serializable]
		public class Sequence
		{
			public string Name = string.Empty;
			public List<Frame> Frames = new List<Frame>();
		}

		public float FrameRate = 24f;
		public List<Sequence> Sequences = new List<Sequence>();
	}
}
