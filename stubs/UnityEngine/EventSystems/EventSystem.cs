// Stand-in for UnityEngine.EventSystems.EventSystem: the current system, the selected object (a Selectable losing it is told), raycasts through all raycasters, its input module run each frame.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }

		GameObject m_Selected;

		public GameObject currentSelectedGameObject { get { return m_Selected; } }

		public void SetSelectedGameObject(GameObject selected)
		{
			if (selected == m_Selected) return;
			var previous = m_Selected;
			m_Selected = selected;
			if (previous)
				foreach (var s in previous.GetComponents<Selectable>()) s.OnDeselected();
		}

		internal void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
			foreach (var raycaster in FindObjectsOfType<BaseRaycaster>())
				if (raycaster.isActiveAndEnabled) raycaster.Raycast(eventData, raycastResults);
		}

		void OnEnable()
		{
			if (current == null) current = this;
		}

		void OnDisable()
		{
			if (current == this) current = null;
		}

		void Update()
		{
			if (current != this) return;
			var module = GetComponent<StandaloneInputModule>();
			if (module && module.isActiveAndEnabled) module.Process();
		}
	}
}
