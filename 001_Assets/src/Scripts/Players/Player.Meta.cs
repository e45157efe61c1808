/*
 * Keeps the player's economy and timed state: diamonds, tasks, blessing, five chests, a random
 * seed per purpose, pending exchange operations and consumed parcel ids. Save and load cover all
 * of it. Loading advances the timed parts by the time since metaTime through Step, which the host
 * object also calls on each of its steps. Exchange operations and parcel ids stay in the local
 * lists until a successful save answer lists them; OnSaveAnswered then removes them. Spending
 * checks the balance first and reports to tasks.
 */
using System;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using RalteNex.Fibers;
using UnityEngine;

namespace BravelandOnline.Core
{
	public partial class Player
	{
		public const int StartDiamonds = 50;

		private FiberHost _host;
		private bool _savesWatched;
		private int _allOpenChestFree;
		private readonly List<JObject> _exchangeOperations = new List<JObject>();
		private readonly Dictionary<int, uint> _random = new Dictionary<int, uint>();
		private readonly List<int> _consumedParcels = new List<int>();

		public int diamonds { get; private set; }

		public PlayerTasks tasks { get; private set; }

		public PlayerBlessing blessing { get; private set; }

		public ChestNormal chestNormal { get; private set; }

		public ChestPremium chestPremium { get; private set; }

		public ChestPremiumSmall chestPremiumSmall { get; private set; }

		public ChestFree chestFree { get; private set; }

		public ChestDuels chestDuels { get; private set; }

		public readonly Event<float> onStep = new Event<float>();

		public readonly Event<ExchangeOperation> onExchangeOperation = new Event<ExchangeOperation>();

		public MonoBehaviour hostBehaviour
		{
			get
			{
				// The host is created on first access and drives Step. The check uses Unity object
				// truthiness, so a destroyed host is created again.
				if (!_host)
				{
					_host = FiberHost.Create("PlayerHost");
					_host.onStep = Step;
				}
				return _host;
			}
		}

		public int allOpenChestFree
		{
			get { return _allOpenChestFree; }
			set
			{
				// Only increases report to OpenChests: going from 3 to 5 reports 2, and lowering
				// the value reports nothing.
				if (value > _allOpenChestFree)
				{
					tasks.Report(TaskKind.OpenChests, value - _allOpenChestFree);
				}
				_allOpenChestFree = value;
			}
		}

		public IEnumerable<Chest> chests
		{
			get { return new Chest[] { chestNormal, chestPremium, chestPremiumSmall, chestFree, chestDuels }; }
		}

		partial void ResetMeta()
		{
			diamonds = StartDiamonds;
			_allOpenChestFree = 0;
			_exchangeOperations.Clear();
			_random.Clear();
			_consumedParcels.Clear();
			// Tasks and blessing objects are reused across resets and cleared by reading null;
			// chests are created anew.
			tasks = tasks ?? new PlayerTasks();
			tasks.ReadJson(null);
			blessing = blessing ?? new PlayerBlessing();
			blessing.ReadJson(null);
			chestNormal = new ChestNormal();
			chestPremium = new ChestPremium();
			chestPremiumSmall = new ChestPremiumSmall();
			chestFree = new ChestFree();
			chestDuels = new ChestDuels();
			foreach (var chest in chests)
			{
				chest.ReadJson(null);
			}
			// Subscribes to save answers only once per player. Reading hostBehaviour here also
			// creates the host.
			if (hostBehaviour && !_savesWatched)
			{
				_savesWatched = true;
				SaveManager.current.OnStatusChanged += OnSaveAnswered;
			}
		}

		partial void WriteMeta(JObject data)
		{
			data["diamonds"] = diamonds;
			data["allOpenChestFree"] = _allOpenChestFree;
			var chestsJson = new JObject();
			foreach (var chest in chests)
			{
				var json = new JObject();
				chest.WriteJson(json);
				chestsJson[chest.id] = json;
			}
			data["chests"] = chestsJson;
			data["tasks"] = tasks.WriteJson();
			data["blessing"] = blessing.WriteJson();
			var random = new JObject();
			foreach (var pair in _random)
			{
				// Seeds are written as long so that uint values above the int range keep their
				// value.
				random[pair.Key.ToString()] = (long)pair.Value;
			}
			data["random"] = random;
			var operations = new JArray(_exchangeOperations.Count);
			foreach (var operation in _exchangeOperations)
			{
				operations.Add(operation);
			}
			data["exchangeOperations"] = operations;
			data["consumedParcels"] = ConsumedParcelsJson();
			// metaTime lets the next load measure how long the game was away.
			data["metaTime"] = DateTime.UtcNow;
		}

