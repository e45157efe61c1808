// Stand-in for UnityEngine.EventSystems.PointerEventData: a pointer's screen position, for the event system that made it.
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		/// <summary>
		/// The event system is dropped, unlike Unity, which keeps it.
		/// </summary>
		public PointerEventData(EventSystem eventSystem)
		{
		}

		public Vector2 position { get; set; }
	}
}
