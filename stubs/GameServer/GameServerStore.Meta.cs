// Stand-in for the game server: the metagame. Exchange operations (reserved, then confirmed by the save that holds them;
// chests the device sends without results are drawn here), parcels and offers (a store purchase the server is told of,
// DeliverPurchase, becomes a parcel; the settings' gifts are each player's parcels once), the ping, and clans (members
// and roles, resource requests).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

public sealed partial class GameServerStore
{
	/// <summary>The creature offers: the creature, how many the offer gives. Each lasts OfferTime once described.</summary>
	public static readonly (int Id, string Creature, int Amount)[] Offers =
	{
		(1, "Bat", 6), (2, "Wizard", 3), (3, "Calypso", 3), (4, "Thorn", 4), (5, "Hunter", 5), (6, "Barbarian", 4),
		(7, "Cannoneer", 3), (8, "Arbalester", 5), (9, "Ogre", 2), (10, "Ent", 2), (11, "Yeti", 2), (12, "Monk", 4),
		(13, "GhostDreadful", 2),
	};
	public const string OfferProduct = "offer_creature";
	public static readonly TimeSpan OfferTime = TimeSpan.FromHours(24);

	/// <summary>The diamonds each diamond product gives (with its bonus).</summary>
	public static readonly Dictionary<string, int> DiamondProducts = new Dictionary<string, int>
	{
		["diamonds_100"] = 100, ["diamonds_500"] = 550, ["diamonds_1200"] = 1400, ["diamonds_2500"] = 3100,
	};

	/// <summary>What a clan member may ask the others for: id, resource, amount, the duel rating needed, the row shown.</summary>
	public static readonly (string Id, string Resource, int Amount, int Rating, int Row)[] AskResources =
	{
		("wood", "wood", 10, 0, 0), ("iron", "iron", 10, 0, 0), ("leather", "leather", 5, 1050, 1),
		("crystal", "crystal", 3, 1150, 2), ("scale", "dragon_scale", 1, 1300, 3),
	};
	public static readonly TimeSpan AskResourcesCooldown = TimeSpan.FromHours(8);

	/// <summary>The game's tunable values the server hands the device with its parcels (the device keeps them in its cache).</summary>
	public readonly JsonObject MetaVars = new JsonObject
	{
		["buyingGoldDirectly"] = true, ["chestNormalCostGoldLimit"] = 5000, ["chestNormalCostDiamonds"] = 20, ["taskDiamondCostTimeFactor"] = 10,
	};
	public const int ClanMaxMembers = 30;

	/// <summary>By a clan member's role (Member, Officer, ViceLeader, Leader): the roles that may promote, demote, kick them.</summary>
	private static readonly int[][] ClanLaws =
	{
		new[] { 4 | 8, 8, 8, 0 },
		new[] { 0, 4 | 8, 8, 0 },
		new[] { 2 | 4 | 8, 4 | 8, 8, 0 },
	};

	public sealed class MetaRecord
	{
		public readonly List<JsonObject> Reserved = new List<JsonObject>();
		public readonly List<JsonObject> Parcels = new List<JsonObject>();
		public readonly Dictionary<int, DateTime> OfferExpires = new Dictionary<int, DateTime>();
		public int ArmedOffer;
		public bool Gifted;
		public DateTime NextResourceRequest;
	}

	public sealed class ClanRecord
	{
		public int Id;
		public string Name, Language;
		public readonly Dictionary<int, int> Roles = new Dictionary<int, int>();
		public readonly List<JsonObject> Messages = new List<JsonObject>();
	}

	public readonly Dictionary<int, MetaRecord> MetaRecords = new Dictionary<int, MetaRecord>();
	public readonly List<ClanRecord> Clans = new List<ClanRecord>();
	private readonly Random _metaRandom = new Random();
	private int _lastOperationId, _lastParcelId, _lastMessageId;

	private MetaRecord MetaOf(GameServerPlayer player)
	{
		if (!MetaRecords.TryGetValue(player.UserId, out var record))
			MetaRecords[player.UserId] = record = new MetaRecord();
		return record;
	}

