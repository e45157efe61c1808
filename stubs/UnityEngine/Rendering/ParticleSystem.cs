// Stand-in for UnityEngine.ParticleSystem: keeps its main settings and play state; a system plays for main.duration of simulated
// game time (at main.simulationSpeed) unless it loops, and is alive while it plays or is paused mid-run; no particle is made.
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1,
	}

	public sealed class ParticleSystem : Component
	{
		enum State { Stopped, Playing, Paused }

		// Main module settings, with Unity's defaults (views may set them by these names).
		internal float duration = 5f;
		internal bool loop = true;
		internal bool playOnAwake = true;
		internal float simulationSpeed = 1f;

		State m_State;
		float m_Elapsed;
		float m_ResumedAt;
		/// <summary>Play, Stop, Clear or Simulate was called. Until then a playOnAwake system counts as playing from the first time it is asked while active (the stand-in has no awake for plain components).</summary>
		bool m_Touched;

		public struct MainModule
		{
			readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system) { m_System = system; }

			public bool loop { get { return m_System.loop; } set { m_System.loop = value; } }

			public bool playOnAwake { get { return m_System.playOnAwake; } set { m_System.playOnAwake = value; } }
		}

		public MainModule main { get { return new MainModule(this); } }

		void Wake()
		{
			if (m_Touched || !playOnAwake || gameObject == null || !gameObject.activeInHierarchy) return;
			m_Touched = true;
			Begin(0f);
		}

		void Begin(float elapsed)
		{
			m_State = State.Playing;
			m_Elapsed = elapsed;
			m_ResumedAt = Time.time;
		}

		float Elapsed
		{
			get { return m_State == State.Playing ? m_Elapsed + (Time.time - m_ResumedAt) * simulationSpeed : m_Elapsed; }
		}

		bool Running { get { return loop || Elapsed < duration; } }

		bool Active { get { return gameObject != null && gameObject.activeInHierarchy; } }

		public bool isPlaying { get { Wake(); return m_State == State.Playing && Active && Running; } }

		ParticleSystem[] Family(bool withChildren)
		{
			return withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (var ps in Family(withChildren)) ps.PlaySelf();
		}

		void PlaySelf()
		{
			Wake();
			m_Touched = true;
			if (m_State == State.Paused) { m_State = State.Playing; m_ResumedAt = Time.time; }
			else if (m_State == State.Stopped || !Running) Begin(0f);
		}

		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }

		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (var ps in Family(withChildren))
			{
				ps.m_Touched = true;
				ps.m_State = State.Stopped;
				ps.m_Elapsed = 0f;
			}
		}

		public void Clear() { Clear(true); }

		/// <summary>Removes the particles: a stopped system is no longer alive; a playing one goes on.</summary>
		public void Clear(bool withChildren)
		{
			foreach (var ps in Family(withChildren))
			{
				ps.Wake();
				ps.m_Touched = true;
				if (ps.m_State == State.Paused) { ps.m_State = State.Stopped; ps.m_Elapsed = 0f; }
			}
		}

		public void Simulate(float t) { Simulate(t, true, true, true); }

		/// <summary>Fast-forwards by t seconds and leaves the system paused there, as Unity does.</summary>
		public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
		{
			foreach (var ps in Family(withChildren))
			{
				ps.m_Touched = true;
				float from = restart || ps.m_State == State.Stopped ? 0f : ps.Elapsed;
				ps.m_Elapsed = from + t * ps.simulationSpeed;
				ps.m_State = State.Paused;
			}
		}

		public bool IsAlive() { return IsAlive(true); }

		public bool IsAlive(bool withChildren)
		{
			foreach (var ps in Family(withChildren))
			{
				ps.Wake();
				if (ps.m_State != State.Stopped && ps.Active && ps.Running) return true;
			}
			return false;
		}
	}
}
