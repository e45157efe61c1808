/*
 * Reads a world-map difficulty span from JSON: the start and finish node names plus three factors.
 * Each factor's initializer serves as the fallback, so a missing key leaves it at 1.0.
 */
using LitJson;

namespace BravelandOnline.Core
{
	public class PlayerWorldMapDifficulty
	{
		public string startNode;
		public string finishNode;
		public float beforeFactor = 1.0f;
		public float startFactor = 1.0f;
		public float finishFactor = 1.0f;

		public PlayerWorldMapDifficulty(JValue json)
		{
			startNode = json.String("startNode");
			finishNode = json.String("finishNode");
			beforeFactor = json.Float("beforeFactor", beforeFactor);
			startFactor = json.Float("startFactor", startFactor);
			finishFactor = json.Float("finishFactor", finishFactor);
		}
	}
}
