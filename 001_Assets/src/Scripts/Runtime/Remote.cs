/*
 * Builds and starts the client's server API calls: each public method fills a WWWForm with the
 * fields for one action and hands it to one of three factories. The factories create an unsecured,
 * auth or session-bound request against the configured API servers. Every created request is
 * registered with the Helper, which keeps it listed while it is Working. The token set through
 * SetRemoteSession drives isAuthenticated and, through K, the DES key used to encrypt save data,
 * logs, armies and exchange payloads. With no usable token, those fields are sent as plain JSON.
 * Secure requests remember the token they were built with, so a not_authenticated error clears
 * isAuthenticated only while that token is still current.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using LitJson;
using UnityEngine;
using RalteNex;
using BravelandOnline.Battle;
using com.adjust.sdk;

namespace BravelandOnline.Core
{
	/// <summary>
	/// Global singleton paired with a Helper behaviour. Secure calls made before SetRemoteSession
	/// carry a null token, and the payloads that depend on K are then sent unencrypted.
	/// </summary>
	public class Remote : GlobalSingletonWithBehaviour<Remote, Remote.Helper>
	{
		public const float PrimaryRequestTimeout       = 15.0f;
		public const float SecondaryRequestTimeout     = 10.0f;

		/// <summary>
		/// Error code strings that finished requests are compared against; RequestSecure.DoComplete
		/// matches error.code with ErrorNotAuthenticated.
		/// </summary>
		public const string ErrorHttpTimeout           = "http_timeout";
		public const string ErrorHttp                  = "http_error";
		public const string ErrorInvalidResponse       = "invalid_response";
		public const string ErrorServer                = "server_error";
		public const string ErrorNotAuthenticated      = "not_authenticated";
		public const string ErrorInvalidVersion        = "invalid_version";
		public const string ErrorExchangeFailed        = "exchange_failed";
		public const string ErrorMaintenance           = "maintenance";

		/// <summary>
		/// Eight bytes, one DES block. Every encryption in this class uses it as the IV, and
		/// NewGame also passes it as the key.
		/// </summary>
		public static readonly byte[] IV               = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };

		/// <summary>
		/// Null means no session. Save, MatchDuel and ReserveExchangeOperation read this field
		/// directly to derive the encryption key.
		/// </summary>
		private string _remoteSessionToken;
		/// <summary>
		/// Flag set by callers; the isOnline getter also requires the device to have some network
		/// reachability.
		/// </summary>
		private bool   _isOnline;

		/// <summary>
		/// Session-bound request that can drop the authenticated state when the server rejects its
		/// session.
		/// </summary>
		private class RequestSecure : RemoteRequestSecure
		{
			public RequestSecure(string sessionToken, string[] hosts, string action, WWWForm form, bool fullStatus) :
				base(sessionToken, hosts, action, form, fullStatus)
			{ }

			protected override void DoComplete()
			{
				// The token comparison means a late failure from a request sent under an older
				// session does not clear authentication for a newer one.
				if (status == RemoteRequestStatus.Error && error.code == Remote.ErrorNotAuthenticated &&
					GlobalSingleton<Remote>.current.remoteSessionToken == sessionToken)
				{
					GlobalSingleton<Remote>.current.isAuthenticated = false;
				}

				// The flag is cleared before base.DoComplete runs, so anything that base call
				// triggers already sees the updated state.
				base.DoComplete();
			}
		}

		/// <summary>
		/// Component that tracks every request created through the Make* factories.
		/// </summary>
		public class Helper : GlobalSingletonHelper<Remote, Remote.Helper>
		{
			/// <summary>
			/// Holds requests until their status leaves Working; the initial capacity of two is
			/// only a starting size.
			/// </summary>
			private List<RemoteRequest> _requests = new List<RemoteRequest>(2);

			public void SetupRequest(RemoteRequest r)
			{
				_requests.Add(r);
			}

			private void Update()
			{
				// Iterating from the end lets RemoveAt run inside the loop without skipping the
				// element that shifts into the removed slot.
				for (var i = _requests.Count - 1; i >= 0; i--)
				{
					if (_requests[i].status != RemoteRequestStatus.Working)
						_requests.RemoveAt(i);
				}
			}
		}

		public string remoteSessionToken
		{
			get { return _remoteSessionToken; }
			// Passing the same token again leaves isAuthenticated as it is, even if DoComplete
			// cleared it meanwhile.
			private set
			{
				// Input is normalised through IfWhiteSpace(null) before comparison, so the stored
				// value is compared in that form.
				value = value.IfWhiteSpace(null);
				if (value != _remoteSessionToken)
				{
					// A change to a non-null token marks the session authenticated, and a change
					// to null marks it unauthenticated.
					isAuthenticated = (value != null);
					_remoteSessionToken = value;
				}
			}
		}

		/// <summary>
		/// Set to true only by a token change. It is set to false by clearing the token or by a
		/// secure request failing with not_authenticated under the current token.
		/// </summary>
		public bool isAuthenticated
		{
			get;
			private set;
		}

		public bool isOnline
		{
			// Both conditions must hold: a device with no reachability reports offline even when
			// the flag is true.
			get { return _isOnline && Application.internetReachability != NetworkReachability.NotReachable; }
			set { _isOnline = value;   }
		}

		public RemoteRequestUnsecure GetConfig()
		{
			var form = new WWWForm();
			// The config action takes no real parameters; the form carries one empty field named
			// dummy.
			form.AddField("dummy", string.Empty);
			return MakeUnsecureRequest("config", form);
		}

		public RemoteRequestUnsecure ContinueGame(string sessionToken)
		{
			var form = new WWWForm();
			form.AddField("session", sessionToken);
			return MakeUnsecureRequest("continueGame", form);
		}

		/// <summary>
		/// Starts a new account with locale, faction, installation and device data, plus the
		/// player's current state and pending log.
		/// </summary>
		public RemoteRequestAuth NewGame(CreatureFaction faction)
		{
			var form = new WWWForm();

			form.AddField("language", PlatformUtilities.GetSystemLanguageCode() ?? string.Empty);
			form.AddField("timezone", PlatformUtilities.GetSystemTimeZoneCode() ?? string.Empty);
			form.AddField("faction", faction.ToString());
			form.AddField("installationId", GameConfig.installationId);
			form.AddField("systemLanguage", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage);
			form.AddField("systemCountry", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry);

			var player = GlobalSingleton<Player>.current;
			int logCookie;

			// No session exists yet, so the shared IV array also serves as the DES key for data
			// and log.
			FillLogAndData(form, IV, player.WriteJson(), player.LogDump(out logCookie), null);

			var r = MakeUnsecureAuth("newGame", form);
			// LogDumpClear is called with the cookie from LogDump only on success, so a failed
			// request does not clear those log entries.
			r.OnCompleted(req =>
			{
				if (r.status == RemoteRequestStatus.Success)
					GlobalSingleton<Player>.current.LogDumpClear(logCookie);
			});
			return r;
		}

		/// <summary>
		/// Uploads the player state; when K yields no key because the token is null or not 56
		/// characters, data, log and extra go out as plain text.
		/// </summary>
		public RemoteRequestSecure Save(JValue save, string log, JValue consumedParcels, JValue offers, JObject extra)
		{
			var encKey = K(_remoteSessionToken);
			var form = new WWWForm();

			FillLogAndData(form, encKey, save, log, extra);

			if (consumedParcels != null)
				form.AddField("consumedParcels", consumedParcels.ToJson());

			// The offers object is split into two optional fields; either part may be missing and
			// is then omitted.
			if (offers != null)
			{
				var part = offers.Value("accepted");
				if (part != null)
					form.AddField("offersAccepted", part.ToJson());
				part = offers.Value("rejected");
				if (part != null)
					form.AddField("offersRejected", part.ToJson());
			}

			// The in-game language is sent only when the current locale maps to a code.
			var ingameLang = Localization.GetSystemLanguageCode(Localization.currentLocale);
			if (ingameLang != null)
				form.AddField("ingameLang", ingameLang);

			return MakeSecureRequest("save", form, false);
		}

		/// <summary>
		/// The only call here that asks for the full status flag.
		/// </summary>
		public RemoteRequestSecure RefreshStatus()
		{
			return MakeSecureRequest("getStatus", null, true);
		}

		/// <summary>
		/// Writes the data, log and extra form fields, either plain or DES-encrypted with the given
		/// key.
		/// </summary>
		private void FillLogAndData(WWWForm form, byte[] key, JValue save, string log, JObject secureExtras)
		{
			// Plain path: data as JSON text, log as UTF-8 bytes, extra only when it has at least
			// one entry.
			if (key == null)
			{
				form.AddField("data", save.ToJson());

				if (!string.IsNullOrEmpty(log))
					form.AddBinaryData("log", Utilities.UTF8Encoding.GetBytes(log));

				if (secureExtras != null && secureExtras.Count > 0)
					form.AddField("extra", secureExtras.ToJson());
			}
			else
			{
				// One provider serves all three fields; each field gets a fresh encryptor, so each
				// ciphertext starts its CBC chain from the same IV.
				using (var des = new DESCryptoServiceProvider())
				{
					des.Key = key;
					des.IV = IV;
					des.Mode = CipherMode.CBC;
					des.Padding = PaddingMode.ISO10126;

					using (var m = new MemoryStream())
					{
						// Disposing the writer closes the CryptoStream, which writes the final
						// padded block; m.ToArray is therefore read only after the using block
						// ends.
						using (var enc = des.CreateEncryptor())
						using (var crypto = new CryptoStream(m, enc, CryptoStreamMode.Write))
						using (var w = new StreamWriter(crypto, Utilities.UTF8Encoding))
						{
							JValue.WriteJson(save, new JsonWriter(w));
							w.Flush();
						}

						// Ciphertext is Base64-encoded for the text field, while the encrypted log
						// below is attached as raw binary.
						form.AddField("data", Convert.ToBase64String(m.ToArray()));
					}

					if (!string.IsNullOrEmpty(log))
					{
						using (var m = new MemoryStream())
						{
							using (var enc = des.CreateEncryptor())
							using (var crypto = new CryptoStream(m, enc, CryptoStreamMode.Write))
							using (var w = new StreamWriter(crypto, Utilities.UTF8Encoding))
							{
								w.Write(log);
								w.Flush();
							}

							form.AddBinaryData("log", m.ToArray());
						}
					}

					// Extra is encrypted only when non-empty, matching the plain path.
					if (secureExtras != null && secureExtras.Count > 0)
					{
						using (var m = new MemoryStream())
						{
							using (var enc = des.CreateEncryptor())
							using (var crypto = new CryptoStream(m, enc, CryptoStreamMode.Write))
							using (var w = new StreamWriter(crypto, Utilities.UTF8Encoding))
							{
								JValue.WriteJson(secureExtras, new JsonWriter(w));
								w.Flush();
							}

							form.AddField("extra", Convert.ToBase64String(m.ToArray()));
						}
					}
				}
			}
		}

		/// <summary>
		/// Derives an 8-byte key from a 56-character hex session token; any other length or a null
		/// token gives null, which callers treat as "send plain".
		/// </summary>
		public static byte[] K(string token)
		{
			if (token == null || token.Length != 56)
				return null;
			var bytes = new byte[8];
			for (var i = 0; i < 4; i++)
			{
				// Four groups of two bytes start at characters 8, 22, 36 and 50; each group reads
				// four consecutive characters, so the last one read is index 53.
				var index = 14 * i + 8;
				for (var j = 0; j < 2; j++)
				{
					var c1 = token[index];
					var c2 = token[index + 1];
					// Each character pair becomes one byte: a character below 58 ('0'–'9') loses
					// 48, any other loses 87, so 'a'–'f' map to 10–15; "a3" gives (10<<4)|3 = 163.
					bytes[i * 2 + j] = (byte)(((c1 - (c1 < 58 ? 48 : 87)) << 4) | (c2 - (c2 < 58 ? 48 : 87)));
				    index += 2;
				}
			}
			return bytes;
		}

		/// <summary>
		/// Throws unless the player cache holds a remote token; oldSession is sent only when
		/// non-empty.
		/// </summary>
		public RemoteRequestAuth Authenticate(string oldSession)
		{
			if (string.IsNullOrEmpty(GlobalSingleton<Player>.current.cache.remoteToken))
				throw new InvalidOperationException("Player doesn't have token");

			var form = new WWWForm();
			form.AddField("token", GlobalSingleton<Player>.current.cache.remoteToken);
			if (!string.IsNullOrEmpty(oldSession))
				form.AddField("oldSession", oldSession);
			return MakeUnsecureAuth("authenticate", form);
		}

		public RemoteRequestAuth AuthenticateVK(string token, string oldSession = null)
		{
			var form = new WWWForm();
			form.AddField("VKtoken", token);
			if (!string.IsNullOrEmpty(oldSession))
				form.AddField("oldSession", oldSession);
			form.AddField("systemLanguage", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage);
			form.AddField("systemCountry", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry);
			return MakeUnsecureAuth("authenticateVK", form);
		}

		/// <summary>
		/// Registration goes through the session-bound request, so it applies to the current
		/// session rather than creating one.
		/// </summary>
		public RemoteRequestSecure RegisterVK(string VKtoken)
		{
			var form = new WWWForm();
			form.AddField("VKtoken", VKtoken);
			form.AddField("systemLanguage", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage);
			form.AddField("systemCountry", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry);
			return MakeSecureRequest("registerVK", form, false);
		}

		/// <summary>
		/// The ids are sent as a single JSON array string in the friends field.
		/// </summary>
		public RemoteRequestSecure GetFriendsVK(IList<int> vkIds)
		{
			var jArray = new JArray(vkIds.Count);
			for (var i = 0; i < vkIds.Count; i++)
			{
				jArray.Add(vkIds[i]);
			}

			var form = new WWWForm();
			form.AddField("friends", jArray.ToJson());
			return MakeSecureRequest("getFriendsVK", form, false);
		}

		public RemoteRequestAuth AuthenticateFB(string token, string oldSession = null)
		{
			var form = new WWWForm();
			form.AddField("FBtoken", token);
			if (!string.IsNullOrEmpty(oldSession))
				form.AddField("oldSession", oldSession);
			form.AddField("systemLanguage", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage);
			form.AddField("systemCountry", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry);
			return MakeUnsecureAuth("authenticateFB", form);
		}

		public RemoteRequestSecure RegisterFB(string token)
		{
			var form = new WWWForm();
			form.AddField("FBtoken", token);
			form.AddField("systemLanguage", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage);
			form.AddField("systemCountry", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry);
			return MakeSecureRequest("registerFB", form, false);
		}

		public RemoteRequestSecure GetFriendsFB(IList<string> fbIds)
		{
			var jArray = new JArray(fbIds.Count);
			for (var i = 0; i < fbIds.Count; i++)
			{
				jArray.Add(fbIds[i]);
			}

			var form = new WWWForm();
			form.AddField("friends", jArray.ToJson());
			return MakeSecureRequest("getFriendsFB", form, false);
		}

		public RemoteRequestAuth AuthenticateEmail(string email, string password, string oldSession)
		{
			var form = new WWWForm();
			form.AddField("email", email);
			// The email is stored in the player cache before the request is sent, whatever the
			// outcome.
			GlobalSingleton<Player>.current.cache.remoteEmail = email;
			form.AddField("password", password);
			if (!string.IsNullOrEmpty(oldSession))
				form.AddField("oldSession", oldSession);
			form.AddField("systemLanguage", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage);
			form.AddField("systemCountry", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry);
			return MakeUnsecureAuth("authenticateEmail", form);
		}

		/// <summary>
		/// The name field is optional and omitted when null or empty.
		/// </summary>
		public RemoteRequestSecure RegisterEmail(string name, string email, string password)
		{
			var form = new WWWForm();
			if (!string.IsNullOrEmpty(name)) form.AddField("name", name);
			form.AddField("email", email);
			GlobalSingleton<Player>.current.cache.remoteEmail = email;
			form.AddField("password", password);
			form.AddField("systemLanguage", GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage);
			form.AddField("systemCountry", GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry);
			return MakeSecureRequest("registerEmail", form, false);
		}

		public RemoteRequestUnsecure CheckEmail(string email, string name, string password)
		{
			var form = new WWWForm();
			if (!string.IsNullOrEmpty(name)) form.AddField("name", name);
			form.AddField("email", email);
			form.AddField("password", password);
			return MakeUnsecureRequest("checkEmail", form);
		}

		public RemoteRequestUnsecure ResetEmailPassword(string email)
		{
			var form = new WWWForm();
			form.AddField("email", email);
			return MakeUnsecureRequest("resetEmailPassword", form);
		}

		/// <summary>
		/// Missing tracking values are sent as empty strings, so the server always receives every
		/// field.
		/// </summary>
		public RemoteRequestSecure ReportCampaignInfo()
		{
			var form = new WWWForm();
			var info = GlobalSingleton<Player>.current.cache;
			form.AddField("store", (string)info.trackingStore ?? string.Empty);
			form.AddField("source", (string)info.trackingSource ?? string.Empty);
			form.AddField("friend", (string)info.trackingFriend ?? string.Empty);
			form.AddField("extra", (string)info.trackingExtra ?? string.Empty);
			form.AddField("channel", (string)info.trackingChannel ?? string.Empty);
			form.AddField("url", (string)info.trackingUrl ?? string.Empty);
			form.AddField("installReferrer", (string)info.trackingRawReferrer ?? string.Empty);
			form.AddField("installId", info.trackingInstallationId ?? string.Empty);
			return MakeSecureRequest("reportCampaignInfo", form, false);
		}

		/// <summary>
		/// userId falls back to "0" when the cache holds none.
		/// </summary>
		public RemoteRequestUnsecure ReportAdjustAttribution(AdjustAttribution attr)
		{
			var form = new WWWForm();
			form.AddField("installationId", GameConfig.installationId);
			form.AddField("userId", GlobalSingleton<Player>.current.cache.userId ?? "0");
			form.AddField("adgroup", attr.adgroup ?? string.Empty);
			form.AddField("campaign", attr.campaign ?? string.Empty);
			form.AddField("clickLabel", attr.clickLabel ?? string.Empty);
			form.AddField("creative", attr.creative ?? string.Empty);
			form.AddField("network", attr.network ?? string.Empty);
			form.AddField("trackerName", attr.trackerName ?? string.Empty);
			form.AddField("trackerToken", attr.trackerToken ?? string.Empty);
			return MakeUnsecureRequest("reportAdjustAttribution", form);
		}

		public RemoteRequestSecure GetParcels(bool openingCity)
		{
			var form = new WWWForm();
			if (openingCity)
				form.AddField("openingCity", 1);
			return MakeSecureRequest("getParcels", form, false);
		}

		public RemoteRequestSecure GetDuelsStatus()
		{
			return MakeSecureRequest("getDuelStatus", null, false);
		}

		/// <summary>
		/// Requests a duel match; the player's army is encrypted with the session key when K yields
		/// one and sent as plain JSON otherwise.
		/// </summary>
		public RemoteRequestSecure MatchDuel(DuelsMatchingMode mode, int? eventId, long? clanDuelId, bool isRaidbossDuel, string[] bossArmy, bool friendlyPvp)
		{
			var form = new WWWForm();
			var playerArmy = DuelsConfiguration.MakePlayerArmyJson(-1, true, friendlyPvp);
			string army;

			var encKey = K(_remoteSessionToken);
			if (encKey != null)
			{
				using (var des = new DESCryptoServiceProvider())
				{
					des.Key = encKey;
					des.IV = IV;
					des.Mode = CipherMode.CBC;
					des.Padding = PaddingMode.ISO10126;

					using (var m = new MemoryStream())
					{
						using (var enc = des.CreateEncryptor())
							using (var crypto = new CryptoStream(m, enc, CryptoStreamMode.Write))
							using (var w = new StreamWriter(crypto, Utilities.UTF8Encoding))
						{
							JValue.WriteJson(playerArmy, new JsonWriter(w));
							w.Flush();
						}

						army = Convert.ToBase64String(m.ToArray());
					}
				}
			}
			else
			{
				army = playerArmy.ToJson();
			}

			form.AddField("army", army);

			// Players below level 30 add the saveArmy marker.
			if (GlobalSingleton<Player>.current.level < 30)
			{
				form.AddField("saveArmy", string.Empty);
			}

			if (isRaidbossDuel)
			{
				form.AddField("isRaidbossDuel", string.Empty);
			}

			// Only one selector is sent: a clan duel id wins over an event id, which wins over the
			// mode; an event sends mode 0.
			if (clanDuelId.HasValue)
			{
				form.AddField("clanDuelId", clanDuelId.Value.ToString());
			}
			else if (eventId.HasValue)
			{
				form.AddField("eventId", eventId.Value);
				form.AddField("mode", 0);
			}
			else
			{
				form.AddField("mode", (int)mode);
			}

			if (bossArmy != null)
			{
				// The boss army is joined with commas, e.g. ["a","b"] becomes "a,b".
				var str = string.Join(",", bossArmy);
				form.AddField("raidbossArmy", str);
			}

			return MakeSecureRequest("matchDuel", form, false);
		}

		public RemoteRequestSecure EndDuel(RemoteEndDuelData data)
		{
			var form = new WWWForm();
			form.AddField("enemy", data.enemyId);
			if (data.win)
				form.AddField("win", string.Empty);
			if (data.isOnline)
				form.AddField("online", string.Empty);
			// Invariant culture keeps '.' as the decimal separator, so 0.5 is sent as "0.5" on any
			// locale; a missing factor is sent as "-1.0".
			form.AddField("enemyLossFactor", data.enemyLossFactor.HasValue ? data.enemyLossFactor.Value.ToString(CultureInfo.InvariantCulture) : "-1.0");
			if (data.ignoreRating)
				form.AddField("noRating", string.Empty);
			// Kills are sent only when positive.
			if (data.kills > 0)
				form.AddField("kills", data.kills);
			return MakeSecureRequest("endDuel", form, false);
		}

		public RemoteRequestSecure GetLadder(bool global)
		{
			var form = new WWWForm();
			// The presence of the empty cluster field selects the global ladder.
			if (global)
				form.AddField("cluster", string.Empty);
			return MakeSecureRequest("getLadder", form, false);
		}

		public RemoteRequestSecure DescribeOffer(int id)
		{
			var form = new WWWForm();
			form.AddField("offer", id);
			return MakeSecureRequest("describeOffer", form, false);
		}

		public RemoteRequestSecure RefreshOffer(int id)
		{
			var form = new WWWForm();
			form.AddField("offer", id);
			return MakeSecureRequest("refreshOffer", form, false);
		}

		public RemoteRequestSecure ArmOffer(int id, bool disarm, int random)
		{
			var form = new WWWForm();
			form.AddField("offer", id);
			if (disarm)
				form.AddField("disarm", string.Empty);
			// Zero means no random value, so the field is left out.
			if (random != 0)
				form.AddField("random", random);
			return MakeSecureRequest("armOffer", form, false);
		}

		public RemoteRequestUnsecure ReportErrors(StringBuilder errors)
		{
			var form = new WWWForm();
			// Uses Player.userId, not the cached userId that ReportAdjustAttribution sends; the
			// errors text is attached as an errors.log file.
			form.AddField("userId", GlobalSingleton<Player>.current.userId);
			form.AddField("installationId", GameConfig.installationId);
			form.AddBinaryData("errors", Utilities.UTF8Encoding.GetBytes(errors.ToString()), "errors.log");

			var r = MakeUnsecureRequest("reportErrors", form);
			return r;
		}

		public RemoteRequestSecure GetOnlineArena()
		{
			var form = new WWWForm();
			return MakeSecureRequest("getOnlineArena", form);
		}

		public RemoteRequestSecure GetRaidbossBattle(bool connected)
		{
			var form = new WWWForm();
			if (connected)
				form.AddField("connected", string.Empty);
			return MakeSecureRequest("getRaidbossBattle", form);
		}

		public RemoteRequestSecure CreateClan(string name)
		{
			var form = new WWWForm();
			form.AddField("name", name);
			form.AddField("language", Localization.GetSystemLanguageCode(Localization.currentLocale));
			return MakeSecureRequest("createClan", form);
		}

		public RemoteRequestSecure ChangeNickname(string nickname)
		{
			var form = new WWWForm();
			form.AddField("nickname", nickname);
			return MakeSecureRequest("changeNickname", form);
		}

		public RemoteRequestSecure GetClan(int id = 0, long clanChatMaxId = 0)
		{
			var form = new WWWForm();
			if (id != 0)
				form.AddField("id", id);
			// Long values go through ToString because WWWForm.AddField has only string and int
			// overloads.
			if (clanChatMaxId > 0L)
				form.AddField("clanChatMaxId", clanChatMaxId.ToString());
			return MakeSecureRequest("getClan", form);
		}

		public RemoteRequestSecure GetClansLadder(bool global)
		{
			var form = new WWWForm();
			if (global)
				form.AddField("cluster", string.Empty);
			return MakeSecureRequest("getClansLadder", form);
		}

		public RemoteRequestSecure ListClans(int count, string name, int rating, bool language)
		{
			var form = new WWWForm();
			form.AddField("count", count);
			if (!string.IsNullOrEmpty(name))
				form.AddField("name", name);
			// A rating of -1 means no rating filter.
			if (rating != -1)
				form.AddField("rating", rating);
			if (language)
				form.AddField("language", Localization.GetSystemLanguageCode(Localization.currentLocale));
			return MakeSecureRequest("listClans", form);
		}

		public RemoteRequestSecure JoinClan(int id)
		{
			var form = new WWWForm();
			form.AddField("id", id);
			return MakeSecureRequest("joinClan", form);
		}

		public RemoteRequestSecure EditClan(int id, string description, int premoderate, int rating, string language)
		{
			var form = new WWWForm();
			form.AddField("id", id);
			if (description != null)
				form.AddField("description", description);
			if (language != null)
				form.AddField("language", language);
			// Int32.MinValue means the field is not sent, leaving premoderate or rating out of the
			// edit.
			if (premoderate != Int32.MinValue)
				form.AddField("premoderate", premoderate);
			if (rating != Int32.MinValue)
				form.AddField("rating", rating);
			return MakeSecureRequest("editClan", form);
		}

		public RemoteRequestSecure MemberClan(string action, int id)
		{
			var form = new WWWForm();
			form.AddField("action", action);
			form.AddField("player", id);
			return MakeSecureRequest("memberClan", form);
		}

		/// <summary>
		/// Extra ids are sent as a JSON array only when the list is non-null and non-empty.
		/// </summary>
		public RemoteRequestSecure GetClanMessages(long fromMessageId, List<long> ids = null)
		{
			JArray jArray = null;
			if (ids != null && ids.Count > 0)
			{
				jArray = new JArray(ids.Count);
				for (int i = 0; i < ids.Count; i++)
				{
					jArray.Add(ids[i]);
				}
			}
			var form = new WWWForm();
			form.AddField("from", fromMessageId.ToString());
			if (jArray != null)
				form.AddField("extraIds", jArray.ToJson());
			return MakeSecureRequest("getClanMessages", form);
		}

		public RemoteRequestSecure PostClanMessage(string body, long fromMessageId)
		{
			var form = new WWWForm();
			form.AddField("body", body);
			form.AddField("from", fromMessageId.ToString());
			return MakeSecureRequest("postClanMessage", form);
		}

		public RemoteRequestSecure GetAvaiableRequestItems()
		{
			var form = new WWWForm();
			return MakeSecureRequest("getAskResources", form, false);
		}

		public RemoteRequestSecure ClanSendResourceRequest(string itemId, long fromMessageId)
		{
			var form = new WWWForm();
			form.AddField("itemId", itemId);
			form.AddField("from", fromMessageId.ToString());
			return MakeSecureRequest("clanSendResourceRequest", form, false);
		}

		/// <summary>
		/// The exchange payload follows the same rule as MatchDuel: encrypted and Base64-encoded
		/// with the session key, or plain JSON without one.
		/// </summary>
		public RemoteRequestSecure ReserveExchangeOperation(JObject exchangeJson)
		{
			var form = new WWWForm();

			var encKey = K(_remoteSessionToken);
			if (encKey == null)
			{
				form.AddField("exchangeOperation", exchangeJson.ToJson());
			}
			else
			{
				using (var des = new DESCryptoServiceProvider())
				{
					des.Key = encKey;
					des.IV = IV;
					des.Mode = CipherMode.CBC;
					des.Padding = PaddingMode.ISO10126;

					using (var m = new MemoryStream())
					{
						using (var enc = des.CreateEncryptor())
							using (var crypto = new CryptoStream(m, enc, CryptoStreamMode.Write))
							using (var w = new StreamWriter(crypto, Utilities.UTF8Encoding))
						{
							JValue.WriteJson(exchangeJson, new JsonWriter(w));
							w.Flush();
						}

						form.AddField("exchangeOperation", Convert.ToBase64String(m.ToArray()));
					}
				}
			}

			return MakeSecureRequest("reserveExchangeOperation", form, false);
		}

		/// <summary>
		/// An id of zero or less omits the field.
		/// </summary>
		public RemoteRequestSecure GetProfile(int id)
		{
			var form = new WWWForm();
			if (id > 0)
				form.AddField("id", id);
			return MakeSecureRequest("getProfile", form, false);
		}

		/// <summary>
		/// All ids are packed into one JSON array field.
		/// </summary>
		public RemoteRequestSecure GetComplexItems(List<int> ids)
		{
			var jArray = new JArray(ids.Count);
			for (int i = 0; i < ids.Count; i++)
			{
				jArray.Add(ids[i]);
			}

			var form = new WWWForm();
			form.AddField("ids", jArray.ToJson());
			return MakeSecureRequest("getComplexItems", form);
		}

		public RemoteRequestSecure DescribeEvent(int id)
		{
			var form = new WWWForm();
			form.AddField("event", id);
			return MakeSecureRequest("describeEvent", form, false);
		}

		public RemoteRequestSecure Ping()
		{
			var form = new WWWForm();
			return MakeSecureRequest("checkPing", form, false);
		}

		public RemoteRequestSecure CheckBossBattle(int id)
		{
			var form = new WWWForm();
			form.AddField("id", id);
			return MakeSecureRequest("checkBossBattle", form, false);
		}

		public RemoteRequestSecure GetItemEnchantment(PlayerItemData itemData)
		{
			var form = new WWWForm();
			form.AddField("item", itemData.name);
			form.AddField("level", itemData.level);
			var result = MakeSecureRequest("getItemEnchantment", form, false);
			return result;
		}

		protected override void DoAwake()
		{ }

		/// <summary>
		/// Every factory registers the new request with the Helper before returning it.
		/// </summary>
		protected RemoteRequestUnsecure MakeUnsecureRequest(string action, WWWForm parameters)
		{
			var r = new RemoteRequestUnsecure(GameConfig.server.apiServers, action, parameters);
			_helper.SetupRequest(r);
			return r;
		}

		protected RemoteRequestAuth MakeUnsecureAuth(string action, WWWForm parameters)
		{
			var r = new RemoteRequestAuth(GameConfig.server.apiServers, action, parameters);
			_helper.SetupRequest(r);
			return r;
		}

		protected RemoteRequestSecure MakeSecureRequest(string action, WWWForm parameters, bool fullStatus = false)
		{
			// The token is read at creation and kept in the request; RequestSecure.DoComplete
			// compares it against the current token later.
			var r = new RequestSecure(remoteSessionToken, GameConfig.server.apiServers, action, parameters, fullStatus);
			_helper.SetupRequest(r);
			return r;
		}

		/// <summary>
		/// Setting null marks the session unauthenticated if a token was set.
		/// </summary>
		public void ClearRemoteSession()
		{
			remoteSessionToken = null;
		}

		public void SetRemoteSession(string remoteSessionToken)
		{
			// Rejects null or empty input; whitespace-only input passes this check and is
			// normalised by the property setter.
			if (string.IsNullOrEmpty(remoteSessionToken))
				throw new ArgumentException("remoteSessionToken");
			this.remoteSessionToken = remoteSessionToken;
		}
	}
}
