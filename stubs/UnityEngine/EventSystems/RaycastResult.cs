// Stand-in for UnityEngine.EventSystems.RaycastResult: the object a raycaster hit.
namespace UnityEngine.EventSystems
{
	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}
