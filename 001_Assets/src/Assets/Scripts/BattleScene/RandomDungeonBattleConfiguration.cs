/*
 * Builds a random five-slot player army for a random dungeon battle from the units the player has,
 * then logs and reports the battle's start, end and result. The constructor runs
 * ConfigurePlayerArmy, which draws units by weighted random choice under a shooter quota and a
 * total star limit. It then sorts shooters first, builds the formation and scales counts by
 * morale. GetPlayerSlot serves slots through that formation, and RefreshArmy reapplies the stored
 * morale to the player's current unit amounts.
 */
using BravelandOnline.Core;
using RalteNex;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System;
using System.Linq;

namespace BravelandOnline
{
    public class RandomDungeonBattleConfiguration : DungeonBattleConfiguration
    {
        /// <summary>
        /// Size of the player army; GetUnit also uses it to count the slots still open.
        /// </summary>
        private const int PlayerSquadSize = 5;

        private RandomDungeonData _randomDungeonData;
        /// <summary>
        /// Slots in draw order until sorted shooters first; its indexes match _unitsMorale and the
        /// entries of _playerFormation.
        /// </summary>
        private List<BattleSlotConfiguration> _playerArmy;
        /// <summary>
        /// Morale per _playerArmy index, filled in ConfigurePlayerArmy and reused by RefreshArmy.
        /// </summary>
        private int[] _unitsMorale;

        /// <summary>
        /// Maps a battle slot index to an index in _playerArmy.
        /// </summary>
        private Formation _playerFormation;

        public RandomDungeonBattleConfiguration(DungeonData data, RandomDungeonEvent ev, List<BattleSlotConfiguration> savedEnemy)
            : base(data, ev, savedEnemy)
        {
            _randomDungeonData = ev.randomData;
            ConfigurePlayerArmy();
        }

        public override bool GetPlayerSlot(int index, out BattleSlotConfiguration slot)
        {
            // With no random army built, the base dungeon configuration supplies the slot.
            if (_playerArmy == null)
            {
                return base.GetPlayerSlot(index, out slot);
            }

            if (index >= 0 && index < _playerFormation.slotCount)
            {
                // A formation entry that is out of range, or that points at a slot with no
                // creature, gives an empty slot and false.
                int unitIndex = _playerFormation[index];
                if (unitIndex >= 0 && unitIndex < _playerArmy.Count && _playerArmy[unitIndex].creature)
                {
                    slot = _playerArmy[unitIndex];
                    return true;
                }
            }
            slot = new BattleSlotConfiguration();
            return false;
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            BattleConfiguration.ConfigureBattleResultBase(scene, _randomDungeonData.coeffBonusGold, 1f);

            if (BattleResult.win)
            {
                PlatformExtrasManager.current.LogWinDungeon(_campaign, _battle);
            }

            // The world map event is sent only when a battle scene is current and both names are
            // set; it carries the rounds played and the outcome.
            if (SingletonBehaviour<BattleScene>.current != null &&
                !string.IsNullOrEmpty(nodeName) && !string.IsNullOrEmpty(eventName))
            {
                string currNodeName = nodeName;
                string currEventName = eventName;

                JObject data = new JObject(2);
                data.Add("countRound", SingletonBehaviour<BattleScene>.current.currentRound);
                data.Add("win", BattleResult.win);

                WorldMap.NotifyEvent(currNodeName, currEventName, data);
            }
        }

        public override void BattleStart(BattleScene scene)
        {
            JObject log = new JObject(4);
            log.Add("campaign", _campaign);
            log.Add("dungeon", _battle);
            log.Add("army", GetPlayerArmyLog1());
            log.Add("enemyArmy", GetEnemyArmyLog());
            Player.current.LogAction("battle.random_dungeon.start", log);
        }

        public override void BattleEnd(BattleScene scene, bool win)
        {
            JObject log = new JObject();
            log.Add("campaign", _campaign);
            log.Add("dungeon", _battle);
            BattleConfiguration.FillBattleEndLog(scene, log);
            Player.current.LogAction("battle.random_dungeon.end", log);
            // Set after the end log is sent; the outcome and the node check flag are stored on the
            // player.
            Player.current.needCheckNode = true;
            Player.current.lastBattleWin = win;
        }

