// Stand-in for the UnityEngine.Networking namespace, which two files import and none calls into.
namespace UnityEngine.Networking
{
	internal static class UnityWebRequestNamespace
	{
	}
}
