/*
 * Popup showing a duel opponent's name, rating, level and localized faction title. Create spawns
 * it from a prefab and stores the enemy. OnConfigure fills the labels from that stored enemy and
 * wires the close button.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class HeroProfilePopup : Popup
	{
		public PPTextMesh nameLabel;
		public PPTextMesh ratingLabel;
		public PPTextMesh levelLabel;
		public PPTextMesh factionLabel;
		public PPButtonBase closeButton;

		private DuelsEnemy _enemy;

		public static HeroProfilePopup Create(DuelsEnemy enemy)
		{
			var popup = (HeroProfilePopup)Spawn(Resources.Load<HeroProfilePopup>("Prefabs/HeroProfilePopup"));
			popup._enemy = enemy;
			return popup;
		}

		protected override void OnConfigure()
		{
			base.OnConfigure();

			nameLabel.text = _enemy.name;
			ratingLabel.text = _enemy.rating.ToString();
			levelLabel.text = _enemy.level.ToString();
			factionLabel.text = Localization.GetMessage("Factions." + _enemy.faction + ".Title");
			closeButton.Tap = CloseHandler;
		}
	}
}
