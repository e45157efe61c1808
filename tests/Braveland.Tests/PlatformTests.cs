/*
 * Drives sign-in, registration, friends and invites, error reporting, install tracking and
 * platform plug-ins against a TestServer. Social sets the social account and friends in
 * EngineLoop.Settings. City continues a device-account save into the city, while FreshDevice
 * starts from the loader and goes to the lobby. Tests tap through popups and check the server's
 * player records, Player.current.cache and files under the data path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using BravelandOnline;
using BravelandOnline.Core;
using GameAnalyticsSDK.Events;
using RalteNex;
using RalteNex.GooglePlay;
using RalteNex.Notifications;
using RalteNex.Tapjoy;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Braveland.Tests
{
	/// <summary>Sign-in and friends (e-mail, Facebook, VK, invites), the crash log, install tracking and the platform plug-ins.</summary>
	public class PlatformTests
	{
		/// <summary>
		/// Level 4 here is the level the VK in-use alert reports.
		/// </summary>
		const string Save = "{\"version\":1,\"faction\":\"Knights\",\"level\":4}";

		/// <summary>
		/// Id 1001 is what registration through either network writes into the player's FbId or
		/// VkId.
		/// </summary>
		static readonly SocialAccount Me = new SocialAccount { Id = "1001", Name = "Alex Brave" };

		/// <summary>The social accounts of the stand-ins: two friends play the game, four may be invited.</summary>
		static void Social(SocialAccount user)
		{
			// Ids after the first two follow the list's size, 1000 + count + 2, so the loop's four
			// get 1004 to 1007, the last being the id the VK invite test expects; only the first
			// two have HasApp.
			var settings = EngineLoop.Settings;
			settings.SocialUser = user;
			settings.SocialFriends.Clear();
			settings.SocialFriends.Add(new SocialAccount { Id = "1002", Name = "Maria Stone", Female = true, HasApp = true });
			settings.SocialFriends.Add(new SocialAccount { Id = "1003", Name = "Ivan Frost", HasApp = true });
			foreach (var name in new[] { "Olga Reed", "Petr Hill", "Anna Lake", "Oleg Wood" })
				settings.SocialFriends.Add(new SocialAccount { Id = (1000 + settings.SocialFriends.Count + 2).ToString(), Name = name });
		}

		static GameServerPlayer AddPlayer(TestServer server, Action<GameServerPlayer> set = null)
		{
			return server.AddPlayer(p =>
			{
				// Each player gets its own parse of Save, so set may change Data, as the level-9
				// owner does, without touching the others.
				p.Data = (JsonObject)JsonNode.Parse(Save);
				if (set != null)
					set(p);
			});
		}

		/// <summary>A device-account player of the server continues the saved game into the city.</summary>
		static GameServerPlayer City(TestServer server)
		{
			var player = AddPlayer(server);
			TestEngine.ContinueInTheCity(server, player, Save, () => Social(Me));
			return player;
		}

		/// <summary>The game on a device that has never run it, to the lobby.</summary>
		static void FreshDevice(TestServer server)
		{
			TestEngine.StartGame(server.Api);
			// The social account is set after the game starts but before its first scene loads.
			Social(Me);
			EngineLoop.LoadFirstScene("loader_android");
			TestEngine.RunTo("lobby");
		}

		static void Tap(GameObject go)
		{
			TestEngine.Tap(go, 15);
		}

		static void Tap(string name)
		{
			Tap(TestEngine.Find(name));
		}

		static GameObject Shows(string text)
		{
			// The first active TextMesh with exactly this text across all roots; null means the
			// text is not on screen.
			return EngineLoop.Roots.SelectMany(r => r.GetComponentsInChildren<TextMesh>()).FirstOrDefault(t => t.gameObject.activeInHierarchy && t.text == text)?.gameObject;
		}

		/// <summary>The settings popup's profile button, then the chooser's button of the provider.</summary>
		static void RegisterWith(string provider)
		{
			Tap("settingsButton");
			Tap("profileButton");
			// The chooser's button is found by its caption, so provider must name a
			// RegisterProviderType member.
			Tap(Shows(RegisterProvider.GetText((int)Enum.Parse(typeof(RegisterProviderType), provider))));
		}

		static void Type(string input, string text)
		{
			TestEngine.Find(input).GetComponent<InputField>().text = text;
		}

		static void FillRegistration(string name, string email, string password, string confirmation)
		{
			Type("nameInput", name);
			Type("emailInput", email);
			Type("passwordInput", password);
			Type("passwordConfirmationInput", confirmation);
			Tap("registerButton");
			// The fields are set directly and register tapped; 30 frames allow for the server's
			// reply.
			EngineLoop.Frames(30);
		}

		static string Message(string id)
		{
			return Localization.GetMessage(id);
		}

		[Fact]
		public void EmailRegistrationFromTheSettings()
		{
			using (var server = new TestServer())
			{
				var player = City(server);
				RegisterWith("Email");
				FillRegistration("Alex", "alex@example", "secret1", "secret1");
				Assert.Equal(Message("RegisterEmailPopup.EnterCorrectEmail"), TestEngine.Text("errorText"));
				// The address lacks a domain ending, so it is refused and the player keeps no
				// email.
				Assert.Null(player.Email);

				FillRegistration("Alex", "Alex@Example.com", "secret1", "secret1");
				Assert.Equal(Message("RegisterEmailPopup.RecoverConfirmationCode"), TestEngine.Text("message"));
				Tap("okButton");
				// The mixed-case address is stored lowercased, with the password and name as
				// typed.
				Assert.Equal(("alex@example.com", "secret1", "Alex"), (player.Email, player.Password, player.Name));
				Assert.Equal(RegisterProviderType.Email, Player.current.cache.registerType);
				Assert.Equal("Alex", SaveManager.current.LoadCache().name);
				Assert.Null(TestEngine.Find("RegisterEmailPopup(Clone)"));
			}
		}

		[Fact]
		public void EmailSignInOnAFreshDevice()
		{
			using (var server = new TestServer())
			{
				var player = AddPlayer(server, p => { p.Email = "alex@example.com"; p.Password = "secret1"; });
				FreshDevice(server);
				Tap("emailSignInButton");
				Type("emailInput", "alex@example.com");
				Type("passwordInput", "secret2");
				Tap("signInButton");
				EngineLoop.Frames(30);
				// A wrong password brings the invalid-credentials alert; the right one then loads
				// the level 4 Knights save.
				Assert.Equal(Message("InvalidCredentialsPopup.Message"), TestEngine.Text("message"));
				Tap("okButton");

				Type("passwordInput", "secret1");
				Tap("signInButton");
				TestEngine.RunTo("main");
				Assert.Equal((player.UserId, 4, CreatureFaction.Knights), (Player.current.userId, Player.current.level, Player.current.faction));
				Assert.Equal((RegisterProviderType.Email, player.Name), (Player.current.cache.registerType, Player.current.cache.name));
			}
		}

		[Fact]
		public void FacebookRegistrationSignInAndFriends()
		{
			using (var server = new TestServer())
			{
				var player = City(server);
				// A second player linked to friend id 1002 gives one friend a server account.
				var maria = AddPlayer(server, p => { p.FbId = "1002"; p.Name = "Maria"; });
				RegisterWith("FB");
				TestEngine.RunTo("main");
				Assert.Equal("1001", player.FbId);

				FreshDevice(server);
				Tap("fbSignInButton");
				TestEngine.RunTo("main");
				Assert.Equal(player.UserId, Player.current.userId);
				Assert.Equal(RegisterProviderType.FB, Player.current.cache.registerType);

				var friends = new List<MyFriends>();
				var op = RegisterProvider.GetRegisterProvider(RegisterProviderType.FB).GetAppUsersFriends(friends, Player.current.hostBehaviour);
				Assert.True(TestEngine.RunUntil(() => op.IsCompleted, 300) && op.IsSuccessful);
				// Only friends with HasApp are listed: the linked one with its server name and
				// user id, the other with its social name and id 0.
				Assert.Equal(new[] { ("Maria", maria.UserId), ("Ivan Frost", 0) }, friends.Select(f => (f.name, f.id)));
			}
		}

		[Fact]
		public void VkRegistrationSettingsAndInvites()
		{
			using (var server = new TestServer())
			{
				var player = City(server);
				RegisterWith("VK");
				TestEngine.RunTo("main");
				Assert.Equal("1001", player.VkId);

				Tap("settingsButton");
				Tap("profileButton");
				Tap(TestEngine.Find("VKSettingsPopup(Clone)").transform.Find("profileButton").gameObject);
				TestEngine.RunTo("lobby");
				Tap("vkSignInButton");
				TestEngine.RunTo("main");
				Assert.Equal(RegisterProviderType.VK, Player.current.cache.registerType);

				Popup.Spawn(Resources.Load<Popup>("Prefabs/VkInvitePopup"));
				EngineLoop.Frames(30);
				Assert.NotNull(Shows("Anna Lake"));
				// Paging down moves the third invitable friend out of view, and the fourth's
				// invite sends request id 1007.
				Tap("downButton");
				EngineLoop.Frames(30);
				Assert.Null(Shows("Anna Lake"));
				Tap(Shows("Oleg Wood").transform.parent.Find("inviteButton").gameObject);
				Assert.Equal(new[] { "1007" }, AndroidPlugins.VkAppRequests);

				// With the VK session file removed, paging up shows no loading message.
				File.Delete(Path.Combine(EngineLoop.Settings.DataPath, "vk.session"));
				Tap("upButton");
				EngineLoop.Frames(30);
				Assert.Null(Shows(Message("VkInvitePopup.LoadingFriends")));
			}
		}

		[Fact]
		public void CityInviteBubbleOpensTheInvitePopup()
		{
			using (var server = new TestServer())
			{
				AddPlayer(server, p => p.VkId = "1001");
				FreshDevice(server);
				Tap("vkSignInButton");
				TestEngine.RunTo("main");
				// A VK player's city shows the invite figure, and its bubble opens the invite
				// list.
				Assert.True(TestEngine.Find("man1").activeInHierarchy);
				Tap(TestEngine.Find("bubble").transform.Find("button").gameObject);
				EngineLoop.Frames(30);
				Assert.NotNull(Shows("Olga Reed"));
			}
		}

		[Fact]
		public void LoggedErrorReachesTheServerAndTheLogIsEmptied()
		{
			using (var server = new TestServer())
			{
				City(server);
				var log = Path.Combine(PlatformUtilities.saveDataDirectory, "Errors-1.log");
				// The error reaches Errors-1.log at once, then is sent and the file deleted within
				// 300 frames; the analytics debug list gets it too.
				Debug.LogError("the city fell");
				Assert.True(File.Exists(log));
				Assert.True(TestEngine.RunUntil(() => !File.Exists(log), 300));
				Assert.Contains("the city fell", server.Store.ErrorReports.Single());
				Assert.Contains(GA_Debug.SubmittedErrors, e => e.Value.StartsWith("the city fell"));
			}
		}

		[Fact]
		public void ErrorLoggedWithTheServerDownIsSentOnTheNextStart()
		{
			// The API address is unreachable, so the game stops at update_game; the exception
			// still lands in the error log, and the next start against a live server sends it and
			// deletes the file.
			TestEngine.StartGame("http://127.0.0.1:1/api/");
			EngineLoop.LoadFirstScene("loader_android");
			TestEngine.RunTo("update_game");
			Debug.LogException(new InvalidOperationException("no server"));
			EngineLoop.Frames(60);
			var log = Path.Combine(PlatformUtilities.saveDataDirectory, "Errors-1.log");
			Assert.Contains("no server", File.ReadAllText(log));

			using (var server = new TestServer())
			{
				TestEngine.RestartGame(server.Api);
				EngineLoop.LoadFirstScene("loader_android");
				TestEngine.RunTo("lobby");
				Assert.Contains("no server", server.Store.ErrorReports.Single());
				Assert.False(File.Exists(log));
			}
		}

		[Fact]
		public void NewGameTutorialRegistrationAndStartAreTrackedSigned()
		{
			using (var server = new TestServer())
			{
				FreshDevice(server);
				TestEngine.NewGame("knightsButton");
				EngineLoop.LoadFirstScene("main");
				TestEngine.RunTo("main");
				RegisterWith("VK");
				TestEngine.RunTo("main");
				EngineLoop.Frames(30);
				var events = server.Store.TrackedEvents;
				// Four events in order, with auth changing only at the VK registration, all
				// carrying the installation id.
				Assert.Equal(new[] { "visit", "training", "install", "register" }, events.Select(e => e["event"]));
				Assert.Equal(new[] { "none", "none", "none", "vk" }, events.Select(e => e["auth"]));
				Assert.All(events, e => Assert.Equal(GameConfig.installationId, e["guid"]));
			}
		}

		[Fact]
		public void PlatformServicesReachTheirPluginsAndCallBack()
		{
			using (var server = new TestServer())
			{
				City(server);
				bool? connected = null;
				// Each plug-in answers at once here: connect reports false within two frames, no
				// interstitial loads, and the attribution report succeeds.
				TapjoyManager.current.Connect("app", "secret", "1", ok => connected = ok);
				EngineLoop.Frames(2);
				Assert.False(connected);

				GooglePlayAdsManager.current.PreloadInterstitial();
				Assert.False(GooglePlayAdsManager.current.isInterstitialLoaded);

				var attribution = Remote.current.ReportAdjustAttribution(new com.adjust.sdk.AdjustAttribution { network = "Organic" });
				Assert.True(TestEngine.RunUntil(() => attribution.status != RemoteRequestStatus.Working, 100));
				Assert.Equal(RemoteRequestStatus.Success, attribution.status);
			}
		}

		static string Wrapped(string message)
		{
			// The popup's error text matches the message wrapped at 48.
			return PPText.Wrap(message, 48);
		}

		[Fact]
		public void EmailPopupChecksItsFieldsBeforeSendingAnything()
		{
			using (var server = new TestServer())
			{
				var player = City(server);
				RegisterWith("Email");
				// Rows are name, email, password, confirmation and expected error. A blank name
				// counts as empty, a two-letter name and one with a hyphen get the same minimum-3
				// message, a double dot breaks the address, and an accented password gets the
				// length message.
				var cases = new[]
				{
					(" ", "a@b.cc", "secret1", "secret1", Message("RegisterEmailPopup.EnterName")),
					("Al", "a@b.cc", "secret1", "secret1", string.Format(Message("RegisterEmailPopup.NameValidation"), 3)),
					("Al-x", "a@b.cc", "secret1", "secret1", string.Format(Message("RegisterEmailPopup.NameValidation"), 3)),
					("Alex", "", "secret1", "secret1", Message("RegisterEmailPopup.EnterEmail")),
					("Alex", "a@b", "secret1", "secret1", Message("RegisterEmailPopup.EnterCorrectEmail")),
					("Alex", "a..b@b.cc", "secret1", "secret1", Message("RegisterEmailPopup.EnterCorrectEmail")),
					("Alex", "a@b.cc", "", "", Message("RegisterEmailPopup.EnterPassword")),
					("Alex", "a@b.cc", "short", "short", string.Format(Message("RegisterEmailPopup.PasswordValidation"), 6)),
					("Alex", "a@b.cc", "sécret1", "sécret1", string.Format(Message("RegisterEmailPopup.PasswordValidation"), 6)),
					("Alex", "a@b.cc", "secret1", "secret2", Message("RegisterEmailPopup.PasswordsNotMatch")),
				};
				foreach (var c in cases)
				{
					FillRegistration(c.Item1, c.Item2, c.Item3, c.Item4);
					Assert.Equal(Wrapped(c.Item5), TestEngine.Text("errorText"));
				}
				// No case gets through, so no email is stored.
				Assert.Null(player.Email);
			}
		}

		[Fact]
		public void EmailPopupShowsTheServersRefusals()
		{
			// The server asks for 8 password characters while the popup checks 6, so secret1
			// passes the popup and is refused by the server.
			using (var server = new TestServer("--GameServer:MinPasswordLength=8"))
			{
				AddPlayer(server, p => { p.Email = "taken@example.com"; p.Name = "Taken"; });
				var player = City(server);
				RegisterWith("Email");
				FillRegistration("Alex", "taken@example.com", "secret123", "secret123");
				Assert.Equal(Wrapped(Message("RegisterEmailPopup.EmailOccupied")), TestEngine.Text("errorText"));
				// The name taken differs from the stored Taken only in case and is still refused.
				FillRegistration("taken", "alex@example.com", "secret123", "secret123");
				Assert.Equal(Wrapped(Message("RegisterEmailPopup.NameNotAvailable")), TestEngine.Text("errorText"));
				FillRegistration("Alex", "alex@example.com", "secret1", "secret1");
				Assert.Equal(Wrapped(string.Format(Message("RegisterEmailPopup.PasswordValidation"), 8)), TestEngine.Text("errorText"));

				// An email set on the player under the store's lock makes the account count as
				// registered, so the next attempt is refused.
				lock (server.Store.Sync)
					player.Email = "alex@example.com";
				FillRegistration("Alex", "alex2@example.com", "secret123", "secret123");
				Assert.Equal(Wrapped(Message("RegisterEmailPopup.UserAlreadyReg")), TestEngine.Text("errorText"));
			}
		}

		[Fact]
		public void FacebookAccountInUseOffersItsGame()
		{
			using (var server = new TestServer())
			{
				// The owner's level 9 tells its game apart from the city save's level 4.
				var owner = AddPlayer(server, p => { p.FbId = "1001"; p.Data["level"] = 9; });
				City(server);
				RegisterWith("FB");
				Assert.StartsWith(Message("FBRegisterProvider.ExistanceProgress"), TestEngine.Text("message"));
				Tap("yesButton");
				TestEngine.RunTo("main");
				Assert.Equal((owner.UserId, 9), (Player.current.userId, Player.current.level));
				Assert.Equal(RegisterProviderType.FB, Player.current.cache.registerType);
			}
		}

		[Fact]
		public void VkAccountInUseDeclinedDisconnectsIt()
		{
			using (var server = new TestServer())
			{
				AddPlayer(server, p => p.VkId = "1001");
				var player = City(server);
				RegisterWith("VK");
				// Declining unlinks the VK id, removes the session file and leaves the player
				// unregistered.
				Assert.Equal(string.Format(Message("VKRegisterProvider.ExistanceProgress"), 4), TestEngine.Text("message"));
				Tap("noButton");
				Assert.Null(player.VkId);
				Assert.False(File.Exists(Path.Combine(TestEngine.DataPath, "vk.session")));
				Assert.Equal(RegisterProviderType.None, Player.current.cache.registerType);
			}
		}

		[Fact]
		public void SignInWithAnAccountWithoutAGameStartsANewOne()
		{
			using (var server = new TestServer())
			{
				FreshDevice(server);
				Tap("fbSignInButton");
				TestEngine.RunTo("license_game");
				// s_idProvider is static, so it is reset after the check to keep it out of later
				// tests.
				Assert.Equal((int)RegisterProviderType.FB, NewGameScreen.s_idProvider);
				NewGameScreen.s_idProvider = 0;
			}
		}

		[Fact]
		public void VkInviteOfSomeoneNotAFriendIsRefused()
		{
			using (var server = new TestServer())
			{
				AddPlayer(server, p => p.VkId = "1001");
				FreshDevice(server);
				Tap("vkSignInButton");
				TestEngine.RunTo("main");
				((VKRegisterProvider)RegisterProvider.GetRegisterProvider(RegisterProviderType.VK)).InviteFriend("2002", "Nobody");
				// Id 2002 is not among the friends, so the invite is refused with an alert and no
				// request goes out.
				EngineLoop.Frames(5);
				Assert.Equal(Message("VKRegisterProvider.CantInviteFriends"), TestEngine.Text("message"));
				Assert.Empty(AndroidPlugins.VkAppRequests);
			}
		}

		[Fact]
		public void ErrorLoggedWhileAReportIsOnItsWayIsSentAfterIt()
		{
			using (var server = new TestServer())
			{
				City(server);
				var log = Path.Combine(PlatformUtilities.saveDataDirectory, "Errors-1.log");
				// The warning is not reported. The second error is logged while the first report
				// is in flight, reaches the file, then goes out as a separate second report.
				Debug.LogWarning("only a warning");
				Debug.LogError("first");
				Debug.LogError("second");
				Assert.Contains("second", File.ReadAllText(log));
				Assert.True(TestEngine.RunUntil(() => server.Store.ErrorReports.Count == 2 && !File.Exists(log), 300));
				Assert.Contains("\"first\"", server.Store.ErrorReports[0]);
				Assert.DoesNotContain("second", server.Store.ErrorReports[0]);
				Assert.Contains("\"second\"", server.Store.ErrorReports[1]);
				Assert.DoesNotContain("only a warning", string.Concat(server.Store.ErrorReports));
			}
		}
	}
}
