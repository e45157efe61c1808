// Stand-in for UnityEngine.AudioSource: keeps its clip and settings, and plays in simulated time: isPlaying is true after Play()
// until Stop(), or until clip.length/|pitch| seconds have passed when not looping; nothing is heard.
namespace UnityEngine
{
	public sealed class AudioSource : Behaviour
	{
		internal AudioClip m_Clip;
		internal float m_Volume = 1f;
		public float pitch = 1f;
		public bool loop;
		/// <summary>Kept only: the stand-in has no awake for engine components, so a source never starts by itself.</summary>
		public bool playOnAwake = true;
		internal bool m_Playing;
		internal float m_StartedAt;

		public AudioClip clip
		{
			get { return m_Clip; }
			set
			{
				if (!ReferenceEquals(m_Clip, value)) m_Playing = false;
				m_Clip = value;
			}
		}

		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

		/// <summary>Audio runs on unscaled time, as in Unity (Time.timeScale does not slow it).</summary>
		float Elapsed { get { return Time.unscaledTime - m_StartedAt; } }

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || !m_Clip || !isActiveAndEnabled) return false;
				if (loop || pitch == 0f) return true;
				return Elapsed < m_Clip.length / Mathf.Abs(pitch);
			}
		}

		public void Play()
		{
			m_Playing = true;
			m_StartedAt = Time.unscaledTime;
		}

		public void Stop() { m_Playing = false; }
	}
}
