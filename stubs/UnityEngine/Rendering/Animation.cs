// Stand-in for UnityEngine.Animation (legacy clip player): no animation clips exist here, so Play starts nothing and isPlaying stays false, as Unity does for a component without clips.
namespace UnityEngine
{
	public class Animation : Behaviour
	{
		public bool isPlaying { get { return false; } }

		public bool Play() { return false; }

		public void Stop() { }
	}
}
