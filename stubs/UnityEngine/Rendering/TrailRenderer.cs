// Stand-in for UnityEngine.TrailRenderer: a Renderer (enabled flag, materials); no trail is drawn.
namespace UnityEngine
{
	public class TrailRenderer : Renderer
	{
	}
}
