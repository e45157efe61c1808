// Stand-in for UnityEngine.CanvasGroup (uGUI): keeps the alpha; interactable turns off the Selectables below it, up to a group that ignores its parents.
namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool ignoreParentGroups;

		/// <summary>False when a group above the component (to the first that ignores its parents) is not interactable.</summary>
		internal static bool AllowsInteraction(Component c)
		{
			for (var t = c.transform; t != null; t = t.parent)
			{
				var g = t.GetComponent<CanvasGroup>();
				if (g == null || !g.enabled) continue;
				if (!g.interactable) return false;
				if (g.ignoreParentGroups) break;
			}
			return true;
		}
	}
}
