/*
 * Drives the game's start from the loader_android scene and asserts the scene and messages the
 * player ends on. The game server is either a TestServer in this process or a loopback port that
 * nobody listens on. Each test first starts a session, which empties the data folder. When a test
 * needs a saved game, it writes save.json after that and before the first scene loads, because the
 * loader reads the save on start. The tests then run frames with RunTo or RunUntil. RemoteTests
 * checks Remote's request rules against the same servers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BravelandOnline.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>The game's start, from build scene 0, against the game server stand-in.</summary>
	public class StartupTests
	{
		/// <summary>
		/// Binds port 0 so the OS hands out a free port, then stops listening, so requests to the
		/// returned address are refused instead of answered.
		/// </summary>
		static string DeadServer()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return "http://127.0.0.1:" + port + "/api/";
		}

		/// <summary>
		/// StartGame points the game's apiServers at these addresses before the first scene loads,
		/// so the loader talks to them.
		/// </summary>
		static void Boot(params string[] apiServers)
		{
			TestEngine.StartGame(apiServers);
			EngineLoop.LoadFirstScene("loader_android");
		}

		[Fact]
		public void NewPlayerEndsInTheLobby()
		{
			using (var server = new TestServer())
			{
				Boot(server.Api);
				TestEngine.RunTo("lobby");
				Assert.False(Player.current.isOnline);
				Assert.NotNull(TestEngine.Find("newGameButton"));
				Assert.Null(TestEngine.Find("continueButton"));
				Assert.Null(TestEngine.Find("AlertPopup(Clone)"));
			}
		}

		[Fact]
		public void ServerDownEndsOnUpdateGameWithRetry()
		{
			// With nothing listening, the loader cannot reach the server and no save exists, so it
			// ends on update_game with the retry button.
			Boot(DeadServer());
			TestEngine.RunTo("update_game");
			Assert.Equal(RalteNex.Localization.GetMessage("UpdateGameScreen.Again"), TestEngine.Text("label", "button"));
			Assert.Equal(RalteNex.Localization.GetMessage("UpdateGameScreen.CantConnect2"), TestEngine.Text("label", "Main Camera"));

			// A working server is started only for the retry; the test checks just that the tap
			// leads back to the loader scene.
			using (var server = new TestServer())
			{
				TestEngine.Tap("button");
				TestEngine.RunTo("loader");
			}
		}

		[Fact]
		public void TooOldClientIsSentToTheStore()
		{
			// The setting is passed to the server as a command-line option, which raises its
			// minimum client version above the game's, so the loader stops on update_game.
			using (var server = new TestServer("--GameServer:MinClientVersion=20000"))
			{
				Boot(server.Api);
				TestEngine.RunTo("update_game");
				TestEngine.Tap("button");
				// The update button opens the store page; AndroidPlugins records the URLs it was
				// asked to open.
				Assert.Equal(new[] { "market://details?id=com.braveland.game" }, AndroidPlugins.OpenedUrls);
			}
		}

		[Fact]
		public void SavedGameWithUnsyncedChangesContinuesInTheCity()
		{
			using (var server = new TestServer())
			{
				var player = server.AddPlayer();
				// The save carries the player's known session and is marked important, so the game
				// must upload it; the level 3 in its data shows up as Player.current.level.
				TestEngine.ContinueInTheCity(server, player, "{\"version\":1,\"faction\":\"Pirates\",\"level\":3}");
				Assert.True(Player.current.isOnline);
				Assert.Equal(3, Player.current.level);
				// The upload runs after the city is reached, so the test polls for up to 100
				// frames until the server player has data.
				Assert.True(TestEngine.RunUntil(() => player.Data != null, 100), "the continued game is saved to the server");
				Assert.Equal("Pirates", (string)player.Data["faction"]);
			}
		}

		[Fact]
		public void RefusedLicenceSendsANewPlayerBackToTheLobby()
		{
			using (var server = new TestServer())
			{
				Boot(server.Api);
				TestEngine.RunTo("lobby");
				TestEngine.Tap("newGameButton");
				TestEngine.RunTo("license_game");
				Assert.Equal(RalteNex.Localization.GetMessage("NewGameScreen.NoConnect"), TestEngine.Text("message"));
				// Lets 15 frames pass before tapping OK.
				EngineLoop.Frames(15);
				TestEngine.Tap("okButton");
				TestEngine.RunTo("lobby");
			}
		}

		[Fact]
		public void FactionTapStartsANewGameOnTheServer()
		{
			using (var server = new TestServer())
			{
				// No loader here; NewGame loads new_game directly, so the new game is created
				// through the server without a saved game.
				TestEngine.StartGame(server.Api);
				TestEngine.NewGame("knightsButton");

				var created = server.Store.Players.Single();
				Assert.Equal("Knights", created.Faction);
				// The token the server created for the new player is the one the client keeps in
				// its cache.
				Assert.Equal(created.Token, Player.current.cache.remoteToken);
				Assert.True(Player.current.isOnline);
				Assert.Contains("game.new", created.Log.ToString());
			}
		}

		/// <summary>
		/// The save's session comes from NewSession and is never added to the server's store, so
		/// the server does not know it; important is false, so the server has nothing pending to
		/// receive.
		/// </summary>
		static void WriteSave(DateTime time)
		{
			TestEngine.WriteSave(GameServerCrypto.NewSession(), time, false, "{\"version\":1,\"faction\":\"Knights\",\"level\":2}");
		}

		[Fact]
		public void SavedGameTheServerDoesNotKnowEndsInTheLobbyWithItsError()
		{
			using (var server = new TestServer())
			{
				TestEngine.StartGame(server.Api);
				// Important is true, so the game must reach the server with this unknown session;
				// the refusal sends it to the lobby with the not_authenticated message.
				TestEngine.WriteSave(GameServerCrypto.NewSession(), DateTime.UtcNow, true, "{\"version\":1}");
				EngineLoop.LoadFirstScene("loader_android");
				TestEngine.RunTo("lobby");
				Assert.Equal(RalteNex.Localization.GetMessage("LobbyScreen.not_authenticated"), TestEngine.Text("message"));
			}
		}

		[Fact]
		public void RecentSaveIsPlayedOfflineWhenTheServerIsDown()
		{
			TestEngine.StartGame(DeadServer());
			// A 4-day-old save with no server reachable is played offline; the next test's
			// 6-day-old save is refused, so the offline limit lies between these ages.
			WriteSave(DateTime.UtcNow.AddDays(-4));
			EngineLoop.LoadFirstScene("loader_android");
			TestEngine.RunTo("main");
			Assert.False(Player.current.isOnline);
			Assert.Equal(2, Player.current.level);
		}

		[Fact]
		public void SaveOlderThanFiveDaysIsNotPlayedOffline()
		{
			TestEngine.StartGame(DeadServer());
			WriteSave(DateTime.UtcNow.AddDays(-6));
			EngineLoop.LoadFirstScene("loader_android");
			TestEngine.RunTo("update_game");
			Assert.Equal(RalteNex.Localization.GetMessage("UpdateGameScreen.OfflineGame"), TestEngine.Text("label", "Main Camera"));
		}
	}

	/// <summary>The rules of requests to the game server.</summary>
	public class RemoteTests
	{
		[Fact]
		public void RequestThatTimesOutFailsOverToTheNextServer()
		{
			// Accepts connections but never answers, so the first request hangs until its timeout.
			var hanging = new TcpListener(IPAddress.Loopback, 0);
			hanging.Start();
			var accepted = new System.Collections.Generic.List<Socket>();
			// The accepted sockets are kept so they can be disposed at the end; stopping the
			// listener completes a pending accept with ObjectDisposedException, which is ignored.
			hanging.BeginAcceptSocket(ar => { try { accepted.Add(hanging.EndAcceptSocket(ar)); } catch (ObjectDisposedException) { } }, null);
			try
			{
				using (var server = new TestServer())
				{
					TestEngine.StartGame("http://127.0.0.1:" + ((IPEndPoint)hanging.LocalEndpoint).Port + "/api/", server.Api);
					var r = Remote.current.GetConfig();
					Assert.True(TestEngine.RunUntil(() => r.status != RemoteRequestStatus.Working, 1000));
					Assert.Equal(RemoteRequestStatus.Success, r.status);
					// Success only after PrimaryRequestTimeout has elapsed shows the answer came
					// from the second server, after the first one timed out.
					Assert.True(Time.realtimeSinceStartup >= Remote.PrimaryRequestTimeout);
					Assert.Equal(new[] { 7 }, r.result.Array("apiVersions").Select(v => v.Int()).ToArray());
				}
			}
			finally
			{
				hanging.Stop();
				foreach (var socket in accepted)
					socket.Dispose();
			}
		}

		[Fact]
		public void SecureRequestRefusedForItsSessionDropsTheSession()
		{
			using (var server = new TestServer())
			{
				TestEngine.StartGame(server.Api);
				// The new session is unknown to the server, so the secure RefreshStatus request is
				// refused with ErrorNotAuthenticated, and that refusal clears the client's
				// session.
				Remote.current.SetRemoteSession(GameServerCrypto.NewSession());
				Assert.True(Remote.current.isAuthenticated);
				var r = Remote.current.RefreshStatus();
				Assert.True(TestEngine.RunUntil(() => r.status != RemoteRequestStatus.Working, 100));
				Assert.Equal(Remote.ErrorNotAuthenticated, r.error.code);
				Assert.False(Remote.current.isAuthenticated);
			}
		}
	}
}
