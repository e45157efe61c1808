// Stand-in for UnityEngine.Canvas (uGUI): keeps the camera its graphics are placed for; GraphicRaycaster maps the screen through it. Nothing is drawn.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera;
	}
}
