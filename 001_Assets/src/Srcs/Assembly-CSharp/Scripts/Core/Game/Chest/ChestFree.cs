using System;
using System.Collections.Generic;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    using UnityEngine;

    #if UNITY_EDITOR
    using UnityEditor;
    #endif

    public class ChestFree : Chest
    {
        public const int MaxChests = 2;
        public const int CreatureSlots = 2;
        public const float Cooldown = 4f*3600f;

        private const int CommonWeight = 1100;
        private const int RareWeight = 200;
        private const int EliteWeight = 20;

        private const int GoldMin = 100;
        private const int GoldMax = 120;
        private const int GoldPerLevel = 0;

        private const int DiamondsMin = 1;
        private const int DiamondsMax = 1;
        private const float DiamondsMaxProbability = 0.30f;

        private const float DiamondsInsteadCreatures = 0.34f;
        private const float DiamondsFromLevel = 5.0f;

        public const int ResourcesMin = 1;
        
        //2016.10.16 - Имеющиеся изображения ресурсов подошли к концу, потому ресурс № 3 заблокирован
        public const int ResourcesMax = 2;

        private float _timeSinceChest = 0.0f;

        public RalteNex.Event onUpdateChest = new RalteNex.Event();


        public override string id
        {
            get { return "free"; }
        }

        public int count { get; protected set; }

        public List<ChestResult> result { get; private set; }

        public int secondsToChest
        {
            get { return Mathf.Max(0, Mathf.RoundToInt(Cooldown - _timeSinceChest)); }
        }


        public override string GetAdjective()
        {
            return Localization.GetMessage("ChestFree.Free");
        }

        /// <summary>
        /// Сгенерировать награду(не забрав сундучок)
        /// </summary>
        public List<ChestResult> GenerateChestResult()
        {

			int freeChestResDropStartLevel = GlobalSingleton<Player>.current.cache.vars.freeChestResDropStartLevel;
			float freeChestResDropProbabilityInc = GlobalSingleton<Player>.current.cache.vars.freeChestResDropProbabilityInc;
			float freeChestResDropProbabilityMax = GlobalSingleton<Player>.current.cache.vars.freeChestResDropProbabilityMax;
			float freeChestResDropProbabilityStart = GlobalSingleton<Player>.current.cache.vars.freeChestResDropProbabilityStart;

            var result = new List<ChestResult>(4);

            if (GlobalSingleton<Player>.current.cache.goldChestFree > 0)
            {
                result.Add(new ChestResultGold(GlobalSingleton<Player>.current.cache.goldChestFree));
            }
            else
            {
                result.Add(new ChestResultGold(GlobalSingleton<Player>.current.GetRandomValue(4, GoldMin, GoldMax + 1) + GlobalSingleton<Player>.current.level * GoldPerLevel));
            }
			var bannedFaction = (GlobalSingleton<Player>.current.unitsAvailable.Count <= 3)
				? GlobalSingleton<Player>.current.currentFaction.faction : CreatureFaction.Unknown;

			var available = CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= GlobalSingleton<Player>.current.level && GlobalSingleton<Player>.current.GetFaction(c.faction) != null && c.faction != bannedFaction && c.rareness <= CreatureRareness.Elite, (a, b) => (int)a.rareness - (int)b.rareness);
            float _resChance = freeChestResDropProbabilityStart + Mathf.Min(((GlobalSingleton<Player>.current.level - freeChestResDropStartLevel)*freeChestResDropProbabilityInc), freeChestResDropProbabilityMax);

            for (int i = 0; i < CreatureSlots; ++i)
            {
                if (i == 0 && GlobalSingleton<Player>.current.level >= DiamondsFromLevel && GlobalSingleton<Player>.current.GetRandomValue(4) < DiamondsInsteadCreatures)
                {
                    int diamondsMin = DiamondsMin;
                    int diamondsMax = GlobalSingleton<Player>.current.GetRandomValue(4, 0, 100) < DiamondsMaxProbability * 100 ? DiamondsMax : DiamondsMin;

                    result.Add(new ChestResultDiamonds(GlobalSingleton<Player>.current.GetRandomValue(4, diamondsMin, diamondsMax + 1), "ChestFree"));
                }
                else if (i == 1 && GlobalSingleton<Player>.current.level >= freeChestResDropStartLevel && GlobalSingleton<Player>.current.GetRandomValue(4) < _resChance)
                {
					//2016.10.16 - Имеющиеся изображения ресурсов подошли к концу, потому ресурс № 3 заблокирован
					result.Add(new ChestResultResources(Tables.AvailableChestFreeResources[GlobalSingleton<Player>.current.GetRandomValue(4, 0, Tables.AvailableChestFreeResources.Length)], GlobalSingleton<Player>.current.GetRandomValue(4, ResourcesMin, ResourcesMax + 1)));
                }
                else
                {
                    int rnd = GlobalSingleton<Player>.current.GetRandomValue(4, 0, CommonWeight + RareWeight + EliteWeight);
                    int rareness;

                    if (rnd < CommonWeight)
                    {
                        rareness = 0;
                    }
                    else if (rnd < CommonWeight + RareWeight + EliteWeight - 20)
                    {
                        rareness = 1;
                    }
                    else
                    {
                        rareness = 2;
                    }

                    for (; rareness >= 0; --rareness)
                    {
                        int begin = available.BinarySearchFirst(rareness, (c, v) => (int)c.rareness - v);

                        if (begin < 0)
                        {
                            continue;
                        }

                        int end = available.BinarySearchFirst(rareness + 1, (c, v) => (int)c.rareness - v);

                        if (end < 0)
                        {
                            end = ~end;
                        }

                        int index = GlobalSingleton<Player>.current.GetRandomValue(4, begin, end);
                        CreatureMetadata metadata = available[index];
                        available.RemoveAt(index);

                        result.Add(new ChestResultUnit(metadata));

                        break;
                    }
                }
            }

            if (GlobalSingleton<Player>.current.level >= 5.0f)
            {
                AddXPResult(result, 0.5f);
            }

            Utilities.Shuffle(result);

            return result;
        }


        /// <summary>
        /// Запрос на сервер internal: "Что там сундуки выпавшие?" и получение ответа
        /// </summary>
        public System.Collections.IEnumerator GenerateRemoteChestResult()
        {
			LoadingPopup loader = LoadingPopup.Create (Localization.GetMessage ("Common.Loading"));

			GameCost cost = new GameCost(GameCurrency.Gold, 0);
			ChestOperation operation = new ChestOperation(ExchangeOperation.GetTimestamp(), ChestType.Free, cost, 0, -1, result);

            using (var request = GlobalSingleton<Remote>.current.ReserveExchangeOperation(operation.ToJson()))
            {
                while (request.status == RemoteRequestStatus.Working)
                {
                    yield return null;
                }

                if (request.status != RemoteRequestStatus.Success)
                {
                    //Сервер не доступен
                    if (request.error.CheckOffline())
                    {
                        GenerateOfflineSlot();
                    }
                    else
                    {
                        result = null;
                        AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
                    }
					loader.Close ();
                    yield break;
                }

                JObject receivedOperationJson = ((JValue)request.result).Object("exchangeOperation");

                if (receivedOperationJson != null)
                {
                    operation = new ChestOperation(receivedOperationJson);
                }
            }
            result = null;
			GlobalSingleton<Player>.current.AddExchangeOperation(operation);
			ISaveManagerSaveResult save = GlobalSingleton<SaveManager>.current.Save(GlobalSingleton<Player>.current, false);

			while (!save.IsCompleted) 
			{
				yield return null;
			}
			loader.Close ();
        }

        /// <summary>
        /// Забрать сундучок и вернуть его содержимое (без проверки на наличие / БЕЗ УЧЕТА ДАННЫХ С internal СЕРВЕРА)
        /// </summary>
        public List<ChestResult> Consume1()
        {
            if (count == 0)
            {
                return null;
            }

            if (count == 2)
            {
                _timeSinceChest = 0;
            }

            GlobalSingleton<Player>.current.allOpenChestFree += 1;
            count--;

            onUpdateChest.Fire();
            return ConsumeUnconditionally1(null);
        }

        /// <summary>
        /// Забрать сундучок и вернуть его содержимое (без проверки на наличие / БЕЗ УЧЕТА ДАННЫХ С internal СЕРВЕРА)
        /// </summary>
        public List<ChestResult> ConsumeUnconditionally1(JObject extraLog)
        {
            List<ChestResult> result = GenerateChestResult();

            JObject jlog = new JObject
            {
                { "id", "free" },
			}.AppendExtra(extraLog);

            FillLog(jlog, result);

            GlobalSingleton<Player>.current.LogAction("chest", jlog);
            return result;
        }


		/// <summary>
		/// Забрать сундучок и вернуть его содержимое
		/// </summary>
		public System.Collections.IEnumerator Consume()
		{
			if (count == 0)
			{
				yield break;
			}

			if (count == 2)
			{
				_timeSinceChest = 0;
			}

			GlobalSingleton<Player>.current.allOpenChestFree += 1;

			count--;

			onUpdateChest.Fire();
			yield return GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(ConsumeUnconditionally(null));

		}

		/// <summary>
		/// Забрать сундучок и вернуть его содержимое (без проверки на наличие)
		/// </summary>
		public System.Collections.IEnumerator ConsumeUnconditionally(JObject extraLog)
		{
            result = GenerateChestResult();

            for (int i = 0; i < result.Count; ++i)
            {
                ChestResultUnit unit = result[i] as ChestResultUnit;
                if (unit != null && unit.creature != null)
                {
                    if (unit.creature.rareness == CreatureRareness.Elite || unit.creature.rareness == CreatureRareness.Legend)
                    {
                        yield return GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult());
                        break;
                    }
                }
            }

            if (result != null)
            {
			    for (int i = 0; i < result.Count; ++i)
                {
				    result[i].Apply();
                }

			    JObject jlog = new JObject
				    {
					    { "id", "free" },
				    }.AppendExtra(extraLog);

			    FillLog(jlog, result);

			    GlobalSingleton<Player>.current.LogAction("chest", jlog);
            }
		}

        public override void Step(float dt)
        {
            if (count < MaxChests)
            {
                _timeSinceChest += dt;

                while (_timeSinceChest >= Cooldown)
                {
                    _timeSinceChest -= Cooldown;

                    count++;
                    onUpdateChest.Fire();

                    if (count >= MaxChests)
                    {
                        _timeSinceChest = 0;
                        break;
                    }
                }
            }
        }

        #region Сериализация/Десериализация

		
        public override void WriteJson(JObject data)
        {
            data["count"] = count;
            if (count < MaxChests)
            {
                data["time"] = _timeSinceChest;
            }
        }

        public override void ReadJson(JObject data)
        {
            if (data == null)
            {
                count = 1;
                _timeSinceChest = 0;
            }
            else
            {
                count = Mathf.Clamp(data.Int("count"), 0, MaxChests);

                _timeSinceChest = System.Math.Max(0f, data.Float("time"));

                if (count == 2)
                {
                    _timeSinceChest = 0;
                }
            }
        }

        private void GenerateOfflineSlot()
        {
            for (int i = 0; i < result.Count; ++i)
            {
                ChestResultUnit unit = result[i] as ChestResultUnit;
                if (unit != null && unit.creature != null)
                {
                    if (unit.creature.rareness == CreatureRareness.Elite || unit.creature.rareness == CreatureRareness.Legend)
                    {
                        result[i] = new ChestResultUnit(Tables.GenerateOfflineCreature());
                    }
                }
            }            
        }

        #endregion
    }
}