	private ClanRecord ClanOf(GameServerPlayer player) => Clans.Find(c => c.Roles.ContainsKey(player.UserId));

	private static int IntOf(JsonNode node, int def = 0) => node is JsonValue v && v.TryGetValue(out int i) ? i : def;

	/// <summary>The store tells the server of a paid purchase: the player gets its product as a parcel (an offer's
	/// creature when the player armed an offer). Only the store (a test, here) calls it.</summary>
	public void DeliverPurchase(int userId, string productId, string orderId)
	{
		var meta = MetaRecords.TryGetValue(userId, out var m) ? m : MetaRecords[userId] = new MetaRecord();
		var parcel = new JsonObject { ["id"] = ++_lastParcelId, ["orderId"] = orderId };
		if (DiamondProducts.TryGetValue(productId, out int diamonds))
		{
			parcel["type"] = "diamonds";
			parcel["value"] = diamonds;
		}
		else if (productId == OfferProduct && Offers.Any(o => o.Id == meta.ArmedOffer))
		{
			var offer = Offers.First(o => o.Id == meta.ArmedOffer);
			parcel["type"] = "creature";
			parcel["name"] = offer.Creature;
			parcel["value"] = offer.Amount;
			meta.ArmedOffer = 0;
		}
		else
			return;
		meta.Parcels.Add(parcel);
	}

	partial void HandleMeta(string action, GameServerSettings settings, IDictionary<string, string> form, IDictionary<string, byte[]> files, ref JsonObject answer)
	{
		switch (action)
		{
			case "reserveExchangeOperation": case "getParcels": case "describeOffer": case "refreshOffer": case "armOffer":
			case "checkPing": case "createClan": case "getClan": case "listClans": case "joinClan": case "memberClan":
			case "getAskResources": case "clanSendResourceRequest":
				var player = BySession(form);
				answer = player == null ? Error("not_authenticated") : Meta(action, player, settings, form);
				break;
		}
	}

