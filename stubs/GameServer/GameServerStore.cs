// Stand-in for the game server: the players kept in memory and the answer to each action, computed from the form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>One player as the server knows it.</summary>
public sealed class GameServerPlayer
{
	public int UserId;
	public string Token, Session;
	public JsonObject Data;
	public string Faction;
	public string Name, Email, Password, FbId, VkId;
	public int RegisterType; // the account the player last registered or signed in with: 0 none, 1 e-mail, 2 VK, 3 Facebook
	public readonly StringBuilder Log = new StringBuilder();
}

/// <summary>The app's singleton: players, sessions and error reports. Lock Sync to read it while the server runs.</summary>
public sealed partial class GameServerStore
{
	public readonly object Sync = new object();
	public readonly List<GameServerPlayer> Players = new List<GameServerPlayer>();
	public readonly Dictionary<string, GameServerPlayer> Sessions = new Dictionary<string, GameServerPlayer>();
	public readonly List<string> ErrorReports = new List<string>();

	public static JsonObject Error(string code, JsonObject extra = null) =>
		extra == null ? new JsonObject { ["error"] = code } : new JsonObject { ["error"] = code, ["extra"] = extra };

	private static JsonObject Success() => new JsonObject { ["success"] = true };

	private static string Field(IDictionary<string, string> form, string name) => form.TryGetValue(name, out var value) ? value : null;

	private static string Email(IDictionary<string, string> form) =>
		Field(form, "email")?.Trim().ToLowerInvariant() is string email && email.Length > 0 ? email : null;

	/// <summary>The account id in the sign-in stand-ins' tokens "fb:&lt;user&gt;" / "vk:&lt;user&gt;"; null when malformed.</summary>
	private static string AccountId(IDictionary<string, string> form, bool fb)
	{
		var token = Field(form, fb ? "FBtoken" : "VKtoken");
		var id = token != null && token.StartsWith(fb ? "fb:" : "vk:", StringComparison.Ordinal) ? token.Substring(3).Trim() : "";
		return id.Length == 0 ? null : id;
	}

	public JsonObject Handle(string action, GameServerSettings settings, IDictionary<string, string> form, IDictionary<string, byte[]> files)
	{
		if (settings.Maintenance)
			return Error("maintenance");
		switch (action)
		{
			case "config":
				return new JsonObject
				{
					["apiVersions"] = new JsonArray(settings.ApiVersions.Select(v => (JsonNode)v).ToArray()),
					["minClientVersion"] = settings.MinClientVersion,
					["serverId"] = settings.ServerId,
					["minNameLength"] = settings.MinNameLength,
					["minPasswordLength"] = settings.MinPasswordLength,
				};
			case "newGame":
				return NewGame(form, files);
			case "authenticate":
				var token = Field(form, "token");
				return SignIn(string.IsNullOrEmpty(token) ? null : Players.Find(p => p.Token == token), form);
			case "authenticateEmail":
				var email = Email(form);
				var password = Field(form, "password");
				return SignIn(email == null ? null : Players.Find(p => p.Email == email && p.Password == password), form, 1);
			case "authenticateFB":
			case "authenticateVK":
				var fb = action == "authenticateFB";
				var id = AccountId(form, fb);
				return id == null ? Error("invalid_token") : SignIn(Players.Find(p => (fb ? p.FbId : p.VkId) == id), form, fb ? 3 : 2);
			case "continueGame":
				var known = BySession(form);
				return known == null ? Error("not_authenticated") : new JsonObject { ["userId"] = known.UserId };
			case "checkEmail":
				return Email(form) == null || string.IsNullOrEmpty(Field(form, "password")) ? Error("invalid_input") : RefuseAccount(settings, form, null) ?? Success();
			case "reportErrors":
				var errors = files.TryGetValue("errors", out var bytes) ? Encoding.UTF8.GetString(bytes) : Field(form, "errors");
				if (errors == null)
					return Error("invalid_input");
				ErrorReports.Add("userId=" + Field(form, "userId") + " installationId=" + Field(form, "installationId") + "\n" + errors);
				return Success();
			case "save":
			case "getStatus":
			case "registerEmail":
			case "registerFB":
			case "registerVK":
				var player = BySession(form);
				return player == null ? Error("not_authenticated") : Secure(action, settings, player, form, files);
			default:
				JsonObject answer = null;
				HandleDuels(action, settings, form, files, ref answer);
				HandleMeta(action, settings, form, files, ref answer);
				HandlePlatform(action, settings, form, files, ref answer);
				return answer ?? Error("unknown_action");
		}
	}

	// The actions of each part of the game, in GameServerStore.<Part>.cs: each sets answer when it knows the action.
	partial void HandleDuels(string action, GameServerSettings settings, IDictionary<string, string> form, IDictionary<string, byte[]> files, ref JsonObject answer);
	partial void HandleMeta(string action, GameServerSettings settings, IDictionary<string, string> form, IDictionary<string, byte[]> files, ref JsonObject answer);
	partial void HandlePlatform(string action, GameServerSettings settings, IDictionary<string, string> form, IDictionary<string, byte[]> files, ref JsonObject answer);
	// A save's part for the metagame: confirms its exchange operations and drops its consumed parcels (GameServerStore.Meta.cs).
	partial void SavedMeta(GameServerPlayer player, IDictionary<string, string> form, JsonObject answer);

	private GameServerPlayer BySession(IDictionary<string, string> form)
	{
		var session = Field(form, "session");
		return session != null && Sessions.TryGetValue(session, out var player) ? player : null;
	}