		partial void ReadMeta(JValue json)
		{
			diamonds = json.Int("diamonds", StartDiamonds);
			_allOpenChestFree = json.Int("allOpenChestFree");
			var chestsJson = json.Object("chests");
			foreach (var chest in chests)
			{
				// A missing chests object or a missing chest entry loads that chest from null.
				chest.ReadJson(chestsJson == null ? null : chestsJson.Object(chest.id));
			}
			tasks.ReadJson(json.Object("tasks"));
			blessing.ReadJson(json.Object("blessing"));
			var random = json.Object("random");
			if (random != null)
			{
				foreach (var pair in random)
				{
					_random[int.Parse(pair.Key)] = uint.Parse(pair.Value.String());
				}
			}
			var operations = json.Array("exchangeOperations");
			if (operations != null)
			{
				foreach (var operation in operations)
				{
					if (operation is JObject)
					{
						_exchangeOperations.Add((JObject)operation);
					}
				}
			}
			var parcels = json.Array("consumedParcels");
			if (parcels != null)
			{
				foreach (var parcel in parcels)
				{
					_consumedParcels.Add(parcel.Int());
				}
			}
			// Without metaTime the saved time defaults to now, so nothing is advanced. A negative
			// span is skipped.
			var saved = json.DateTimeUtc("metaTime", DateTime.UtcNow);
			var passed = (float)(DateTime.UtcNow - saved).TotalSeconds;
			if (passed > 0f)
			{
				Step(passed);
			}
		}

		private void Step(float dt)
		{
			foreach (var chest in chests)
			{
				chest.Step(dt);
			}
			tasks.Step(dt);
			blessing.Step(dt);
			onStep.Fire(dt);
		}

		public PlayerFaction GetFaction(CreatureFaction creatureFaction)
		{
			var own = currentFaction;
			return own != null && (creatureFaction == CreatureFaction.Unknown || creatureFaction == own.faction) ? own : null;
		}

		public void AddDiamonds(int amount, string category, string item = null)
		{
			// There is no lower bound here; an amount of any sign is added and logged.
			diamonds += amount;
			LogAction("diamonds", new JObject { { "value", amount }, { "category", category }, { "item", item } });
		}

		public bool SpendDiamonds(int amount, string category, string item = null)
		{
			// A negative amount or one larger than the balance is refused, and nothing changes.
			if (amount < 0 || amount > diamonds)
			{
				return false;
			}
			diamonds -= amount;
			LogAction("diamonds", new JObject { { "value", -amount }, { "category", category }, { "item", item } });
			tasks.Report(TaskKind.SpendDiamonds, amount);
			return true;
		}

		public bool Check(GameCost cost)
		{
			return cost.value <= (cost.currency == GameCurrency.Diamonds ? diamonds : gold);
		}

		public bool Spend(GameCost cost, string category, string item)
		{
			// Gold spends go through AddGold and are logged here; diamond spends are logged inside
			// SpendDiamonds.
			if (cost.value < 0 || !Check(cost))
			{
				return false;
			}
			if (cost.currency == GameCurrency.Diamonds)
			{
				return SpendDiamonds(cost.value, category, item);
			}
			AddGold(-cost.value);
			LogAction("gold", new JObject { { "value", -cost.value }, { "category", category }, { "item", item } });
			return true;
		}

		public float GetRandomValue(int purpose)
		{
			uint x;
			// A missing or zero state is seeded from the tick count mixed with the purpose. The
			// final OR with 1 keeps the seed from being zero, since zero stays zero under the
			// shifts below.
			if (!_random.TryGetValue(purpose, out x) || x == 0)
			{
				x = (uint)Environment.TickCount ^ (uint)(purpose + 1) * 2654435761u | 1u;
			}
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			_random[purpose] = x;
			// The top 24 bits divided by 2^24 give a value in [0, 1). The new state is stored, so
			// each purpose continues its own sequence across saves.
			return (x >> 8) / 16777216f;
		}

		public int GetRandomValue(int purpose, int min, int max)
		{
			// Maps the fraction into [min, max). For min 1, max 4 and a fraction of 0.5, it
			// returns 1 + 1 = 2. Min keeps the result below max, and an empty range returns min.
			return max <= min ? min : Mathf.Min(max - 1, min + (int)(GetRandomValue(purpose) * (max - min)));
		}

		public int GetRandomValue(LibPurpose purpose, int min, int max)
		{
			return GetRandomValue((int)purpose, min, max);
		}

		public void AddExchangeOperation(ExchangeOperation operation)
		{
			// The operation takes effect at once; its JSON stays queued until a save answer
			// confirms it.
			operation.Apply();
			_exchangeOperations.Add(operation.ToJson());
			if (operation is ChestOperation)
			{
				tasks.Report(TaskKind.OpenChests, 1);
			}
			onExchangeOperation.Fire(operation);
		}

		public bool ConsumeParcel(int id)
		{
			if (_consumedParcels.Contains(id))
			{
				return false;
			}
			_consumedParcels.Add(id);
			return true;
		}

		public JArray ConsumedParcelsJson()
		{
			var array = new JArray(_consumedParcels.Count);
			foreach (var id in _consumedParcels)
			{
				array.Add(id);
			}
			return array;
		}

		private void OnSaveAnswered(RemoteRequestSecure request)
		{
			if (request.status != RemoteRequestStatus.Success)
			{
				return;
			}
			var confirmed = request.result.Array("exchangeOperations");
			if (confirmed != null)
			{
				foreach (var item in confirmed)
				{
					// A confirmed operation is matched on both ts and id.
					_exchangeOperations.RemoveAll(o => o.String("ts") == item.String("ts") && o.Int("id") == item.Int("id"));
				}
			}
			var dropped = request.result.Array("consumedParcels");
			if (dropped != null)
			{
				foreach (var item in dropped)
				{
					_consumedParcels.Remove(item.Int());
				}
			}
		}
	}
}
