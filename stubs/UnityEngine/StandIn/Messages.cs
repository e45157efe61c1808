// Stand-in for Unity's message dispatch: Awake, Update, SendMessage and the rest are found by name through reflection,
// private and inherited ones included.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
	public static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

		/// <summary>The instance method of that name taking argCount parameters, looked up the class chain; null if none.</summary>
		public static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			MethodInfo found;
			if (s_Cache.TryGetValue(key, out found)) return found;
			for (var t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
				foreach (var m in t.GetMethods(Flags))
					if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
			s_Cache[key] = found;
			return found;
		}

		/// <summary>Calls a parameterless message if the object has it; exceptions are logged as Unity does.</summary>
		public static object Invoke(object target, string name)
		{
			var m = FindMethod(target.GetType(), name, 0);
			if (m == null) return null;
			return Call(m, target, null);
		}

		static object Call(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}

		/// <summary>SendMessage on one object: every MonoBehaviour with a matching method receives it.</summary>
		internal static bool Send(GameObject go, string name, object value, bool onlyActive)
		{
			if (onlyActive && !go.activeInHierarchy) return false;
			bool received = false;
			foreach (var c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
				var m = FindMethod(c.GetType(), name, 1);
				if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
				{
					Call(m, c, new[] { value });
					received = true;
					continue;
				}
				m = FindMethod(c.GetType(), name, 0);
				if (m != null)
				{
					Call(m, c, null);
					received = true;
				}
			}
			return received;
		}
	}
}
