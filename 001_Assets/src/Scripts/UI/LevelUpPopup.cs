using RalteNex;

namespace BravelandOnline
{
	/// <summary>Tells the player of a new level; spawning it takes the next level earned.</summary>
	public class LevelUpPopup : Popup
	{
		public PPTextMesh levelLabel;
		public PPTextMesh messageLabel;
		public PPButtonBase okButton;

		protected override void OnPreConfigure()
		{
			base.OnPreConfigure();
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
