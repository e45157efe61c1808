// Stand-in for the device's service plug-ins: the VK SDK's Java side (com.belsafen.tech.vk.Plugin: signs in the local user
// that the settings name, token "vk:<id>" kept in the data folder as the SDK keeps it, and answers the VK API methods the
// game calls from the settings' friends), Tapjoy (never connects: no offers), Google Play ads (nothing to show), Google
// Analytics and local notifications (taken, nothing sent or shown) and the callback manager's data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.StandIn
{
	public static partial class AndroidPlugins
	{
		const string Vk = "com.belsafen.tech.vk.Plugin";
		const string VkManager = "PPVKManager";

		/// <summary>VK app requests (invites) sent: the friend's id.</summary>
		public static readonly List<string> VkAppRequests = new List<string>();

		static void ResetServices()
		{
			VkAppRequests.Clear();
		}

		static object CallService(AndroidJavaObject self, string method, object[] args, out bool answered)
		{
			answered = true;
			switch (self.m_ClassName + "." + method)
			{
				case "com.belsafen.tech.core.UnityCallbackManager.getInstance":
					return Obj("com.belsafen.tech.core.UnityCallbackManager");
				case "com.belsafen.tech.core.UnityCallbackManager.recoverData":
					return Result(args);
				case "java.lang.Boolean.booleanValue":
					return self.Get<bool>("value");
				case "com.belsafen.tech.tapjoy.Plugin.connect":
					return Notify("PPTapjoyManager", "_PP_Callback_Connect", Obj("java.lang.Boolean", ("value", false)));
				case "com.belsafen.tech.googleplay.BillingManager.recoverPurchasesWithCallback":
					return Notify("PPGoogleBillingManager", "_PPGoogleBilling_Callback_RecoverPurchases",
						Obj("RecoverResult", ("data", new AndroidJavaObject[0]), ("hasCallback", true), ("hasContinuation", false)));
				case "com.belsafen.tech.googleplay.BillingManager.recoverPurchases":
					Notify("PPGoogleBillingManager", "_PPGoogleBilling_Callback_RecoverPurchases",
						Obj("RecoverResult", ("data", new AndroidJavaObject[0]), ("hasCallback", false), ("hasContinuation", false)));
					return null;
			}
			if (self.m_ClassName == Vk)
				return CallVk(method, args);
			answered = false;
			return null;
		}

		static string VkSessionPath
		{
			get { return Path.Combine(EngineLoop.Settings.DataPath, "vk.session"); }
		}

		static string VkUser
		{
			get { return File.Exists(VkSessionPath) ? File.ReadAllText(VkSessionPath).Trim() : null; }
		}

		static AndroidJavaObject VkToken(string user)
		{
			return Obj("com.vk.sdk.VKAccessToken", ("userId", user), ("accessToken", "vk:" + user));
		}

		static object CallVk(string method, object[] args)
		{
			switch (method)
			{
				case "isLoggedIn":
					return VkUser != null;
				case "getCurrentToken":
					return VkUser != null ? VkToken(VkUser) : null;
				case "wakeUpSession":
					return Notify(VkManager, "_PPVK_Callback_WakeUpSession", Obj("VKWakeUpResult", ("state", VkUser != null ? 6 : 1)));
				case "authorize":
					var user = EngineLoop.Settings.SocialUser;
					if (user == null || string.IsNullOrEmpty(user.Id))
						return Notify(VkManager, "_PPVK_Callback_UserDeniedAccess", Obj("com.vk.sdk.api.VKError", ("errorCode", -102), ("errorReason", "user_denied"), ("errorMessage", "User canceled request")));
					File.WriteAllText(VkSessionPath, user.Id);
					return Notify(VkManager, "_PPVK_Callback_ReceivedNewToken", VkToken(user.Id));
				case "deauthorize":
					if (File.Exists(VkSessionPath))
						File.Delete(VkSessionPath);
					return null;
				case "request":
					var parameters = new Dictionary<string, string>();
					var kv = (string[])args[1];
					for (int i = 0; i + 1 < kv.Length; i += 2)
						parameters[kv[i]] = kv[i + 1];
					int code;
					string message;
					var response = VkApi((string)args[0], parameters, out code, out message);
					return Notify(VkManager, "_PPVK_Callback_Request", Obj("com.vk.sdk.api.VKResponse",
						("errorCode", code), ("errorMessage", message), ("response", response == null ? null : JsonSerializer.Serialize(response))));
				case "getResult":
					return Result(args);
			}
			return null;
		}

		/// <summary>The VK API methods the game calls, answered for the signed-in user from the settings' friends.</summary>
		static object VkApi(string method, Dictionary<string, string> parameters, out int code, out string message)
		{
			code = 0;
			message = null;
			var me = VkUser;
			if (me == null)
			{
				code = 5;
				message = "User authorization failed: no access_token passed.";
				return null;
			}
			var friends = EngineLoop.Settings.SocialFriends;
			string value;
			switch (method)
			{
				case "friends.getAppUsers":
					return friends.Where(f => f.HasApp).Select(f => long.Parse(f.Id)).ToArray();
				case "users.get":
					var ids = parameters.TryGetValue("user_ids", out value) ? value.Split(',') : new[] { me };
					var people = friends.Concat(new[] { EngineLoop.Settings.SocialUser }).Where(a => a != null);
					return ids.Select(id => people.FirstOrDefault(a => a.Id == id)).Where(a => a != null).Select(VkUserObject).ToArray();
				case "apps.getFriendsList":
					var invitees = friends.Where(f => !f.HasApp).ToList();
					int offset = parameters.TryGetValue("offset", out value) ? int.Parse(value) : 0;
					int count = parameters.TryGetValue("count", out value) ? int.Parse(value) : 20;
					return new Dictionary<string, object>
					{
						{ "count", invitees.Count },
						{ "items", invitees.Skip(offset).Take(count).Select(VkUserObject).ToArray() },
					};
				case "apps.sendRequest":
					if (!parameters.TryGetValue("user_id", out value) || !friends.Any(f => f.Id == value))
					{
						code = 15;
						message = "Access denied: user is not a friend";
						return null;
					}
					VkAppRequests.Add(value);
					// Answers with the number of requests sent so far (1 for the first, 2 for the
					// second), while VK's apps.sendRequest answers with the id of the request it
					// created.
					return VkAppRequests.Count;
				case "groups.join":
					return 1;
			}
			code = 3;
			message = "Unknown method passed";
			return null;
		}

		static Dictionary<string, object> VkUserObject(SocialAccount a)
		{
			var name = (a.Name ?? string.Empty).Split(new[] { ' ' }, 2);
			return new Dictionary<string, object>
			{
				{ "id", long.Parse(a.Id) },
				{ "first_name", name[0] },
				{ "last_name", name.Length > 1 ? name[1] : string.Empty },
				{ "sex", a.Female ? 1 : 2 },
				{ "photo_100", a.Photo ?? string.Empty },
				{ "photo_200", a.Photo ?? string.Empty },
			};
		}
	}
}
