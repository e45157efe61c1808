// Stand-in for Unity's yield instructions and async operations, waited on by the stand-in's coroutine runner.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal string m_MethodName;
		internal IEnumerator m_Routine;
		internal readonly System.Collections.Generic.Stack<IEnumerator> m_Stack = new System.Collections.Generic.Stack<IEnumerator>();
		internal object m_Wait;
		internal float m_ResumeTime;
		internal int m_SteppedFrame = -1;
		internal bool m_Done;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_WaitUntil = -1f;

		public float waitTime { get; set; }

		public WaitForSecondsRealtime(float time) { waitTime = time; }

		public override bool keepWaiting
		{
			get
			{
				if (m_WaitUntil < 0f) m_WaitUntil = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_WaitUntil) return true;
				m_WaitUntil = -1f;
				return false;
			}
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal int m_DoneFrame;

		/// <summary>
		/// isDone below checks only the frame count and ignores allowSceneActivation, unlike Unity,
		/// where a scene load with this set to false never reports done.
		/// </summary>
		public bool allowSceneActivation { get; set; } = true;

		public virtual bool isDone { get { return Time.frameCount >= m_DoneFrame; } }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Func<Object> m_Loader;
		Object m_Asset;
		bool m_Loaded;

		public Object asset
		{
			get
			{
				if (!m_Loaded)
				{
					m_Loaded = true;
					m_Asset = m_Loader();
				}
				return m_Asset;
			}
		}
	}
}
