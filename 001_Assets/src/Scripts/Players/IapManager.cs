using RalteNex.GooglePlay.Billing;

namespace BravelandOnline.Core
{
	/// <summary>In-app purchases: the game's side of the store's billing (Google Play on this build).</summary>
	public class IapManager : GlobalSingleton<IapManager>
	{
		protected override void DoAwake()
		{
			GlobalSingleton<GooglePlayBillingManager>.Initialize();
		}
	}
}
