// Stand-in for UnityEngine.Object: identity, names, Unity's null semantics once destroyed, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		static readonly List<WeakReference<Object>> s_registry = new List<WeakReference<Object>>();

		int m_InstanceID;
		string m_Name;
		internal bool m_Destroyed;

		public Object()
		{
			m_InstanceID = ++s_nextId;
			if (!(this is GameObject) && !(this is Component))
				s_registry.Add(new WeakReference<Object>(this));
		}

		public virtual string name
		{
			get { return m_Name ?? string.Empty; }
			set { m_Name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_InstanceID; }

		public override int GetHashCode() { return m_InstanceID; }

		public override bool Equals(object other)
		{
			var o = other as Object;
			if (other != null && o == null)
				return false;
			return this == o;
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, b)) return true;
			if (!IsAlive(a) && !IsAlive(b)) return true;
			return false;
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return IsAlive(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			EngineLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, so an asset is destroyed like any other
		/// object, whereas Unity refuses to destroy an asset unless the flag is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (!IsAlive(obj)) return;
			EngineLoop.DestroyNow(obj);
		}

		/// <summary>
		/// For a child object, this stub marks its root as kept across loads, unlike Unity, which
		/// only warns that the call works for root GameObjects and keeps nothing.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
				go = ((Component)target).gameObject;
			if (go != null)
				go.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		internal virtual void OnDestroyInternal() { m_Destroyed = true; }

		internal virtual Object CloneObject()
		{
			var copy = (Object)MemberwiseClone();
			copy.m_InstanceID = ++s_nextId;
			s_registry.Add(new WeakReference<Object>(copy));
			return copy;
		}

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, null); }

		public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, null); }

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Instantiate(original, parent, instantiateInWorldSpace, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, null, false, t => { t.position = position; t.rotation = rotation; });
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Cloner.Instantiate(original, parent, false, t => { t.position = position; t.rotation = rotation; });
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
			{
				foreach (var go in EngineLoop.AllSceneObjects())
				{
					if (!go.activeInHierarchy) continue;
					if (type == typeof(GameObject)) { result.Add(go); continue; }
					foreach (var c in go.m_Components)
						if (type.IsInstanceOfType(c) && !c.m_Destroyed) result.Add(c);
				}
			}
			else
			{
				for (int i = s_registry.Count - 1; i >= 0; i--)
				{
					Object o;
					if (!s_registry[i].TryGetTarget(out o) || o.m_Destroyed) { s_registry.RemoveAt(i); continue; }
					if (type.IsInstanceOfType(o)) result.Add(o);
				}
				result.Reverse();
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = FindObjectsOfType(typeof(T));
			var result = new T[found.Length];
			for (int i = 0; i < found.Length; i++) result[i] = (T)found[i];
			return result;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			var found = FindObjectsOfType(typeof(T));
			return found.Length > 0 ? (T)found[0] : null;
		}
	}
}
