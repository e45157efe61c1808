// Stand-in for UnityEngine.UI.Text: a Graphic; nothing calls into its text, and nothing is drawn.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
	}
}
