/*
 * Popup that builds one button per entry in PvpBattleConfiguration.ChatMessages. Entries starting
 * with '!' become emoticon buttons in a row at y 205. Entries starting with '#' become a
 * custom-message button, only in raid boss battles. All other entries become text buttons stacked
 * downward. Tapping a text or emoticon button reports its index through onPick and closes the
 * popup.
 */
using System;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class PvpChatPopup : Popup
	{
		[SerializeField]
		private PPButtonBase _closeButton;
		[SerializeField]
		private Transform _buttonsContainer;
		[SerializeField]
		private float _buttonsSpacing;
        [SerializeField]
		private float _emoticonsSpacing;
		[SerializeField]
		private PPButtonBase _buttonPrototype;
		[SerializeField]
		private PPButtonBase _emoticonButtonPrototype;
		public CustomMessagePopup customMessagePopupPrototype;
		private const float RaidbossBattleButtonSpacing = 68f;

		public Action<int> onPick { get; set; }

		protected override void OnConfigure()
		{
			base.OnConfigure();
			var p = new Vector3();
			if (SingletonBehaviour<BattleScene>.current != null && SingletonBehaviour<BattleScene>.current.isRaidbossBattle)
			{
				_buttonsSpacing = RaidbossBattleButtonSpacing;
				// Sets the top button's y so the text column sits around the origin. Raid boss
				// battles use a spacing of 68 and count - 1. With 6 such entries that gives 0.282
				// × 68 × 5 = 95.88.
				p.y = 0.282f * _buttonsSpacing * (GetNormalMessagesNum() - 1);
			}
			else
			{
				p.y = 0.282f * _buttonsSpacing * (GetNormalMessagesNum() - 2);
			}
            var sp = new Vector3();
			sp.y = 205f;
			// Sets the first emoticon's x; each later emoticon moves left by one spacing. With
			// spacing 40, 10 entries and 6 non-emoticons, the start is 0.5 × 40 × 3 = 60, so the
			// four emoticons sit at 60, 20, -20 and -60.
			sp.x = 0.5f * _emoticonsSpacing * (PvpBattleConfiguration.ChatMessages.Length - GetNormalMessagesNum() - 1);

			for (var i = 0; i < PvpBattleConfiguration.ChatMessages.Length; ++i)
			{
				var msg = PvpBattleConfiguration.ChatMessages[i];
				PPButtonBase button = null;
				if (IsCustomMessage(msg))
				{
					if (SingletonBehaviour<BattleScene>.current != null && SingletonBehaviour<BattleScene>.current.isRaidbossBattle)
					{
						button = Instantiate(_buttonPrototype, _buttonsContainer);
						button.gameObject.SetActive(true);
						button.transform.Find("Text").GetComponent<PPTextMesh>().SetLocalizedText("BattlePhrases.CustomMessage.Text");
						button.transform.localPosition = p;
						p.y -= _buttonsSpacing;
						button.Index = i;
						// This button opens the custom-message popup instead of reporting a pick.
						// The continue below skips the shared onPick handler for it.
						button.Tap = (b) =>
						{
							Close();
							Popup.Spawn(customMessagePopupPrototype);
						};
					}
					continue;
				}
				if (IsEmoticonMessage(msg))
				{
					button = Instantiate(_emoticonButtonPrototype, _buttonsContainer);
					button.gameObject.SetActive(true);
					var pvpButton = button.GetComponent<PvPChatPopupEmoticonButton>();
                    if (pvpButton != null)
					{
						pvpButton.SetEmoticonAnim(msg);
						button.transform.localPosition = sp;
						sp.x -= _emoticonsSpacing;
					}
				}
				else
				{
					button = Instantiate(_buttonPrototype, _buttonsContainer);
					button.gameObject.SetActive(true);
					button.transform.Find("Text").GetComponent<PPTextMesh>().SetLocalizedText("BattlePhrases." + PvpBattleConfiguration.ChatMessages[i] + ".Text");
					button.transform.localPosition = p;
					p.y -= _buttonsSpacing;
				}
				button.Index = i;
				// The shared handler reports the chosen index, then closes the popup.
				button.Tap += (b) =>
				{
					// Ignores taps that come in after the popup has finished, so onPick fires at
					// most once.
					if (_isDone)
						return;
					if (onPick != null)
						onPick(b.Index);
					Close();
				};
			}
		}

		/// <summary>
		/// Counts every entry that is not an emoticon, '#' entries included. The count drives the
		/// vertical start and the emoticon centering above.
		/// </summary>
		private int GetNormalMessagesNum()
		{
			var cnt = 0;
			for (var i = 0; i < PvpBattleConfiguration.ChatMessages.Length; ++i)
			{
				if (IsEmoticonMessage(PvpBattleConfiguration.ChatMessages[i]))
					continue;
				cnt++;
			}
			return cnt;
		}

		private bool IsEmoticonMessage(string message)
		{
			if (message[0] == '!')
				return true;
			return false;
		}

		private bool IsCustomMessage(string message)
		{
			return message[0] == '#';
		}

		protected override void OnOpen()
		{
			base.OnOpen();

			_closeButton.Tap = CloseHandler;
		}
	}
}
