// Stand-in for the game server: the platform's actions (friends by social network id, password reset, install attribution,
// install tracking with its signature).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public sealed partial class GameServerStore
{
	/// <summary>Install attributions by installation id: the form as sent.</summary>
	public readonly Dictionary<string, Dictionary<string, string>> Attributions = new Dictionary<string, Dictionary<string, string>>();

	/// <summary>Tracked events, signed right: the form as sent.</summary>
	public readonly List<Dictionary<string, string>> TrackedEvents = new List<Dictionary<string, string>>();

	partial void HandlePlatform(string action, GameServerSettings settings, IDictionary<string, string> form, IDictionary<string, byte[]> files, ref JsonObject answer)
	{
		switch (action)
		{
			case "getFriendsFB":
			case "getFriendsVK":
				var player = BySession(form);
				answer = player == null ? Error("not_authenticated") : Friends(player, form, action == "getFriendsFB");
				break;
			case "resetEmailPassword":
				var email = Email(form);
				if (email == null)
					answer = Error("invalid_input");
				else
					answer = Players.Any(p => p.Email == email) ? Success() : Error("not_found");
				break;
			case "reportAdjustAttribution":
				var installation = Field(form, "installationId");
				if (string.IsNullOrEmpty(installation))
					answer = Error("invalid_input");
				else
				{
					Attributions[installation] = new Dictionary<string, string>(form);
					answer = Success();
				}
				break;
			case "track":
				if (Field(form, "sig") != TrackSignature(settings, form))
					answer = Error("invalid_signature");
				else
				{
					TrackedEvents.Add(new Dictionary<string, string>(form));
					answer = Success();
				}
				break;
		}
	}

	/// <summary>The players among the friends (a JSON array of Facebook or VK ids) the client sent.</summary>
	private JsonObject Friends(GameServerPlayer player, IDictionary<string, string> form, bool fb)
	{
		string[] ids;
		try
		{
			ids = JsonNode.Parse(Field(form, "friends") ?? "")?.AsArray().Select(n => n?.ToString()).ToArray();
		}
		catch (Exception e) when (e is JsonException || e is InvalidOperationException)
		{
			ids = null;
		}
		if (ids == null)
			return Error("invalid_input");
		var friends = new JsonArray();
		foreach (var p in Players.Where(p => p != player && ids.Contains(fb ? p.FbId : p.VkId)))
		{
			var friend = new JsonObject
			{
				["name"] = p.Name,
				["id"] = p.UserId,
				["rating"] = p.Data["rating"] is JsonValue rating && rating.TryGetValue(out int value) ? value : 0,
			};
			if (fb)
				friend["fbId"] = p.FbId;
			else
				friend["vkId"] = long.TryParse(p.VkId, out var vkId) ? vkId : 0;
			friends.Add(friend);
		}
		return new JsonObject { ["friends"] = friends };
	}

	/// <summary>md5 of the project, the form's fields but the signature sorted by name as name=value, and the secret.</summary>
	public static string TrackSignature(GameServerSettings settings, IDictionary<string, string> form)
	{
		var source = new StringBuilder(settings.TrackProject);
		foreach (var field in form.Where(f => f.Key != "sig").OrderBy(f => f.Key, StringComparer.Ordinal))
			source.Append(field.Key).Append('=').Append(field.Value);
		source.Append(settings.TrackSecret);
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(source.ToString()))).ToLowerInvariant();
	}
}
