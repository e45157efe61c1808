// Stand-in for UnityEngine.AudioListener: the component that hears; nothing is heard.
namespace UnityEngine
{
	public sealed class AudioListener : Behaviour
	{
	}
}
