using System;
using UnityEngine;

namespace RalteNex.Fibers
{
	/// <summary>A persistent behaviour that runs the coroutines of objects that are not behaviours and steps them each frame.</summary>
	public class FiberHost : MonoBehaviour
	{
		public Action<float> onStep;

		public static FiberHost Create(string name)
		{
			var go = new GameObject(name);
			DontDestroyOnLoad(go);
			return go.AddComponent<FiberHost>();
		}

		private void Update()
		{
			if (onStep != null)
				onStep(Time.unscaledDeltaTime);
		}
	}
}
