using UnityEngine;

namespace BravelandOnline
{
	/// <summary>An emoticon button of the duel chat: plays the emoticon's animation ("!name" plays "name").</summary>
	public class PvPChatPopupEmoticonButton : MonoBehaviour
	{
		public PPSprite emoticon;

		public void SetEmoticonAnim(string message)
		{
			if (emoticon)
				emoticon.Play(message.TrimStart('!'));
		}
	}
}