	private JsonObject Meta(string action, GameServerPlayer player, GameServerSettings settings, IDictionary<string, string> form)
	{
		var meta = MetaOf(player);
		var clan = ClanOf(player);
		switch (action)
		{
			case "reserveExchangeOperation":
				var field = Field(form, "exchangeOperation");
				var operation = ParseObject(GameServerCrypto.DecryptBase64(GameServerCrypto.K(player.Session), field)) ?? ParseObject(field);
				return operation == null ? Error("invalid_input") : Reserve(player, meta, operation);
			case "getParcels":
				if (!meta.Gifted)
				{
					foreach (var gift in settings.Gifts)
					{
						var parcel = (JsonObject)gift.DeepClone();
						parcel["id"] = ++_lastParcelId;
						meta.Parcels.Add(parcel);
					}
					meta.Gifted = true;
				}
				return new JsonObject
				{
					["parcels"] = new JsonArray(meta.Parcels.Select(p => (JsonNode)p.DeepClone()).ToArray()),
					["offers"] = new JsonArray(Offers.Select(o => (JsonNode)o.Id).ToArray()),
					["vars"] = MetaVars.DeepClone(),
				};
			case "describeOffer":
			case "refreshOffer":
			case "armOffer":
				int id = int.TryParse(Field(form, "offer"), out var offerId) ? offerId : 0;
				if (!Offers.Any(o => o.Id == id))
					return Error("not_found");
				if (action == "armOffer")
				{
					meta.ArmedOffer = form.ContainsKey("disarm") ? (meta.ArmedOffer == id ? 0 : meta.ArmedOffer) : id;
					return Success();
				}
				if (action == "refreshOffer" || !meta.OfferExpires.ContainsKey(id))
					meta.OfferExpires[id] = DateTime.UtcNow + OfferTime;
				var (_, creature, amount) = Offers.First(o => o.Id == id);
				return new JsonObject { ["offer"] = new JsonObject
				{
					["id"] = id, ["creature"] = creature, ["amount"] = amount, ["product"] = OfferProduct,
					["expires"] = meta.OfferExpires[id].ToString("o"), ["expired"] = DateTime.UtcNow >= meta.OfferExpires[id],
				} };
			case "checkPing":
				return new JsonObject { ["time"] = DateTime.UtcNow.ToString("o") };
			case "createClan":
				var name = Field(form, "name")?.Trim();
				if (clan != null)
					return Error("bad_state");
				if (string.IsNullOrEmpty(name))
					return Error("invalid_input");
				if (Clans.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
					return Error("name_taken");
				clan = new ClanRecord { Id = Clans.Count == 0 ? 1 : Clans.Max(c => c.Id) + 1, Name = name, Language = Field(form, "language") };
				clan.Roles[player.UserId] = 3;
				Clans.Add(clan);
				return new JsonObject { ["clan"] = DescribeClan(clan) };
			case "getClan":
				var shown = int.TryParse(Field(form, "id"), out var clanId) ? Clans.Find(c => c.Id == clanId) : clan;
				return new JsonObject { ["clan"] = shown == null ? null : DescribeClan(shown) };
			case "listClans":
				int count = int.TryParse(Field(form, "count"), out var n) ? n : 10;
				var filter = Field(form, "name");
				var listed = Clans.Where(c => filter == null || c.Name.Contains(filter, StringComparison.OrdinalIgnoreCase)).Take(count);
				return new JsonObject { ["clans"] = new JsonArray(listed.Select(c => (JsonNode)new JsonObject
					{ ["id"] = c.Id, ["name"] = c.Name, ["members"] = c.Roles.Count }).ToArray()) };
			case "joinClan":
				var joined = int.TryParse(Field(form, "id"), out var joinId) ? Clans.Find(c => c.Id == joinId) : null;
				if (joined == null)
					return Error("not_found");
				if (clan != null)
					return Error("bad_state");
				if (joined.Roles.Count >= ClanMaxMembers)
					return Error("max_players");
				joined.Roles[player.UserId] = 0;
				return new JsonObject { ["clan"] = DescribeClan(joined) };
			case "memberClan":
				return ChangeMember(player, clan, Field(form, "action"), int.TryParse(Field(form, "player"), out var target) ? target : 0);
			case "getAskResources":
				if (clan == null)
					return Error("not_in_clan");
				return new JsonObject { ["items"] = new JsonArray(AskResources.Select(a => (JsonNode)new JsonObject
					{ ["id"] = a.Id, ["resId"] = a.Resource, ["amount"] = a.Amount, ["rating"] = a.Rating, ["row"] = a.Row }).ToArray()) };
			case "clanSendResourceRequest":
				return AskForResources(player, meta, clan, Field(form, "itemId"));
		}
		return null;
	}

	private JsonObject Reserve(GameServerPlayer player, MetaRecord meta, JsonObject operation)
	{
		if (operation["cost"] is JsonObject cost && IntOf(operation["offerId"], -1) < 0)
		{
			var currency = (cost["currency"] as JsonValue)?.GetValue<string>() == "Diamonds" ? "diamonds" : "gold";
			int reserved = meta.Reserved.Where(o => o["cost"] is JsonObject c && IntOf(o["offerId"], -1) < 0
				&& ((c["currency"] as JsonValue)?.GetValue<string>() == "Diamonds" ? "diamonds" : "gold") == currency).Sum(o => IntOf(o["cost"]["value"]));
			if (IntOf(cost["value"]) < 0 || IntOf(cost["value"]) > IntOf(player.Data[currency]) - reserved)
				return Error("not_enough");
		}
		if (StringOf(operation["type"]) == "chest" && operation["results"] == null)
		{
			var results = DrawChest(IntOf(operation["lib"]), IntOf(player.Data["level"], 1));
			if (results == null)
				return Error("invalid_input");
			operation["results"] = results;
		}
		if (StringOf(operation["type"]) == "raidbossCooldown")
		{
			if (IntOf(operation["cost"]) > IntOf(player.Data["diamonds"]))
				return Error("not_enough");
			ResetRaidbossCooldown(player);
		}
		operation["id"] = ++_lastOperationId;
		meta.Reserved.Add(operation);
		return new JsonObject { ["exchangeOperation"] = operation.DeepClone() };
	}

	/// <summary>The results of a chest drawn by the server: lib 3 small premium, 4 premium, 12 legend, 6 duels.</summary>
	private JsonArray DrawChest(int lib, int level)
	{
		var results = new JsonArray();
		string kind = lib == 3 ? "unitPremiumSmall" : lib == 6 ? "unit" : "unitPremium";
		JsonObject Unit(int rareness, int unitLevel) => new JsonObject
			{ ["type"] = kind, ["rareness"] = rareness, ["pick"] = _metaRandom.Next(int.MaxValue), ["level"] = unitLevel };
		int Roll(params int[] weights)
		{
			int r = _metaRandom.Next(weights.Sum());
			for (int i = 0; i < weights.Length; i++)
				if ((r -= weights[i]) < 0)
					return i;
			return weights.Length - 1;
		}
		switch (lib)
		{
			case 12:
				results.Add(Unit(3, 1));
				return results;
			case 4:
				bool legend = false;
				for (int i = 0; i < 5; i++)
				{
					int r = Roll(0, 500, 200, 60);
					if (r == 3 && legend)
						r = 2;
					legend |= r == 3;
					results.Add(Unit(r, r == 1 ? _metaRandom.Next(2, 4) : r == 2 ? _metaRandom.Next(1, 4) : 1));
				}
				if (!results.Any(u => IntOf(u["rareness"]) >= 2))
					results[_metaRandom.Next(results.Count)] = Unit(2 + Roll(200, 60), 1);
				results.Add(new JsonObject { ["type"] = "xp", ["value"] = (int)Math.Round(3f * 20 * level), ["premium"] = true });
				return results;
			case 3:
				for (int i = 0; i < 5; i++)
				{
					int r = Roll(1000, 350, 50, 5);
					results.Add(Unit(r, r <= 1 ? _metaRandom.Next(1, 3) : 1));
				}
				if (!results.Any(u => IntOf(u["rareness"]) >= 1))
					results[_metaRandom.Next(results.Count)] = Unit(1 + Roll(350, 50, 5), 1);
				results.Add(new JsonObject { ["type"] = "xp", ["value"] = (int)Math.Round(0.5f * 20 * level), ["premium"] = true });
				return results;
			case 6:
				results.Add(new JsonObject { ["type"] = "gold", ["value"] = _metaRandom.Next(300, 501) });
				results.Add(new JsonObject { ["type"] = "diamonds", ["value"] = _metaRandom.Next(3, 5), ["source"] = "ChestDuel" });
				string[][] tiers = { new[] { "wood", "iron" }, new[] { "leather" }, new[] { "crystal" }, new[] { "dragon_scale" } };
				int tier = Roll(100, 50, 20, 10);
				results.Add(new JsonObject { ["type"] = "resources", ["id"] = tiers[tier][_metaRandom.Next(tiers[tier].Length)], ["value"] = _metaRandom.Next(1, 4 - tier / 2) });
				for (int i = 0; i < 2; i++)
					results.Add(Unit(Roll(900, 250, 70, 7), 1));
				if (!results.Any(u => IntOf(u["rareness"]) >= 1))
					results[results.Count - 1] = Unit(1 + Roll(250, 70, 7), 1);
				if (level >= 5)
					results.Add(new JsonObject { ["type"] = "xp", ["value"] = (int)Math.Round(0.5f * 20 * level), ["premium"] = false });
				return results;
		}
		return null;
	}

	partial void SavedMeta(GameServerPlayer player, IDictionary<string, string> form, JsonObject answer)
	{
		var meta = MetaOf(player);
		var confirmed = new JsonArray();
		if (player.Data["exchangeOperations"] is JsonArray operations)
			foreach (var operation in operations.OfType<JsonObject>().ToList())
			{
				var reserved = meta.Reserved.Find(o => IntOf(o["id"]) == IntOf(operation["id"]) && o["ts"]?.ToJsonString() == operation["ts"]?.ToJsonString());
				if (reserved == null)
					continue;
				meta.Reserved.Remove(reserved);
				operations.Remove(operation);
				confirmed.Add(new JsonObject { ["id"] = reserved["id"]?.DeepClone(), ["ts"] = reserved["ts"]?.DeepClone() });
			}
		answer["exchangeOperations"] = confirmed;
		var dropped = new JsonArray();
		try
		{
			foreach (var id in JsonNode.Parse(Field(form, "consumedParcels") ?? "[]") as JsonArray ?? new JsonArray())
				if (meta.Parcels.RemoveAll(p => IntOf(p["id"]) == IntOf(id)) > 0)
					dropped.Add(IntOf(id));
		}
		catch (JsonException)
		{
		}
		answer["consumedParcels"] = dropped;
	}

	private JsonObject DescribeClan(ClanRecord clan) => new JsonObject
	{
		["id"] = clan.Id, ["name"] = clan.Name, ["language"] = clan.Language,
		["lastMessageId"] = clan.Messages.Count == 0 ? "0" : StringOf(clan.Messages[^1]["id"]),
		["members"] = new JsonArray(clan.Roles.Select(r => (JsonNode)new JsonObject
			{ ["id"] = r.Key, ["role"] = r.Value, ["name"] = Players.Find(p => p.UserId == r.Key)?.Name ?? "#" + r.Key }).ToArray()),
	};

	/// <summary>Promotes, demotes or kicks a member as the acting member's role allows (ClanLaws); promoting the vice leader
	/// hands the leadership over.</summary>
	private JsonObject ChangeMember(GameServerPlayer player, ClanRecord clan, string what, int target)
	{
		int law = what == "promote" ? 0 : what == "demote" ? 1 : what == "kick" ? 2 : -1;
		if (law < 0)
			return Error("unknown_action");
		if (clan == null || !clan.Roles.TryGetValue(target, out int role) || target == player.UserId)
			return Error("not_found");
		int actor = clan.Roles[player.UserId];
		if ((ClanLaws[law][role] & (1 << actor)) == 0)
			return Error("not_allowed");
		var changes = new JsonArray();
		if (law == 2)
			clan.Roles.Remove(target);
		else
		{
			clan.Roles[target] = role + (law == 0 ? 1 : -1);
			changes.Add(new JsonObject { ["id"] = target, ["role"] = clan.Roles[target] });
			if (clan.Roles[target] == 3)
			{
				clan.Roles[player.UserId] = 2;
				changes.Add(new JsonObject { ["id"] = player.UserId, ["role"] = 2 });
			}
		}
		return new JsonObject { ["changes"] = changes };
	}

	/// <summary>Posts the member's request for a resource to the clan's chat, at most once every AskResourcesCooldown.</summary>
	private JsonObject AskForResources(GameServerPlayer player, MetaRecord meta, ClanRecord clan, string itemId)
	{
		if (clan == null)
			return Error("not_in_clan");
		var item = AskResources.FirstOrDefault(a => a.Id == itemId);
		if (item.Id == null)
			return Error("not_found");
		var now = DateTime.UtcNow;
		if (now < meta.NextResourceRequest)
			return Error("too_often", new JsonObject { ["currentTime"] = now.ToString("o"), ["availableTime"] = meta.NextResourceRequest.ToString("o") });
		if ((DuelRecords.TryGetValue(player.UserId, out var duels) ? duels.Rating : StartRating) < item.Rating)
			return Error("low_rating");
		meta.NextResourceRequest = now + AskResourcesCooldown;
		var message = new JsonObject
		{
			["id"] = (++_lastMessageId).ToString(), ["type"] = "resourceRequest", ["player"] = player.UserId,
			["resId"] = item.Resource, ["amount"] = item.Amount, ["time"] = now.ToString("o"),
		};
		clan.Messages.Add(message);
		return new JsonObject { ["messageId"] = message["id"]?.DeepClone() };
	}
}