	private JsonObject NewGame(IDictionary<string, string> form, IDictionary<string, byte[]> files)
	{
		if (!ReadSecured(GameServerCrypto.IV, form, files, out var data, out var log))
			return Error("invalid_input");
		var player = new GameServerPlayer
		{
			UserId = Players.Count + 1,
			Token = GameServerCrypto.RandomHex(32),
			Data = data,
			Faction = Field(form, "faction") ?? StringOf(data["faction"]),
		};
		player.Log.Append(log);
		Players.Add(player);
		OpenSession(player);
		return new JsonObject { ["token"] = player.Token, ["session"] = player.Session, ["userId"] = player.UserId };
	}

	/// <summary>A new session replaces the player's old one.</summary>
	private void OpenSession(GameServerPlayer player)
	{
		if (player.Session != null)
			Sessions.Remove(player.Session);
		player.Session = GameServerCrypto.NewSession();
		Sessions[player.Session] = player;
	}

	private JsonObject SignIn(GameServerPlayer player, IDictionary<string, string> form, int registerType = 0)
	{
		if (player == null)
			return Error("invalid_credentials");
		if (registerType != 0)
			player.RegisterType = registerType;
		var oldSession = Field(form, "oldSession");
		if (!string.IsNullOrEmpty(oldSession))
			Sessions.Remove(oldSession);
		OpenSession(player);
		return new JsonObject { ["session"] = player.Session, ["userId"] = player.UserId, ["data"] = player.Data.DeepClone(),
			["token"] = player.Token, ["registerType"] = player.RegisterType, ["name"] = player.Name };
	}

	private JsonObject Secure(string action, GameServerSettings settings, GameServerPlayer player, IDictionary<string, string> form, IDictionary<string, byte[]> files)
	{
		switch (action)
		{
			case "save":
				if (!ReadSecured(GameServerCrypto.K(player.Session), form, files, out var data, out var log))
					return Error("invalid_input");
				player.Data = data;
				player.Faction = StringOf(data["faction"]) ?? player.Faction;
				player.Log.Append(log);
				var saved = Success();
				SavedMeta(player, form, saved);
				return saved;
			case "getStatus":
				var status = new JsonObject
				{
					["userId"] = player.UserId,
					["level"] = player.Data["level"] is JsonValue level && level.TryGetValue(out int value) ? value : 0,
					["faction"] = player.Faction,
				};
				if (form.ContainsKey("fullStatus"))
					status["data"] = player.Data.DeepClone();
				return new JsonObject { ["status"] = status };
			case "registerEmail":
				var email = Email(form);
				var password = Field(form, "password");
				if (email == null || string.IsNullOrEmpty(password))
					return Error("invalid_input");
				var refusal = RefuseAccount(settings, form, player);
				if (refusal != null)
					return refusal;
				player.Email = email;
				player.Password = password;
				player.Name = Field(form, "name") ?? player.Name;
				player.RegisterType = 1;
				return new JsonObject { ["success"] = true, ["registerType"] = player.RegisterType };
			default: // registerFB, registerVK
				var fb = action == "registerFB";
				var id = AccountId(form, fb);
				if (id == null)
					return Error("invalid_token");
				if (Players.Any(p => p != player && (fb ? p.FbId : p.VkId) == id))
					return Error(fb ? "fb_in_use" : "vk_in_use");
				if (fb)
					player.FbId = id;
				else
					player.VkId = id;
				player.RegisterType = fb ? 3 : 2;
				return new JsonObject { ["success"] = true, ["registerType"] = player.RegisterType };
		}
	}

	/// <summary>Why an e-mail account of this form can't be made (for this player, or before a new game), null when it can.</summary>
	private JsonObject RefuseAccount(GameServerSettings settings, IDictionary<string, string> form, GameServerPlayer player)
	{
		var name = Field(form, "name")?.Trim();
		if (name != null && (name.Length < settings.MinNameLength || !System.Text.RegularExpressions.Regex.IsMatch(name, @"^[ \w]*$")))
			return Error("invalid_name", new JsonObject { ["minNameLength"] = settings.MinNameLength });
		if (name != null && Players.Any(p => p != player && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
			return Error("name_occupied");
		if (Field(form, "password").Length < settings.MinPasswordLength)
			return Error("invalid_password", new JsonObject { ["minPasswordLength"] = settings.MinPasswordLength });
		var email = Email(form);
		if (Players.Any(p => p != player && p.Email == email))
			return Error("email_in_use");
		return player != null && player.Email != null ? Error("already_registered") : null;
	}

	/// <summary>The client's encrypted fields: data (a JSON object, required), log (binary, optional), extra (optional).</summary>
	private static bool ReadSecured(byte[] key, IDictionary<string, string> form, IDictionary<string, byte[]> files,
		out JsonObject data, out string log)
	{
		data = ParseObject(GameServerCrypto.DecryptBase64(key, Field(form, "data")));
		log = string.Empty;
		if (data == null)
			return false;
		if (files.TryGetValue("log", out var logBytes) && logBytes.Length > 0 && (log = GameServerCrypto.Decrypt(key, logBytes)) == null)
			return false;
		var extraField = Field(form, "extra");
		return string.IsNullOrEmpty(extraField) || ParseObject(GameServerCrypto.DecryptBase64(key, extraField)) != null;
	}

	private static string StringOf(JsonNode node) => node is JsonValue json && json.TryGetValue(out string value) ? value : null;

	private static JsonObject ParseObject(string json)
	{
		try
		{
			return json != null && JsonNode.Parse(json) is JsonObject data && data.Count >= 0 ? data : null; // Count reads it all: duplicate keys throw
		}
		catch (Exception e) when (e is JsonException || e is ArgumentException)
		{
			return null;
		}
	}
}