        private JArray GetPlayerArmyLog1()
        {
            Player currentPlayer = Player.current;
            // One entry per slot with class name and count; the counts already include morale,
            // since the constructor applied it.
            JArray log = new JArray(_playerArmy.Count);
            for (int i = 0; i < _playerArmy.Count; i++)
            {
                log.Add(new JObject(2)
                {
                    { "id", _playerArmy[i].creature.className },
                    { "count", _playerArmy[i].count }
                });
            }

            return log;
        }

        private void ConfigurePlayerArmy()
        {
            if (_playerArmy == null)
            {
                _playerArmy = new List<BattleSlotConfiguration>(5);
            }

            // Candidates are only creatures for which the player has an available unit entry.
            var unitMetas = CreatureMetadata.FindFilterSortAvailable(
                           (CreatureMetadata a) => { return Player.current.GetAvaliableUnit(a.className) != null; });

            var data = new List<UnitData>();
            for (int i = 0; i < unitMetas.Count; i++)
            {
                PlayerUnitData playerUnitData = Player.current.GetAvaliableUnit(unitMetas[i].className);
                // Weight is the amount as a percent of the creature's maximum: an amount of 30
                // with a maximum of 60 gives 50. An amount that rounds to weight 0 is never drawn.
                int creaturesWeight = Mathf.RoundToInt(playerUnitData.amount * 100f / unitMetas[i].GetMaxCreatures());
                data.Add(new UnitData()
                {
                    meta = unitMetas[i],
                    weight = creaturesWeight,
                    amount = playerUnitData.amount,
                });
            }


            // Shooter quota from the dungeon data; infantry gets the rest of the five slots.
            int countShooterSquad = _randomDungeonData.amountPlayerShooter;
            int countInfSquad = PlayerSquadSize - countShooterSquad;
            int totalConflictStars = 0;
            int countShooter = 0;
            int countInf = 0;
            // When conflicts are excluded, a first pass fills both quotas only with units whose
            // factions are not hostile to those already chosen.
            if (_randomDungeonData.excludeConflict)
            {
                AddSlots(data, ref totalConflictStars, true, true, ref countShooter, countShooterSquad);
                AddSlots(data, ref totalConflictStars, true, false, ref countInf, countInfSquad);
            }

            // Tops up the shooter quota without the faction check, for slots the first pass could
            // not fill.
            AddSlots(data, ref totalConflictStars, false, true, ref countShooter, Mathf.Max(0, countShooterSquad - countShooter));
            AddSlots(data, ref totalConflictStars, false, false, ref countInf, Mathf.Max(0, countShooterSquad - countShooter));


            // Slots still open after the quota passes. The counters are reset so the next two
            // passes can measure only their own additions.
            int restSlot = Mathf.Max(0, PlayerSquadSize - countShooter - countInf);
            countShooter = 0;
            countInf = 0;
            AddSlots(data, ref totalConflictStars, false, false, ref countInf, restSlot);
            // Infantry is tried first; any slots it left open are then offered to shooters.
            AddSlots(data, ref totalConflictStars, false, true, ref countInf, Mathf.Max(0, restSlot - countInf));

            // Orders shooters before non-shooters: a shooter a and a non-shooter b give
            // 0.CompareTo(1) = -1. List.Sort is not stable, so order within each group is not
            // kept.
            _playerArmy.Sort((BattleSlotConfiguration a, BattleSlotConfiguration b) =>
            {
                int i = a.creature.creature.isShooter ? 1 : 0;

                return (b.creature.creature.isShooter ? 1 : 0).CompareTo(i);
            });
            _playerFormation = MakeFormation(_playerArmy);


            // Allocated once, sized to the army count at this point.
            if (_unitsMorale == null)
            {
                _unitsMorale = new int[_playerArmy.Count];
            }
            CreatureMetadata.CalculateMorale(CreatureFaction.Unknown, _playerArmy, (int i, object set) =>
            {
                return ((List<BattleSlotConfiguration>)set)[i].creature;
            }, _unitsMorale);

            //Apply morale
            for (int i = 0; i < _playerArmy.Count; i++)
            {
                int moral = _unitsMorale[i];
                // GetAmount turns the unit's morale into its battle count for this slot.
                var templateUnitData = new PlayerUnitData(_playerArmy[i].creature.name, _playerArmy[i].count);
                _playerArmy[i] = new BattleSlotConfiguration()
                {
                    creature = _playerArmy[i].creature,
                    count = templateUnitData.GetAmount(moral)
                };
            }
        }

