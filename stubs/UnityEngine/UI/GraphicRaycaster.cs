// Stand-in for UnityEngine.UI.GraphicRaycaster: the Graphics of its canvas under the pointer (screen mapped through the canvas camera, else the main one), topmost (last in hierarchy) first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var canvas = GetComponent<Canvas>();
			var camera = canvas != null && canvas.worldCamera ? canvas.worldCamera : Camera.main;
			if (!camera) return;
			var point = camera.ScreenToWorldPoint(eventData.position);
			var graphics = GetComponentsInChildren<Graphic>();
			for (int i = graphics.Length - 1; i >= 0; i--)
				if (graphics[i].enabled && graphics[i].Contains(point))
					resultAppendList.Add(new RaycastResult { gameObject = graphics[i].gameObject });
		}
	}
}
