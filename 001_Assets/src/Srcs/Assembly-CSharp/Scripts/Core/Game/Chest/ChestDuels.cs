using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;
using RalteNex;

namespace BravelandOnline.Core
{
    #if UNITY_EDITOR
    using UnityEditor;
    #endif

    public class ChestDuels : Chest
    {
        public const int MaxChests = 2;

        public const float Cooldown = 20 * 3600;

        public const int MedalsToUnlock = 10;
        public const float DuelCooldown = 300.0f;

        private const int GoldMin = 300;
        private const int GoldMax = 500;

        private const int DiamondsMin = 3;
        private const int DiamondsMax = 4;
        private const int CreatureSlots = 2;
        private const int CommonWeight = 900;
        private const int RareWeight = 250;
        private const int EliteWeight = 70;
        private const int LegendWeight = 7;
        private const bool ForcedRareGeneration = true;
        private const bool CreaturesCanDuplicate = false;

        private const int CommonResourceWeight = 100;
        private const int CommonResourceMinAmount = 2;
        private const int CommonResourceMaxAmount = 4;

        private const int RareResourceWeight = 50;
        private const int RareResourceMinAmount = 1;
        private const int RareResourceMaxAmount = 3;

        private const int Rare2ResourceWeight = 20;
        private const int Rare2ResourceMinAmount = 1;
        private const int Rare2ResourceMaxAmount = 2;

        private const int EliteResourceWeight = 10;
        private const int EliteResourceMinAmount = 1;
        private const int EliteResourceMaxAmount = 2;

        private float _timeSinceChest = 0.0f;
        private float _timeBeforeDuel;

        public RalteNex.Event onAvailableChest = new RalteNex.Event();
        public RalteNex.Event onChangeStateChest = new RalteNex.Event();


        public override string id
        {
            get { return "duels"; }
        }

        // Текущее количество полученных медалей
        // При достижении 10 медалей открытие сундучка становится доступным
        public int medalsTotal { get; private set; }

        // Медалей за последний бой
        public int medalsForBattle { get; private set; }

        public int count { get; protected set; }

        public int secondsToChest
        {
            get { return Mathf.Max(0, Mathf.RoundToInt(Cooldown - _timeSinceChest)); }
        }

        public bool isDuelAvailable { get; private set; }

        public int secondsToDuel
        {
            get { return Mathf.Max(0, Mathf.RoundToInt(_timeBeforeDuel)); }
        }

        public int diamondsToDuel
        {
            get
            {
                if (isDuelAvailable)
                {
                    return 0;
                }
                else
                {
                    var minutes = (secondsToDuel + 59) / 60;
						return Tables.GetTimerUnlockCostDuel(minutes);
                }
            }
        }


        public override string GetAdjective()
        {
            return Localization.GetMessage("ChestDuels.Duels");
        }

        public void ReportMedals(int medalsNum)
        {
            medalsForBattle = medalsNum;

            if (medalsTotal < 10)
            {
                medalsTotal += medalsNum;

                ClampMedalsTotal();

                onChangeStateChest.Fire();
            }
        }

        private void ClampMedalsTotal()
        {
            medalsTotal = Math.Min(medalsTotal, 10 * count);
        }

