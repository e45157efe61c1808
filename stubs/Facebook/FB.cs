// Stand-in for the Facebook SDK for Unity (Facebook.Unity): signs in the local user that the settings name (token "fb:<id>",
// kept in the data folder as the SDK keeps its access token), answers /me and /me/friends from the settings' friends who
// play the game; app invites complete. Callbacks come on the next frame; it checks nothing and pays nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.MiniJSON;
using UnityEngine.StandIn;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppInviteResult : IResult
	{
	}

	internal sealed class Result : ILoginResult, IGraphResult, IAppInviteResult
	{
		public Result(string raw, string error, bool cancelled, AccessToken token)
		{
			RawResult = raw;
			Error = error;
			Cancelled = cancelled;
			AccessToken = token;
			ResultDictionary = raw != null ? Json.Deserialize(raw) as IDictionary<string, object> : null;
		}

		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }
		public AccessToken AccessToken { get; private set; }
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }
	}

	public static class FB
	{
		const string SessionFile = "facebook.session";

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		static string SessionPath
		{
			get { return Path.Combine(EngineLoop.Settings.DataPath, SessionFile); }
		}

		public static void Init(string appId, bool cookie = true, bool logging = true, bool status = true, bool xfbml = false,
			bool frictionlessRequests = true, string javascriptSDKLocale = "en_US", InitDelegate onInitComplete = null)
		{
			if (string.IsNullOrEmpty(appId))
				throw new ArgumentException("You must set the Facebook app id");
			var user = File.Exists(SessionPath) ? File.ReadAllText(SessionPath).Trim() : null;
			AccessToken.CurrentAccessToken = string.IsNullOrEmpty(user) ? null : new AccessToken("fb:" + user, user);
			if (onInitComplete != null)
				EngineLoop.Post(() => onInitComplete());
		}

		/// <summary>
		/// The permissions are ignored here and none are requested, unlike the SDK, which asks the
		/// user to grant them.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			var user = EngineLoop.Settings.SocialUser;
			Result result;
			if (user == null || string.IsNullOrEmpty(user.Id))
			{
				result = new Result("{\"cancelled\":true}", null, true, null);
			}
			else
			{
				AccessToken.CurrentAccessToken = new AccessToken("fb:" + user.Id, user.Id);
				File.WriteAllText(SessionPath, user.Id);
				result = new Result(Json.Serialize(new Dictionary<string, object> { { "access_token", "fb:" + user.Id }, { "user_id", user.Id } }), null, false, AccessToken.CurrentAccessToken);
			}
			if (callback != null)
				EngineLoop.Post(() => callback(result));
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			if (File.Exists(SessionPath))
				File.Delete(SessionPath);
		}

		/// <summary>
		/// The method and formData are ignored here, and only /me and /me/friends are answered. The
		/// SDK sends the request to the Graph API, which serves many other paths.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			var result = Graph(query);
			if (callback != null)
				EngineLoop.Post(() => callback(result));
		}

		static Result Graph(string query)
		{
			var token = AccessToken.CurrentAccessToken;
			if (token == null)
				return new Result(null, "An active access token must be used to query information about the current user.", false, null);
			var path = query.Split('?')[0].TrimEnd('/');
			if (path == "/me")
			{
				var user = EngineLoop.Settings.SocialUser;
				return Ok(new Dictionary<string, object> { { "id", token.UserId }, { "name", user != null && user.Id == token.UserId ? user.Name : token.UserId } });
			}
			if (path == "/me/friends")
			{
				var data = EngineLoop.Settings.SocialFriends.Where(f => f.HasApp)
					.Select(f => (object)new Dictionary<string, object> { { "id", f.Id }, { "name", f.Name } }).ToList();
				return Ok(new Dictionary<string, object> { { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", (long)EngineLoop.Settings.SocialFriends.Count } } } });
			}
			return new Result("{\"error\":{\"message\":\"Unknown path components: " + path + "\",\"code\":2500}}", "Unknown path components: " + path, false, null);
		}

		static Result Ok(Dictionary<string, object> answer)
		{
			return new Result(Json.Serialize(answer), null, false, null);
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
			{
				var result = IsLoggedIn ? new Result("{\"didComplete\":true}", null, false, null) : new Result(null, "Not logged in", false, null);
				if (callback != null)
					EngineLoop.Post(() => callback(result));
			}
		}
	}
}
