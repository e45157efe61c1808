/*
 * Holds the player's locally cached account, purchase and tracking fields and round-trips them to
 * JSON. WriteJson and ReadJson use the same key names, so a field added to one must be added to
 * the other. The nested vars object is written and read through PlayerCacheVars. ReadJson assigns
 * every field from the given object and does not keep earlier values, except inside vars.
 */
using System;
using LitJson;

namespace BravelandOnline.Core
{
	public class PlayerCache
	{
		public RegisterProviderType registerType;
		public string remoteToken;
		public string remoteEmail;
		public string userId;
		public string name;
		public int rating;
		public int goldChestFree;
		public bool buyingGoldDirectly;
		/// <summary>
		/// Created up front so ReadJson can fill it in place rather than replace it.
		/// </summary>
		public PlayerCacheVars vars = new PlayerCacheVars();

		public TrackingValue trackingStore;
		public TrackingValue trackingSource;
		public TrackingValue trackingFriend;
		public TrackingValue trackingExtra;
		public TrackingValue trackingChannel;
		public TrackingValue trackingUrl;
		public TrackingValue trackingRawReferrer;
		public string trackingInstallationId;

		public int purchases;
		public int purchasedDiamonds;
		public DateTime newGameTimeUtc;
		public DateTime registerTimeUtc;

		public JObject WriteJson()
		{
			return new JObject
			{
				{ "registerType", (int)registerType },
				{ "remoteToken", remoteToken },
				{ "remoteEmail", remoteEmail },
				{ "userId", userId },
				{ "name", name },
				{ "rating", rating },
				{ "goldChestFree", goldChestFree },
				{ "buyingGoldDirectly", buyingGoldDirectly },
				{ "vars", vars.WriteJson() },
				{ "trackingStore", trackingStore },
				{ "trackingSource", trackingSource },
				{ "trackingFriend", trackingFriend },
				{ "trackingExtra", trackingExtra },
				{ "trackingChannel", trackingChannel },
				{ "trackingUrl", trackingUrl },
				{ "trackingRawReferrer", trackingRawReferrer },
				{ "trackingInstallationId", trackingInstallationId },
				{ "purchases", purchases },
				{ "purchasedDiamonds", purchasedDiamonds },
				{ "newGameTimeUtc", newGameTimeUtc },
				{ "registerTimeUtc", registerTimeUtc },
			};
		}

		public void ReadJson(JValue json)
		{
			// Cast back from the stored integer with no range check.
			registerType = (RegisterProviderType)json.Int("registerType");
			remoteToken = json.String("remoteToken");
			remoteEmail = json.String("remoteEmail");
			userId = json.String("userId");
			name = json.String("name");
			rating = json.Int("rating");
			goldChestFree = json.Int("goldChestFree");
			buyingGoldDirectly = json.Bool("buyingGoldDirectly");
			// Reads into the existing vars object, so settings the saved vars lack keep their
			// current values.
			vars.ReadJson(json.Value("vars"));
			// Tracking fields take the JSON value as stored, through TrackingValue's conversion
			// from JValue, not a string read.
			trackingStore = json.Value("trackingStore");
			trackingSource = json.Value("trackingSource");
			trackingFriend = json.Value("trackingFriend");
			trackingExtra = json.Value("trackingExtra");
			trackingChannel = json.Value("trackingChannel");
			trackingUrl = json.Value("trackingUrl");
			trackingRawReferrer = json.Value("trackingRawReferrer");
			trackingInstallationId = json.String("trackingInstallationId");
			purchases = json.Int("purchases");
			purchasedDiamonds = json.Int("purchasedDiamonds");
			newGameTimeUtc = json.DateTimeUtc("newGameTimeUtc");
			registerTimeUtc = json.DateTimeUtc("registerTimeUtc");
		}
	}
}