        /// <summary>
        /// Сгенерировать награду(не забрав сундучок)
        /// </summary>
        public List<ChestResult> GenerateChestResult(int playerLeague)
        {
            var result = new List<ChestResult>(4);

            playerLeague = Mathf.Clamp(playerLeague, 0, Tables.Leagues.Length - 1);

            result.Add(new ChestResultGold(GlobalSingleton<Player>.current.GetRandomValue(4, Tables.Leagues[playerLeague].GoldMin, Tables.Leagues[playerLeague].GoldMax + 1)));
            result.Add(new ChestResultDiamonds(GlobalSingleton<Player>.current.GetRandomValue(4, Tables.Leagues[playerLeague].DiamondsMin, Tables.Leagues[playerLeague].DiamondsMax + 1), "ChestDuel"));
			List<CreatureMetadata> available = CreatureMetadata.FindFilterSortUnlocked(c => c.minLevel <= GlobalSingleton<Player>.current.level && GlobalSingleton<Player>.current.GetFaction(c.faction) != null && c.rareness <= CreatureRareness.Legend, (a, b) => (int)a.rareness - (int)b.rareness);

            int rnd = GlobalSingleton<Player>.current.GetRandomValue(4, 0, CommonResourceWeight + RareResourceWeight + Rare2ResourceWeight + EliteResourceWeight);

            //Редкое выпадение ресурсов
            if (rnd < CommonResourceWeight)
            {
                result.Add(new ChestResultResources(Tables.AvailableChestDuelsResources[0][GlobalSingleton<Player>.current.GetRandomValue(4, 0, Tables.AvailableChestDuelsResources[0].Length)], GlobalSingleton<Player>.current.GetRandomValue(4, CommonResourceMinAmount, CommonResourceMaxAmount)));
            }
            else if ((rnd -= CommonResourceWeight) < RareResourceWeight)
            {
                result.Add(new ChestResultResources(Tables.AvailableChestDuelsResources[1][GlobalSingleton<Player>.current.GetRandomValue(4, 0, Tables.AvailableChestDuelsResources[1].Length)], GlobalSingleton<Player>.current.GetRandomValue(4, RareResourceMinAmount, RareResourceMaxAmount)));
            }
            else if ((rnd -= RareResourceWeight) < Rare2ResourceWeight)
            {
                result.Add(new ChestResultResources(Tables.AvailableChestDuelsResources[2][GlobalSingleton<Player>.current.GetRandomValue(4, 0, Tables.AvailableChestDuelsResources[2].Length)], GlobalSingleton<Player>.current.GetRandomValue(4, Rare2ResourceMinAmount, Rare2ResourceMaxAmount)));
            }
            else
            {
                result.Add(new ChestResultResources(Tables.AvailableChestDuelsResources[3][GlobalSingleton<Player>.current.GetRandomValue(4, 0, Tables.AvailableChestDuelsResources[3].Length)], GlobalSingleton<Player>.current.GetRandomValue(4, EliteResourceMinAmount, EliteResourceMaxAmount)));
            }


            bool hasRare = true;

            for (int i = 0; i < CreatureSlots; ++i)
            {
                int rnd2 = GlobalSingleton<Player>.current.GetRandomValue(4, 0, CommonWeight + RareWeight + EliteWeight + LegendWeight);
                int rareness;

                if (rnd2 < CommonWeight)
                {
                    rareness = (int)CreatureRareness.Common;
                }
                else if ((rnd2 -= CommonWeight) < RareWeight)
                {
                    rareness = (int)CreatureRareness.Rare;
                }
                else if ((rnd2 -= RareWeight) < EliteWeight)
                {
                    rareness = (int)CreatureRareness.Elite;
                }
                else
                {
                    rareness = (int)CreatureRareness.Legend;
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

                    if (end <= begin)
                    {
                        continue;
                    }

                    if (rareness > 0)
                    {
                        hasRare = true;
                    }

                    int index = GlobalSingleton<Player>.current.GetRandomValue(4, begin, end);
                    CreatureMetadata metadata = available[index];

                    available.RemoveAt(index);

                    result.Add(new ChestResultUnit(metadata));

                    break;
                }
            }

            if (!hasRare)
            {
                int rnd3 = GlobalSingleton<Player>.current.GetRandomValue(4, 0, RareWeight + EliteWeight + LegendWeight);
                int rareness;

                if (rnd3 < RareWeight)
                {
                    rareness = (int)CreatureRareness.Rare;
                }
                else if ((rnd3 -= RareWeight) < EliteWeight)
                {
                    rareness = (int)CreatureRareness.Elite;
                }
                else
                {
                    rareness = (int)CreatureRareness.Legend;
                }

                for (; rareness >= 1; --rareness)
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

                    if (end <= begin)
                    {
                        continue;
                    }

                    int index = GlobalSingleton<Player>.current.GetRandomValue(4, begin, end);
                    CreatureMetadata metadata = available[index];

                    available.RemoveAt(index);

                    if (result.Count < CreatureSlots)
                    {
                        result.Add(new ChestResultUnit(metadata));
                    }
                    else
                    {
                        result[UnityEngine.Random.Range(0, result.Count)] = new ChestResultUnit(metadata);
                    }

                    break;
                }
            }

