// Stand-in for UnityEngine.MeshRenderer: a Renderer for the mesh of the object's MeshFilter (or TextMesh); nothing is drawn.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
