// Stand-in for UnityEngine.AudioClip: a clip's name and length (samples at a frequency); no sound data.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal int m_Samples;
		internal int m_Frequency = 44100;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
		}

		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
	}
}
