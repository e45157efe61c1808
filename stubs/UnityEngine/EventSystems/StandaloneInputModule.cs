// Stand-in for UnityEngine.EventSystems.StandaloneInputModule: a touch that begins selects the Selectable hit; one that ends over the same object clicks the IPointerClickHandler above it.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	[RequireComponent(typeof(EventSystem))]
	public class StandaloneInputModule : MonoBehaviour
	{
		public bool forceModuleActive;

		readonly Dictionary<int, GameObject> m_Pressed = new Dictionary<int, GameObject>();
		readonly List<RaycastResult> m_Results = new List<RaycastResult>();

		internal void Process()
		{
			var system = GetComponent<EventSystem>();
			// Only touches are read in this stub, while Unity's module also drives mouse input;
			// forceModuleActive is never looked at.
			for (int i = 0; i < Input.touchCount; i++)
			{
				var touch = Input.GetTouch(i);
				if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) continue;
				var data = new PointerEventData(system) { position = touch.position };
				system.RaycastAll(data, m_Results);
				var hit = m_Results.Count > 0 ? m_Results[0].gameObject : null;
				if (touch.phase == TouchPhase.Began)
				{
					m_Pressed[touch.fingerId] = hit;
					var selectable = hit ? hit.GetComponentInParent<Selectable>() : null;
					system.SetSelectedGameObject(selectable && selectable.IsInteractable() ? selectable.gameObject : null);
					continue;
				}
				GameObject pressed;
				if (!m_Pressed.TryGetValue(touch.fingerId, out pressed)) continue;
				m_Pressed.Remove(touch.fingerId);
				if (touch.phase != TouchPhase.Ended || !hit || hit != pressed) continue;
				var handler = hit.GetComponentInParent<IPointerClickHandler>();
				if (handler != null) handler.OnPointerClick(data);
			}
		}
	}
}
