using System.Collections;
using UnityEngine;

namespace BravelandOnline.Core
{
	/// <summary>
	/// A way to hold a game account. This base serves the device account (no registration): it signs in with the token
	/// the server gave the new game. Facebook and VK providers derive from it.
	/// </summary>
	public class RegisterProvider
	{
		private static RegisterProvider[] s_providers;

		public bool isInitialized { get; protected set; }

		public bool isProcessing { get; set; }

		public static void Initialize()
		{
			if (s_providers != null)
				return;
			s_providers = new RegisterProvider[] { new RegisterProvider() };
			for (int i = 0; i < s_providers.Length; i++)
			{
				if (s_providers[i] != null)
					s_providers[i].DoAwake();
			}
		}

		public static RegisterProvider GetRegisterProvider(int id)
		{
			Initialize();
			if (id < 0 || id >= s_providers.Length || s_providers[id] == null)
				id = (int)RegisterProviderType.None;
			return s_providers[id];
		}

		public static RegisterProvider GetRegisterProvider(RegisterProviderType type)
		{
			return GetRegisterProvider((int)type);
		}

		public virtual void DoAwake()
		{
			isInitialized = true;
		}

		/// <summary>Signs the player in at start; the game goes on offline or to the lobby when it fails.</summary>
		public virtual RegisterProviderOperation Login(MonoBehaviour host, string oldSession)
		{
			var result = new RegisterProviderOperation();
			host.StartCoroutine(LoginWithToken(result, oldSession));
			return result;
		}

		private IEnumerator LoginWithToken(RegisterProviderOperation result, string oldSession)
		{
			var player = Player.current;
			if (string.IsNullOrEmpty(player.cache.remoteToken))
			{
				result.IsCompleted = true;
				yield break;
			}

			isProcessing = true;
			using (var r = Remote.current.Authenticate(oldSession))
			{
				while (r.status == RemoteRequestStatus.Working)
					yield return null;
				isProcessing = false;

				if (r.error != null)
				{
					if (r.error.code == "invalid_credentials" || r.error.code == "invalid_token")
					{
						var wait = player.Logout(RemoveMode.SaveDelete);
						while (wait.MoveNext())
							yield return wait.Current;
						LobbyScreen.error = "wipe_server";
					}
					else
					{
						LobbyScreen.error = r.error.code == "prev_session" ? "prev_session" : "cant_login";
					}
					result.IsCompleted = true;
					yield break;
				}

				var login = player.Login(r);
				while (login.MoveNext())
					yield return login.Current;

				if (login.Result != PlayerLoginResult.Success)
				{
					var logout = player.Logout(RemoveMode.None);
					while (logout.MoveNext())
						yield return null;
					LobbyScreen.error = login.Result == PlayerLoginResult.UpdateRequired ? "update_required" : "cant_login";
					result.IsCompleted = true;
					yield break;
				}
			}
			result.IsSuccessful = true;
			result.IsCompleted = true;
		}

		/// <summary>Binds the new game to the account; the device account needs nothing.</summary>
		public virtual RegisterProviderOperation NewGame(MonoBehaviour mono)
		{
			return new RegisterProviderOperation { IsCompleted = true, IsSuccessful = true };
		}
	}
}
