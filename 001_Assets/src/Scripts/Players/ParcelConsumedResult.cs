/*
 * Fetches parcels from the server, grants each id that was not already consumed to the current
 * player, and shows what was received. Receive polls the parcels request, applies any returned
 * vars to the player cache, collects offer ids, and passes each parcel to Consume. Consume drops
 * ids already consumed and applies the rest through Apply. Apply notes on the result whether an
 * item arrived as a duplicate; Display later reads that note to pick the popup and to save once
 * the popup closes. ReceiveAndShow runs Receive and then Display for every result, in order.
 */
using System.Collections;
using System.Collections.Generic;
using FTRuntime;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
	public enum ParcelConsumedResultDisplayMode
	{
		Background,
		Foreground,
		ForegroundPurchase,
	}

	public class ParcelConsumedResult
	{
		private const string BlessingClip = "Prefabs/Offers/BlessingClip";

		public int id { get; private set; }

		public string orderId { get; private set; }

		public string type { get; private set; }

		public int value { get; private set; }

		public string name { get; private set; }

		public int level { get; private set; }

		private bool _duplicate;

		private ParcelConsumedResult(JValue parcel)
		{
			id = parcel.Int("id");
			orderId = parcel.String("orderId");
			type = parcel.String("type");
			value = parcel.Int("value");
			name = parcel.String("name");
			// Parcels without a level count as level 1.
			level = parcel.Int("level", 1);
		}

		public static IEnumerator Receive(bool openingCity, List<ParcelConsumedResult> results, List<int> offers = null)
		{
			// The using block disposes the request on every exit, including the early yield break
			// when no parcels came back.
			using (var r = Remote.current.GetParcels(openingCity))
			{
				while (r.status == RemoteRequestStatus.Working)
				{
					yield return null;
				}
				var vars = r.status == RemoteRequestStatus.Success ? r.result.Object("vars") : null;
				if (vars != null)
				{
					var cache = Player.current.cache;
					cache.vars.ReadJson(vars);
					// Keeps the cached flag when vars leaves it out.
					cache.buyingGoldDirectly = vars.Bool("buyingGoldDirectly", cache.buyingGoldDirectly);
					SaveManager.current.SaveCache(Player.current);
				}
				var ids = r.status == RemoteRequestStatus.Success ? r.result.Array("offers") : null;
				if (ids != null && offers != null)
				{
					foreach (var id in ids)
					{
						offers.Add(id.Int());
					}
				}
				var parcels = r.status == RemoteRequestStatus.Success ? r.result.Array("parcels") : null;
				if (parcels == null)
				{
					yield break;
				}
				foreach (var parcel in parcels)
				{
					var result = Consume(parcel);
					if (result != null)
					{
						results.Add(result);
					}
				}
			}
			// The player is saved only when at least one parcel was newly applied, and the
			// coroutine waits for that save to finish.
			if (results.Count == 0)
			{
				yield break;
			}
			var save = SaveManager.current.Save(Player.current, false);
			while (!save.IsCompleted)
			{
				yield return null;
			}
		}

		public static IEnumerator ReceiveAndShow(bool openingCity)
		{
			var results = new List<ParcelConsumedResult>();
			var received = Receive(openingCity, results);
			// Steps the inner coroutine by hand and passes each value it yields on to this
			// coroutine's caller.
			while (received.MoveNext())
			{
				yield return received.Current;
			}
			foreach (var result in results)
			{
				var display = result.Display(ParcelConsumedResultDisplayMode.Foreground);
				while (display.MoveNext())
				{
					yield return display.Current;
				}
			}
		}

		public static ParcelConsumedResult Consume(JValue parcel)
		{
			// ConsumeParcel records the id. If id 42 comes in two responses, it is applied the
			// first time and gives null the second time.
			if (!Player.current.ConsumeParcel(parcel.Int("id")))
			{
				return null;
			}
			var result = new ParcelConsumedResult(parcel);
			result.Apply();
			return result;
		}

		private void Apply()
		{
			var player = Player.current;
			// An unknown type grants nothing but is still logged below.
			switch (type)
			{
				case "diamonds":
					player.AddDiamonds(value, "Parcel", orderId);
					break;
				case "gold":
					player.AddGold(value);
					break;
				case "creature":
					player.AddUnits(CreatureMetadata.Find(name), value);
					break;
				case "blessing":
					player.blessing.Add(value);
					break;
				case "resources":
					player.AddItemResource(name, value);
					break;
				case "item":
					// An item the player does not own is added at the parcel's level. An owned
					// item that has a crafting recipe trigger is only flagged as a duplicate for
					// Display. Any other owned item gains one level.
					var owned = player.GetItem(Item.Find(name));
					if (owned == null)
					{
						player.items.Add(new PlayerItemData { name = name, level = level });
					}
					else if (CraftingRecipeItemTriggered.Find(name) != null)
					{
						_duplicate = true;
					}
					else
					{
						owned.level++;
					}
					break;
			}
			player.LogAction("parcel", new JObject { { "id", id }, { "type", type }, { "value", value }, { "name", name } });
		}

		public IEnumerator Display(ParcelConsumedResultDisplayMode mode)
		{
			// Background mode grants silently; the two foreground modes differ only in the message
			// key.
			if (mode == ParcelConsumedResultDisplayMode.Background)
			{
				yield break;
			}
			string text = Localization.GetMessage(mode == ParcelConsumedResultDisplayMode.ForegroundPurchase ? "Parcels.Purchased" : "Parcels.Received");
			var bundle = CommonUI.current.commonUIBundle;
			Popup popup = null;
			switch (type)
			{
				case "diamonds":
					popup = RewardPopup.Create(text + " " + value, bundle, "diamond");
					break;
				case "gold":
					popup = RewardPopup.Create(text + " " + value, bundle, "coin");
					break;
				case "resources":
					popup = RewardPopup.Create(text + " " + Localization.GetMessage("ItemResources." + name + ".Title") + " x" + value,
						bundle, Tables.ItemResources[Tables.FindItemResourceIndex(name)].Icon);
					break;
				case "creature":
					var creature = CreatureMetadata.Find(name);
					popup = RewardPopup.Create(creature, text, "x" + value);
					break;
				case "blessing":
					popup = RewardPopup.Create(text + " " + Localization.GetMessage("Parcels.Blessing"), Resources.Load<SwfClipAsset>(BlessingClip));
					break;
				case "item":
					var item = Item.Find(name);
					popup = _duplicate
						? RewardItemConversionPopup.Create(text, CraftingRecipeItemTriggered.Find(name), level)
						: RewardPopup.Create(text, item, level);
					break;
			}
			// Waits until the popup object is destroyed. An unknown type leaves popup null and
			// skips the wait.
			while (popup)
			{
				yield return null;
			}
			// A duplicate item is saved once its conversion popup has closed.
			if (_duplicate)
			{
				Player.current.Save(false);
			}
		}
	}
}
