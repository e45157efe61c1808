/*
 * Popup where the player types a chat line during a PvP battle. On send, it trims the text,
 * ignores empty input and cuts the text to MaxLength characters. It then passes the text to the
 * local PvP player if there is one, and closes.
 */
using System;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class CustomMessagePopup : Popup
	{
		public const int MaxLength = 60;

		[SerializeField]
		private TextInput _input;
		[SerializeField]
		private PPButtonBase _sendButton;
		[SerializeField]
		private PPButtonBase _closeButton;

		protected override void OnOpen()
		{
			base.OnOpen();

			_closeButton.Tap = CloseHandler;
			_sendButton.Tap = (b) =>
			{
				var text = _input.text.ToString().Trim();
				if (text.Length == 0)
					return;
				if (text.Length > MaxLength)
					text = text.Substring(0, MaxLength);

				var user = SingletonBehaviour<BattleScene>.current != null ? SingletonBehaviour<BattleScene>.current.userPlayer as PvpLocalBattlePlayer : null;
				if (user)
					user.SendChat(text);
				Close();
			};
		}
	}
}
