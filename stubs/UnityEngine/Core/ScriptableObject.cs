// Stand-in for UnityEngine.ScriptableObject: created with Awake/OnEnable, destroyed with OnDisable/OnDestroy.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			so.name = string.Empty;
			Messages.Invoke(so, "Awake");
			Messages.Invoke(so, "OnEnable");
			return so;
		}

		internal override void OnDestroyInternal()
		{
			Messages.Invoke(this, "OnDisable");
			Messages.Invoke(this, "OnDestroy");
			base.OnDestroyInternal();
		}
	}
}
