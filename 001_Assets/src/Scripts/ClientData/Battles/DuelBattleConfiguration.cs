/*
 * Starts duels and raid-boss battles: opening a start popup wires its start callback to a Match
 * coroutine run on the player's host behaviour. Match asks the server for a match and opens a
 * WebSocket to the returned URL. It sends join once the socket opens and waits up to MatchTimeout
 * seconds for a start message, which becomes a PvP or raid-boss configuration passed to
 * BattleConfiguration.StartBattle. Each failure path closes the loading popup and shows an alert.
 */
using System;
using System.Collections;
using BravelandOnline.Battle;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public static class DuelBattleConfiguration
	{
		public const string DuelStartPopupPath = "Prefabs/DuelStartPopup";
		public const string RaidbossStartPopupPath = "Prefabs/RaidbossBattleStartPopup";

		public const float MatchTimeout = 60f;

		public static readonly Event<BattleScene, bool> onReportDuelFinish = new Event<BattleScene, bool>();

		public static DuelStartPopup OpenDuelStartPopup()
		{
			// During the duel cooldown an alert shows the remaining time and no popup is opened.
			if (!Player.current.chestDuels.isDuelAvailable)
			{
				AlertPopup.Create(string.Format(Localization.GetMessage("DuelBattleConfiguration.Cooldown"), Utilities.MakeTime(Player.current.chestDuels.secondsToDuel)));
				return null;
			}

			var popup = (DuelStartPopup)Popup.Spawn(Resources.Load<DuelStartPopup>(DuelStartPopupPath));
			popup.onStart = () => Player.current.hostBehaviour.StartCoroutine(Match(false, null));
			return popup;
		}

		public static RaidbossBattleStartPopup OpenRaidbossStartPopup()
		{
			var popup = (RaidbossBattleStartPopup)Popup.Spawn(Resources.Load<RaidbossBattleStartPopup>(RaidbossStartPopupPath));
			popup.onStart = () => Player.current.hostBehaviour.StartCoroutine(Match(true, popup.army));
			return popup;
		}

		/// <summary>
		/// Resolves url against the first API server, switches the scheme to wss for https and ws
		/// otherwise, keeps the port, and replaces the query with the escaped session token, which
		/// is empty when there is none.
		/// </summary>
		private static string GetSocketUrl(string url)
		{
			var uri = new Uri(new Uri(GameConfig.server.apiServers[0]), url);
			var builder = new UriBuilder(uri) { Scheme = uri.Scheme == Uri.UriSchemeHttps ? "wss" : "ws", Port = uri.Port };
			builder.Query = "session=" + Uri.EscapeDataString(Remote.current.remoteSessionToken ?? string.Empty);
			return builder.Uri.ToString();
		}

		private static IEnumerator Match(bool raidboss, string[] bossArmy)
		{
			var loader = LoadingPopup.Create(Localization.GetMessage("DuelBattleConfiguration.Searching"));
			string url = null;
			using (var r = Remote.current.MatchDuel(DuelsMatchingMode.Rating, null, null, raidboss, bossArmy, false))
			{
				while (r.status == RemoteRequestStatus.Working)
					yield return null;
				// url stays null on a failed request, which ends matching below.
				if (r.status == RemoteRequestStatus.Success)
					url = r.result.String("url");
			}

			if (url == null)
			{
				loader.Close();
				AlertPopup.Create(Localization.GetMessage("DuelBattleConfiguration.CantMatch"));
				yield break;
			}

			var connection = new WebSocketSharpConnection(GetSocketUrl(url)).Connect();
			var t = 0f;
			for (;;)
			{
				WebSocketEvent e;
				// All queued socket events are handled each frame before the timeout check.
				while (connection.GetEvent(out e))
				{
					if (e.type == WebSocketEventType.Open)
						connection.Send(new JObject(1) { { "c", "join" } }, WebSocketConnection.MainQueue);

					// A close or error before the start message ends matching.
					if (e.type == WebSocketEventType.Close || e.type == WebSocketEventType.Error)
					{
						loader.Close();
						connection.Dispose();
						AlertPopup.Create(Localization.GetMessage("DuelBattleConfiguration.CantMatch"));
						yield break;
					}

					if (e.type == WebSocketEventType.Message && e.jsonValue.String("c") == "start")
					{
						loader.Close();
						// On start the connection is handed to the new configuration instead of
						// being disposed.
						Start(connection, e.jsonValue, raidboss);
						yield break;
					}
				}

				// Unscaled time keeps the timeout independent of the game's time scale.
				t += Time.unscaledDeltaTime;
				if (t >= MatchTimeout)
				{
					loader.Close();
					connection.Disconnect();
					connection.Dispose();
					AlertPopup.Create(Localization.GetMessage("DuelBattleConfiguration.NoOpponent"));
					yield break;
				}

				yield return null;
			}
		}

		private static void Start(WebSocketConnection connection, JValue message, bool raidboss)
		{
			var configuration = raidboss
				? RaidbossBattleConfiguration.CreateConfiguration(connection, message)
				: PvpBattleConfiguration.CreateConfiguration(connection, message);

			// Only regular duels consume a duel, with the cooldown taken from the new
			// configuration.
			if (!raidboss)
				Player.current.chestDuels.ConsumeDuel(configuration.cooldown);

			BattleConfiguration.StartBattle(configuration);
		}
	}
}
