// Stand-in for Unity's serializer: which fields are serialized, how Instantiate deep-copies them
// (remapping references inside the copied hierarchy), and how type names in views resolve.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
	public static class TypeResolver
	{
		static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();

		static bool s_ReferencesLoaded;

		/// <summary>Loads the assemblies that the loaded ones reference (the game's, before any of its types was touched).</summary>
		static void LoadReferences()
		{
			if (s_ReferencesLoaded) return;
			s_ReferencesLoaded = true;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
				foreach (var reference in asm.GetReferencedAssemblies())
				{
					if (reference.Name.StartsWith("System") || reference.Name.StartsWith("Microsoft")) continue;
					try { Assembly.Load(reference); }
					catch (Exception) { }
				}
		}

		/// <summary>A type by full name, or by simple name if that is unique ("Outer.Inner" or "Outer+Inner" for nested types).</summary>
		public static Type Find(string name)
		{
			Type found;
			if (s_Cache.TryGetValue(name, out found)) return found;
			var plus = name.Replace('.', '+');
			var candidates = new List<Type>();
			LoadReferences();
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				var an = asm.GetName().Name;
				if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "mscorlib" || an == "netstandard" || an.StartsWith("xunit")) continue;
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types)
				{
					if (t.FullName == name) { candidates.Clear(); candidates.Add(t); goto done; }
					var full = t.FullName ?? string.Empty;
					if (t.Name == name || full.EndsWith("." + plus) || full.EndsWith("+" + plus) || full == plus)
						candidates.Add(t);
				}
			}
		done:
			found = candidates.Count >= 1 ? candidates[0] : null;
			if (candidates.Count > 1)
				Debug.LogWarning("Type name '" + name + "' is ambiguous: " + string.Join(", ", candidates.Select(c => c.FullName)));
			s_Cache[name] = found;
			return found;
		}
	}

	internal static class Serialization
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		internal static bool IsStandInType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		/// <summary>The fields Unity would serialize on this type, base classes first.</summary>
		internal static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] result;
			if (s_Fields.TryGetValue(type, out result)) return result;
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				chain.Insert(0, t);
			var list = new List<FieldInfo>();
			foreach (var t in chain)
				foreach (var f in t.GetFields(Flags))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsStatic) continue;
					if (IsStandInType(t) && !t.IsValueType) { list.Add(f); continue; }
					if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
					if (!IsSerializableType(f.FieldType)) continue;
					list.Add(f);
				}
			result = list.ToArray();
			s_Fields[type] = result;
			return result;
		}

		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// Arrays and lists nest here to any depth, so int[][] and List<List<int>> pass. Unity
			// serializes no array or list whose elements are themselves arrays or lists.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (IsStandInType(t) && t.IsValueType) return true;
			// Interface and abstract field types are always refused here, since no
			// [SerializeReference] is looked at; Unity serializes such fields when they carry that
			// attribute.
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition;
		}

		static bool IsPlainSerializableClass(Type t)
		{
			return !t.IsValueType && !t.IsArray && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
				&& !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);
		}

		/// <summary>Unity never leaves a serialized array, list or serializable class null: fill them in.</summary>
		internal static void FillNulls(object target, int depth = 0)
		{
			if (target == null || depth > 7) return;
			foreach (var f in SerializedFields(target.GetType()))
			{
				if (IsStandInType(f.DeclaringType)) continue;
				var t = f.FieldType;
				var v = f.GetValue(target);
				if (v == null)
				{
					if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
					else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
					else if (IsPlainSerializableClass(t) && t.GetConstructor(Type.EmptyTypes) != null)
					{
						v = Activator.CreateInstance(t, true);
						f.SetValue(target, v);
						FillNulls(v, depth + 1);
					}
				}
				else if (IsPlainSerializableClass(t))
					FillNulls(v, depth + 1);
				else if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && !IsStandInType(t))
				{
					FillNulls(v, depth + 1);
					f.SetValue(target, v);
				}
				else if (v is IList list && !(v is Array && t.GetElementType().IsPrimitive))
				{
					var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
					if (IsPlainSerializableClass(et))
						foreach (var item in list) FillNulls(item, depth + 1);
				}
			}
		}

		/// <summary>Copies serialized state from src to dst, references to cloned objects remapped.</summary>
		internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (var f in SerializedFields(src.GetType()))
				f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
			var b = src as Behaviour;
			if (b != null) ((Behaviour)dst).m_Enabled = b.m_Enabled;
		}

		internal static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			var o = v as Object;
			if (!ReferenceEquals(o, null))
			{
				Object mapped;
				return map != null && map.TryGetValue(o, out mapped) ? mapped : o;
			}
			var t = v.GetType();
			// Past depth 7, arrays, lists and plain serializable classes come back as the same
			// instance, so the original and the clone share it. Unity copies serialized classes,
			// arrays and lists by value and does not share them.
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || depth > 7) return v;
			if (IsStandInType(t) && t.IsValueType) return v;
			var arr = v as Array;
			if (arr != null)
			{
				var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CloneValue(arr.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (var item in (IList)v) list.Add(CloneValue(item, map, depth + 1));
				return list;
			}
			if (!IsSerializableType(t)) return t.IsValueType ? v : null;
			var clone = t.IsValueType ? Activator.CreateInstance(t) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			if (!t.IsValueType && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				clone = Activator.CreateInstance(t, true);
			foreach (var f in SerializedFields(t))
				f.SetValue(clone, CloneValue(f.GetValue(v), map, depth + 1));
			return clone;
		}
	}

	internal static class Cloner
	{
		internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Action<Transform> pose)
		{
			if (!original)
				throw new ArgumentException("The Object you want to instantiate is null.");
			var go = original as GameObject;
			var comp = original as Component;
			if (go == null && comp == null)
			{
				var so = original as ScriptableObject;
				if (so != null)
				{
					var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
					Serialization.CopyFields(so, copy, null);
					copy.name = so.name + "(Clone)";
					Messages.Invoke(copy, "Awake");
					Messages.Invoke(copy, "OnEnable");
					return copy;
				}
				var plain = original.CloneObject();
				plain.name = original.name + "(Clone)";
				return plain;
			}
			var source = go ?? comp.gameObject;
			var map = new Dictionary<Object, Object>();
			var root = Copy(source, map);
			root.name = source.name + "(Clone)";
			if (parent != null)
				root.transform.SetParent(parent, worldSpace);
			if (pose != null)
				pose(root.transform);
			EngineLoop.AwakeHierarchy(root);
			return go != null ? (Object)root : map[comp];
		}

		/// <summary>A copy of the hierarchy and its components' serialized fields, references inside it remapped (map: original to copy).</summary>
		internal static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
		{
			var root = CloneHierarchy(source, map);
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					Serialization.CopyFields(pair.Key, pair.Value, map);
			return root;
		}

		static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.name, false);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.layer = src.layer;
			dst.tag = src.tag;
			var st = src.transform;
			var dt = dst.transform;
			dt.localPosition = st.localPosition;
			dt.localRotation = st.localRotation;
			dt.localScale = st.localScale;
			map[src] = dst;
			map[st] = dt;
			foreach (var c in src.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_GameObject = dst;
				dst.m_Components.Add(copy);
				EngineLoop.TrackBehaviour(copy);
				map[c] = copy;
			}
			foreach (var child in st.m_Children)
			{
				var cc = CloneHierarchy(child.gameObject, map);
				EngineLoop.UnregisterRoot(cc);
				cc.transform.m_Parent = dt;
				dt.m_Children.Add(cc.transform);
			}
			return dst;
		}
	}
}
