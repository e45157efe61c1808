// Stand-in for UnityEngine.UI.Selectable: automatic navigation up/down to the nearest enabled, interactable selectable, measured between object positions (Unity uses the rectangles' edges).
using System.Collections.Generic;

namespace UnityEngine.UI
{
	public class Selectable : MonoBehaviour
	{
		static readonly List<Selectable> s_Selectables = new List<Selectable>();

		void OnEnable() { s_Selectables.Add(this); }

		void OnDisable() { s_Selectables.Remove(this); }

		/// <summary>
		/// Only the CanvasGroups above decide here, whereas Unity's Selectable.IsInteractable also
		/// requires the selectable's own interactable flag, which this stub lacks.
		/// </summary>
		internal bool IsInteractable() { return CanvasGroup.AllowsInteraction(this); }

		internal virtual void OnDeselected() { }

		public Selectable FindSelectableOnUp() { return FindSelectable(transform.rotation * Vector3.up); }

		public Selectable FindSelectableOnDown() { return FindSelectable(transform.rotation * Vector3.down); }

		Selectable FindSelectable(Vector3 dir)
		{
			Selectable best = null;
			float bestScore = float.NegativeInfinity;
			var pos = transform.position;
			foreach (var s in s_Selectables)
			{
				if (s == this || !s || !s.IsInteractable()) continue;
				var d = s.transform.position - pos;
				float dot = dir.x * d.x + dir.y * d.y + dir.z * d.z;
				if (dot <= 0f) continue;
				float score = dot / d.sqrMagnitude;
				if (score > bestScore)
				{
					bestScore = score;
					best = s;
				}
			}
			return best;
		}
	}
}
