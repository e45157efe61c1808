// Stand-in for the Adjust SDK's attribution data (com.adjust.sdk.AdjustAttribution): the install attribution fields; nothing is tracked.
namespace com.adjust.sdk
{
	public class AdjustAttribution
	{
		public string trackerToken;
		public string trackerName;
		public string network;
		public string campaign;
		public string adgroup;
		public string creative;
		public string clickLabel;
	}
}