        /// <summary>
        /// Makes size draws; a failed draw is not retried, so count can grow by less than size.
        /// </summary>
        private void AddSlots(List<UnitData> units, ref int totalStars, bool checkConflict, bool isShooter, ref int count, int size)
        {
            for (int j = 0; j < size; j++)
            {
                BattleSlotConfiguration creatureUnit;
                if (GetUnit(units, ref totalStars, checkConflict, isShooter, out creatureUnit))
                {
                    _playerArmy.Add(creatureUnit);
                    count++;
                }
            }
        }

        private bool GetUnit(List<UnitData> units, ref int totalStars, bool checkConflict, bool isShooter, out BattleSlotConfiguration slot)
        {
            // First pass sums the weights of eligible candidates; the second pass walks the same
            // filter to find the drawn one.
            int sumWeights = 0;

            for (int i = 0; i < units.Count; i++)
            {
                //Проверяем есть ли слоты под проверяемый юнит
                int restSlots = PlayerSquadSize - _playerArmy.Count;

                // Star limit: with 2 units chosen (3 slots open) and 6 stars used, a candidate
                // passes only if its level is at most 6.
                if (units[i].meta.creature.isShooter == isShooter && units[i].meta.level + totalStars <= 15 - restSlots)//достаточно слотов для юнита
                {
                    if (checkConflict && !CheckConflict(units[i].meta))
                    {
                        continue;
                    }
                    sumWeights += units[i].weight;
                }
            }

            // No eligible candidate with weight above 0, so nothing is drawn.
            if (sumWeights == 0)
            {
                slot = new BattleSlotConfiguration();
                return false;
            }
            // The upper bound is exclusive, so randomNumber lies in 0 to sumWeights - 1.
            int randomNumber = UnityEngine.Random.Range(0, sumWeights);

            for (int i = 0; i < units.Count; i++)
            {
                //Проверяем есть ли слоты под проверяемый юнит
                int restSlots = PlayerSquadSize - _playerArmy.Count;

                if (units[i].meta.creature.isShooter == isShooter && units[i].meta.level + totalStars <= 15 - restSlots)//достаточно слотов для юнита
                {
                    if (!checkConflict || (checkConflict && CheckConflict(units[i].meta)))
                    {
                        // With weights 50 and 30 and randomNumber 65, the first fails, 65 - 50 =
                        // 15, and 15 < 30 picks the second.
                        if (randomNumber < units[i].weight)
                        {
                            // The picked entry is removed from the candidate list shared by all
                            // passes, so a creature fills at most one slot.
                            slot = new BattleSlotConfiguration()
                            {
                                creature = units[i].meta,
                                count = units[i].amount
                            };

                            //Добавляем звезды для юнита к общему счетчику звёзд
                            totalStars += units[i].meta.level;

                            //Удаляем из лутбокса
                            units.RemoveAt(i);

                            return true;
                        }

                        randomNumber -= units[i].weight;
                    }
                }
            }

            slot = new BattleSlotConfiguration();

            return false;
        }

        private bool CheckConflict(CreatureMetadata meta)
        {
            for (int i = 0; i < _playerArmy.Count; i++)
            {
                // Empty slots cannot conflict.
                if (!_playerArmy[i].creature)
                {
                    continue;
                }
                // Any negative relation between the two factions rejects the candidate.
                if (Relations.GetValueOfRelation(meta.faction, _playerArmy[i].creature.faction) < 0.0f)
                {
                    return false;
                }
            }

            return true;
        }

        public override void RefreshArmy()
        {
            // Reads the player's current amount per creature and applies the morale stored at
            // configuration time.
            for (int i = 0; i < _playerArmy.Count; i++)
            {
                PlayerUnitData playerUnitData = Player.current.GetAvaliableUnit(_playerArmy[i].creature.className);
                _playerArmy[i] = new BattleSlotConfiguration()
                {
                    creature = _playerArmy[i].creature,
                    count = playerUnitData.GetAmount(_unitsMorale[i])
                };
            }
        }

        /// <summary>
        /// A candidate for the draw: creature metadata, draw weight and the player's unit amount.
        /// </summary>
        struct UnitData
        {
            public CreatureMetadata meta;
            public int weight;
            public int amount;
        }
    }
}