            if (GlobalSingleton<Player>.current.level >= 5.0f)
            {
                AddXPResult(result, 0.5f);
            }

            for (int i = 0; i < result.Count; ++i)
            {
                result[i].Apply();
            }

            return result;
        }

        /// <summary>
        /// Забрать сундучок и вернуть его содержимое / БЕЗ учета данных с Internal сервера
        /// </summary>
        public List<ChestResult> ConsumeOld(int playerLeague)
        {
            if (count == 0 || medalsTotal < 10)
            {
                return null;
            }

            if (count == 2)
            {
                _timeSinceChest = 0;
            }

            count--;

            medalsTotal = Mathf.Max(0, medalsTotal - 10);
            medalsForBattle = 0;

            onAvailableChest.Fire();
            onChangeStateChest.Fire();
			return ConsumeUnconditionallyOld(playerLeague, null);
        }

        /// <summary>
        /// Забрать сундучок и вернуть его содержимое (без проверки на наличие / БЕЗ УЧЕТА ДАННЫХ С internal СЕРВЕРА)
        /// </summary>
        public List<ChestResult> ConsumeUnconditionallyOld(int playerLeague, JObject extraLog)
        {
            List<ChestResult> result = GenerateChestResult(playerLeague);

       
			JObject jlog = new JObject
				{
					{ "id", "duels" },
				}.AppendExtra(extraLog);

            FillLog(jlog, result);

            GlobalSingleton<Player>.current.LogAction("chest", jlog);
            return result;
        }

        /// <summary>
        /// Запрос на сервер internal: "Что там сундуки выпавшие?" и получение ответа
        /// </summary>
        public System.Collections.IEnumerator GenerateRemoteChestResult(ValueRef<bool> flag)
        {
			if (flag != null)
			{
				flag.Value = false;
			}

			LoadingPopup loader = LoadingPopup.Create (Localization.GetMessage ("Common.Loading"));

				GameCost cost = new GameCost(GameCurrency.Gold, 0);
				ChestOperation operation = new ChestOperation(ExchangeOperation.GetTimestamp(), ChestType.Duel, cost, 6, -1, null);

				using (var request = GlobalSingleton<Remote>.current.ReserveExchangeOperation(operation.ToJson()))
				{
					while (request.status == RemoteRequestStatus.Working)
					{
						yield return null;
					}

					if (request.status != RemoteRequestStatus.Success)
					{
						if (request.error.CheckOffline())
						{
							//Отключенный сервер
							AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection")); 
						}
						else
						{

							//Общая ошибка
							AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
						}
						loader.Close();

						yield break;
					}

					JObject receivedOperationJson = ((JValue)request.result).Object("exchangeOperation");

					if (receivedOperationJson != null)
					{
						operation = new ChestOperation(receivedOperationJson);
					}
				}

				GlobalSingleton<Player>.current.AddExchangeOperation(operation);


			ISaveManagerSaveResult saveResult = GlobalSingleton<SaveManager>.current.Save(GlobalSingleton<Player>.current, false);

            while (!saveResult.IsCompleted)
			{
				yield return null;
			}

			if (flag != null)
			{
				flag.Value = true;
			}
			loader.Close ();
        }


        /// <summary>
        /// Забрать сундучок и вернуть его содержимое
        /// </summary>
        public System.Collections.IEnumerator Consume(int playerLeague, ValueRef<bool> flag)
        {
            if (count == 0 || medalsTotal < 10)
            {
                yield break;
            }
            yield return GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(ConsumeUnconditionally(playerLeague, null, flag));

            if (!flag.Value)
            {
                yield break;
            }

            if (count == 2)
            {
                _timeSinceChest = 0.0f;
            }



           
            count--;

            medalsTotal = Mathf.Max(0, medalsTotal - 10);
            medalsForBattle = 0;

            onAvailableChest.Fire();
            onChangeStateChest.Fire();

        }

