/*
 * A PvP battle configuration for friendly matches. It has medals turned off, its own category and
 * log id, and builds its battle result by passing zero for both values to the base.
 */
using LitJson;

namespace BravelandOnline
{
	public class FriendlyPvpBattleConfiguration : PvpBattleConfiguration
	{
		public FriendlyPvpBattleConfiguration(WebSocketConnection connection, JValue message)
			: base(connection, message)
		{
			// This is set after the base constructor has run, so it replaces whatever the base
			// set.
			_allowMedals = false;
		}

		public override string category
		{
			get { return "FriendlyPvP"; }
		}

		public override string playerLogId
		{
			get { return "friendly_pvp"; }
		}

		public override void ConfigureBattleResult(BattleScene scene)
		{
			ConfigureBattleResultBase(scene, 0f, 0f);
		}
	}
}
