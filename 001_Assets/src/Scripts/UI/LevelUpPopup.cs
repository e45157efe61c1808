/*
 * Popup that raises the player's level and saves in OnPreConfigure, so OnConfigure already reads
 * the new level for both labels.
 */
using RalteNex;

namespace BravelandOnline
{
	public class LevelUpPopup : Popup
	{
		public PPTextMesh levelLabel;
		public PPTextMesh messageLabel;
		public PPButtonBase okButton;

		protected override void OnPreConfigure()
		{
			base.OnPreConfigure();
			// Runs before OnConfigure, which is why the labels show the raised level.
			player.LevelUp();
			player.Save(false);
		}

		protected override void OnConfigure()
		{
			base.OnConfigure();
			levelLabel.text = player.level.ToString();
			messageLabel.text = string.Format(Localization.GetMessage("LevelUpPopup.Message"), player.level);
			okButton.Tap = CloseHandler;
		}
	}
}