        /// <summary>
        /// Забрать сундучок и вернуть его содержимое (без проверки на наличие)
        /// </summary>
        public System.Collections.IEnumerator ConsumeUnconditionally(int playerLeague, JObject extraLog, ValueRef<bool> flag)
        {
            yield return GlobalSingleton<Player>.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(flag));

        }

        public bool PrepareDuel()
        {
            bool flag = isDuelAvailable;
            int diamonds = 0;

            if (!flag)
            {
                if (!GlobalSingleton<Player>.current.SpendDiamonds(diamonds = diamondsToDuel, "BoostDuel"))
                {
                    return false;
                }
            }

            if (!flag)
            {
				GlobalSingleton<Player>.current.LogAction("battle.duel.cooldown",
					new JObject { { "cooldown", secondsToDuel }, { "diamonds", -diamonds } });
            }

            _timeBeforeDuel = 0.0f;
            isDuelAvailable = true;

            return true;
        }

        public bool ConsumeDuel(float? cooldown = null)
        {
            if (!isDuelAvailable)
            {
                return false;
            }

            _timeBeforeDuel = Mathf.Max(0.0f, cooldown ?? DuelCooldown);
            isDuelAvailable = _timeBeforeDuel <= 0.0f;

            return true;
        }

        public void RestoreCooldownDuel(float? from = null, float? to = null)
        {
            if (isDuelAvailable)
            {
                return;
            }

            from = from ?? DuelCooldown;
            to = to ?? DuelCooldown;

            float remainder = from.Value - to.Value;

            _timeBeforeDuel -= remainder;

            if (_timeBeforeDuel <= 0.0f)
            {
                _timeBeforeDuel = 0.0f;
                isDuelAvailable = true;
            }
            else
            {
                isDuelAvailable = false;
            }
        }

        public override void Step(float dt)
        {
            bool flag = false;

            if (count < MaxChests)
            {
                _timeSinceChest += dt;

                while (_timeSinceChest >= Cooldown)
                {
                    _timeSinceChest -= Cooldown;

                    count++;
                    flag = true;

                    if (count >= MaxChests)
                    {
                        _timeSinceChest = 0.0f;
                        break;
                    }
                }
            }

            if (!isDuelAvailable)
            {
                _timeBeforeDuel -= dt;

                if (_timeBeforeDuel <= 0.0f)
                {
                    _timeBeforeDuel = 0.0f;
                    isDuelAvailable = true;
                }
            }

            if (flag)
            {
                onAvailableChest.Fire();
            }
        }

	    public override void WriteJson(JObject data)
	    {
		    data["medals"] = medalsTotal;
		    data["count"] = count;
		    if (count < MaxChests)
		    {
			    data["time"] = _timeSinceChest;
		    }

		    data["duelAvailable"] = isDuelAvailable;
		    if (!isDuelAvailable)
		    {
			    data["duelTimer"] = _timeBeforeDuel;
		    }
	    }

	    public override void ReadJson(JObject data)
	    {
		    if (data == null)
		    {
			    medalsTotal = 0;
			    medalsForBattle = 0;
			    count = 1;
			    _timeSinceChest = 0.0f;
			    isDuelAvailable = true;
			    _timeBeforeDuel = 0.0f;
		    }
		    else
		    {
			    medalsTotal = data.Int("medals");

			    // v0.09.8.3, v0.11.0.a. - Backward compatibility (0 desktop & 1 desktop version)
			    if (data.ContainsKey("available0"))
			    {
				    count = (data.Bool("available0") ? 1 : 0) + (data.Bool("available1") ? 1 : 0);
				    if (data.Bool("available0"))
				    {
					    _timeSinceChest = data.Bool("available1") ? 0.0f : Mathf.Max(0.0f, data.Float("time1"));
				    }
				    else
				    {
					    _timeSinceChest = Mathf.Max(0.0f, data.Float("time0"));
				    }
			    }
			    else
			    {
				    count = Mathf.Clamp(data.Int("count"), 0, MaxChests);
				    _timeSinceChest = count == 2 ? 0 : data.Float("time");
			    }

			    ClampMedalsTotal();

			    isDuelAvailable = data.Bool("duelAvailable");
			    _timeBeforeDuel = !isDuelAvailable ? System.Math.Max(0.0f, data.Float("duelTimer")) : 0.0f;
		    }
	    }
        public void ResetTimeDuel()
        {
            _timeBeforeDuel = 0f;
            isDuelAvailable = true;
        }
        public bool isAvailableMedals()
        {
            if (medalsTotal >= 10)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
