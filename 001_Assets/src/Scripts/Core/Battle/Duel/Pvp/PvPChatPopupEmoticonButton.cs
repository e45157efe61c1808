/*
 * Plays the emoticon animation named by the message, with leading '!' removed.
 */
using UnityEngine;

namespace BravelandOnline
{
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
