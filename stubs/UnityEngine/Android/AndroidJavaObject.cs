// Stand-in for UnityEngine.AndroidJavaObject/AndroidJavaClass: the device's Java plug-ins are answered by StandIn.AndroidPlugins,
// chosen by Java class name; any call no plug-in answers returns its type's default.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		internal readonly string m_ClassName;
		internal readonly Dictionary<string, object> m_Fields = new Dictionary<string, object>();

		/// <summary>
		/// The arguments are ignored and no Java object is created, where Unity passes them to the
		/// Java constructor.
		/// </summary>
		public AndroidJavaObject(string className, params object[] args)
		{
			m_ClassName = className;
		}

		internal AndroidJavaObject(string className, Dictionary<string, object> fields)
		{
			m_ClassName = className;
			if (fields != null)
				foreach (var f in fields) m_Fields[f.Key] = f.Value;
		}

		public void Call(string methodName, params object[] args) { AndroidPlugins.Call(this, methodName, args, typeof(void)); }

		public T Call<T>(string methodName, params object[] args) { return Cast<T>(AndroidPlugins.Call(this, methodName, args, typeof(T))); }

		public void CallStatic(string methodName, params object[] args) { AndroidPlugins.Call(this, methodName, args, typeof(void)); }

		public T CallStatic<T>(string methodName, params object[] args) { return Cast<T>(AndroidPlugins.Call(this, methodName, args, typeof(T))); }

		public T Get<T>(string fieldName)
		{
			object v;
			return m_Fields.TryGetValue(fieldName, out v) ? Cast<T>(v) : default(T);
		}

		public T GetStatic<T>(string fieldName) { return Cast<T>(AndroidPlugins.GetStatic(m_ClassName, fieldName, typeof(T))); }

		public void SetStatic<T>(string fieldName, T value) { AndroidPlugins.SetStatic(m_ClassName, fieldName, value); }

		static T Cast<T>(object v)
		{
			if (v == null) return default(T);
			if (v is T) return (T)v;
			return (T)Convert.ChangeType(v, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Does nothing here; Unity releases the Java reference.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className, (Dictionary<string, object>)null) { }
	}
}
