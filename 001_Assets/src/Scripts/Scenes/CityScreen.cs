using UnityEngine;

namespace BravelandOnline
{
	/// <summary>The city, the game's main screen. isStartGame is set when it opens right after the game started.</summary>
	public class CityScreen : SingletonBehaviour<CityScreen>
	{
		public static bool isStartGame;

		private void Start()
		{
			Loader.FinishLoading().Hide();
			isStartGame = false;
		}
	}
}
