// Stand-in for UnityEngine.EventSystems.BaseRaycaster: what the event system asks for the objects under a pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class BaseRaycaster : MonoBehaviour
	{
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}
}
