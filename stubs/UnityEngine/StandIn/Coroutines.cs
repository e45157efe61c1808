// Stand-in for Unity's coroutine scheduler: nested IEnumerators, Coroutine, WaitForSeconds (scaled time),
// custom yield instructions, async operations and end of frame.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	internal static class Coroutines
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
				return null;
			if (!owner || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner ? owner.name : "") + "' is inactive!");
				return null;
			}
			var co = new Coroutine { m_Owner = owner, m_MethodName = methodName, m_Routine = routine };
			co.m_Stack.Push(routine);
			s_Running.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			co.m_SteppedFrame = Time.frameCount;
			co.m_Wait = null;
			while (!co.m_Done)
			{
				var top = co.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
					Finish(co);
					return;
				}
				if (!more)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) Finish(co);
					continue;
				}
				var current = top.Current;
				var nested = current as IEnumerator;
				if (nested != null)
				{
					co.m_Stack.Push(nested);
					continue;
				}
				var wait = current as WaitForSeconds;
				if (wait != null)
					co.m_ResumeTime = Time.time + wait.m_Seconds;
				co.m_Wait = current;
				return;
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			co.m_Stack.Clear();
			s_Running.Remove(co);
		}

		static bool Ready(Coroutine co, bool endOfFrame)
		{
			var wait = co.m_Wait;
			if (wait is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (co.m_SteppedFrame >= Time.frameCount) return false;
			if (wait == null) return true;
			if (wait is WaitForSeconds) return Time.time >= co.m_ResumeTime;
			var other = wait as Coroutine;
			if (other != null) return other.m_Done;
			var op = wait as AsyncOperation;
			if (op != null) return op.isDone;
			return true;
		}

		internal static void Tick(bool endOfFrame)
		{
			foreach (var co in s_Running.ToArray())
			{
				if (co.m_Done) continue;
				if (!co.m_Owner || !co.m_Owner.gameObject.activeInHierarchy)
				{
					Finish(co);
					continue;
				}
				if (Ready(co, endOfFrame)) Step(co);
			}
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (var co in s_Running.ToArray())
				if (co.m_Owner == owner && co.m_Routine == routine) Finish(co);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (var co in s_Running.ToArray())
				if (co.m_Owner == owner && co.m_MethodName == methodName) Finish(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (var co in s_Running.ToArray())
				if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
		}

		internal static void Clear()
		{
			foreach (var co in s_Running.ToArray()) Finish(co);
		}
	}
}
