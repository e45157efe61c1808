// Stand-in for UnityEngine.GUISkin: the styles of the immediate-mode GUI; nothing is drawn.
namespace UnityEngine
{
	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle label = new GUIStyle { normal = new GUIStyleState { textColor = new Color(0.9f, 0.9f, 0.9f, 1f) } };
	}
}
