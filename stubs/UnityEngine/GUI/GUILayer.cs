// Stand-in for UnityEngine.GUILayer (removed from Unity, still looked up by PPDebug): marks a camera that shows the immediate-mode GUI; nothing is drawn.
namespace UnityEngine
{
	public sealed class GUILayer : Behaviour
	{
	}
}
