// Stand-in for UnityEngine.GUIContent: the text and image of an immediate-mode GUI element; nothing is drawn.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text = string.Empty;

		public GUIContent() { }

		public GUIContent(string text) { this.text = text ?? string.Empty; }
	}
}
