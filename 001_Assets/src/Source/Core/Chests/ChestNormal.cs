/*
 * Runs a free-standing chest that refills on a timer and, when opened, rolls a set of creature
 * rewards. Step counts time while the chest is closed and makes it available once the cooldown
 * passes; opening it advances _chestsOpened, which raises both the cooldown and the gold price.
 * Opening uses the Consume coroutine path: ConsumeUnconditionally rolls rewards into the shared
 * result field. Results with an Elite or Legend creature go to the server through
 * GenerateRemoteChestResult; other results are spent for and applied locally by ReportChest. The
 * _isOffline flag is shared between these coroutines and chooses the local path after a server
 * round-trip fails offline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline.Core
{
    public class ChestNormal : Chest
    {
        public const string Id = "normal";

        public const int CreatureSlots = 3;

        const int CommonWeight = 1000;
        const int RareWeight = 200;
        /// <summary>
        /// Weights give Common 1000, Rare 200, Elite 40 and Legend 4, a total of 1244, so Legend is
        /// about 4 in 1244 per slot.
        /// </summary>
        const int EliteWeight = RareWeight / 5;
        const int LegendWeight = EliteWeight / 10;

        /// <summary>
        /// When false, each picked creature is removed from the candidate list, so one chest never
        /// holds the same creature twice.
        /// </summary>
        const bool CreaturesCanDuplicate = false;

        const int CostBase = 1000;
        const int CostIncrement = 200;

        const float CooldownBase = 1800.0f;
        const float CooldownIncrement = 60.0f;

        /// <summary>
        /// Drives both cost and cooldown growth. It only increases on opening and is clamped to at
        /// least 0 when loaded.
        /// </summary>
        int _chestsOpened;
        /// <summary>
        /// Seconds counted since the chest was opened. It only advances while the chest is
        /// unavailable.
        /// </summary>
        float _timeSinceChest;
        /// <summary>
        /// True means rewards are settled locally. It is set by ConsumeUnconditionally and can be
        /// flipped back to true by GenerateRemoteChestResult on a connection failure.
        /// </summary>
        bool _isOffline;

        public ChestNormal()
        { }

        public override string id
        {
            get { return Id; }
        }

        public bool isAvailable { get; protected set; }

        public float cooldown
        {
            // Example: after 5 openings the wait is 1800 + 5 * 60 = 2100 seconds.
            get { return CooldownBase + (_chestsOpened * CooldownIncrement); }
        }

        public GameCost cost
        {
            get
            {
                // Example: with 3 openings the gold price is 1000 + 3 * 200 = 1600. Once that
                // exceeds the player's gold limit, a fixed diamond price from player vars is used
                // instead.
                return enableForGold
                    ? new GameCost(GameCurrency.Gold, CostBase + (_chestsOpened * CostIncrement))
                    : new GameCost(GameCurrency.Diamonds, Player.current.cache.vars.chestNormalCostDiamonds);
            }
        }

        public int secondsToChest
        {
            // Clamped at 0, so an overdue chest reports 0 rather than a negative count.
            get { return Mathf.Max(0, Mathf.RoundToInt(cooldown - _timeSinceChest)); }
        }

        public bool enableForGold
        {
            get { return CostBase + (_chestsOpened * CostIncrement) <= Player.current.cache.vars.chestNormalCostGoldLimit; }
        }

        public List<ChestResult> result { get; private set; }

        public override string GetAdjective()
        {
            return Localization.GetMessage("ChestNormal.Normal");
        }

        public List<ChestResult> GenerateChestResult()
        {
            var results = new List<ChestResult>(CreatureSlots + 1);
            // Candidates must be sorted by ascending rareness, because the binary searches below
            // find each rareness band by position.
            var creatures = CreatureMetadata.FindFilterSortUnlocked(
                c => c.minLevel <= Player.current.level && Player.current.GetFaction(c.faction) != null && (c.rareness <= CreatureRareness.Legend),
                (a, b) => a.rareness - b.rareness);

            for (int i = 0; i < CreatureSlots; i++)
            {
                // Maps the roll onto the weight bands by subtracting each band in turn. Example:
                // 1100 is not below 1000, and 100 is below 200, so Rare. 1230 becomes 230 and then
                // 30, which is below 40, so Elite.
                int randomWeight = Player.current.GetRandomValue(CreatureSlots + 1, 0, CommonWeight + RareWeight + EliteWeight + LegendWeight);
                int randomRareness;
                if (randomWeight < CommonWeight)
                    randomRareness = (int)CreatureRareness.Common;
                else if ((randomWeight -= CommonWeight) < RareWeight)
                    randomRareness = (int)CreatureRareness.Rare;
                else if ((randomWeight -= RareWeight) < EliteWeight)
                    randomRareness = (int)CreatureRareness.Elite;
                else
                    randomRareness = (int)CreatureRareness.Legend;

                // If no candidate of the rolled rareness is left, the loop falls back to the next
                // lower rareness. If none remain at any level, the slot adds nothing, so the list
                // can be shorter than CreatureSlots.
                for (int r = randomRareness; r >= 0; --r)
                {
                    int startIndex = Utilities.BinarySearchFirst(creatures, r, new BinarySearchComparer<CreatureMetadata, int>((c, v) => (int)c.rareness - v));
                    if (startIndex < 0)
                        continue;

                    // The first index of the next rareness is the band's exclusive end. A negative
                    // result is complemented to get the position where that rareness would start.
                    int endIndex = Utilities.BinarySearchFirst(creatures, r + 1, new BinarySearchComparer<CreatureMetadata, int>((c, v) => (int)c.rareness - v));
                    if (endIndex < 0)
                        endIndex = ~endIndex;

                    if (endIndex <= startIndex)
                        continue;

                    int selectedIndex = Player.current.GetRandomValue(CreatureSlots + 1, startIndex, endIndex);
                    CreatureMetadata selectedCreature = creatures[selectedIndex];

                    if (!CreaturesCanDuplicate)
                        creatures.RemoveAt(selectedIndex);

                    results.Add(new ChestResultUnit(selectedCreature, 1));
                    break;
                }
            }

            // Only players at level 5 or above get the extra AddXPResult entry.
            if (Player.current.level >= 5.0f)
                AddXPResult(results, 0.5f);

            // Shuffled so the returned order does not follow the rareness order of the rolls.
            Utilities.Shuffle(results);
            return results;
        }

        /// <summary>
        /// Same rolling as GenerateChestResult, but with a caller-chosen number of slots. The
        /// random calls still pass CreatureSlots + 1 as their first argument.
        /// </summary>
        public List<ChestResult> GenerateChestResultDynamic(int countSlots)
        {
            var results = new List<ChestResult>(countSlots + 1);
            var creatures = CreatureMetadata.FindFilterSortUnlocked(
                c => c.minLevel <= Player.current.level && Player.current.GetFaction(c.faction) != null && (c.rareness <= CreatureRareness.Legend),
                (a, b) => a.rareness - b.rareness);

            for (int i = 0; i < countSlots; i++)
            {
                int randomWeight = Player.current.GetRandomValue(CreatureSlots + 1, 0, CommonWeight + RareWeight + EliteWeight + LegendWeight);
                int randomRareness;
                if (randomWeight < CommonWeight)
                    randomRareness = (int)CreatureRareness.Common;
                else if ((randomWeight -= CommonWeight) < RareWeight)
                    randomRareness = (int)CreatureRareness.Rare;
                else if ((randomWeight -= RareWeight) < EliteWeight)
                    randomRareness = (int)CreatureRareness.Elite;
                else
                    randomRareness = (int)CreatureRareness.Legend;

                for (int r = randomRareness; r >= 0; --r)
                {
                    int startIndex = Utilities.BinarySearchFirst(creatures, r, new BinarySearchComparer<CreatureMetadata, int>((c, v) => (int)c.rareness - v));
                    if (startIndex < 0)
                        continue;

                    int endIndex = Utilities.BinarySearchFirst(creatures, r + 1, new BinarySearchComparer<CreatureMetadata, int>((c, v) => (int)c.rareness - v));
                    if (endIndex < 0)
                        endIndex = ~endIndex;

                    if (endIndex <= startIndex)
                        continue;

                    int selectedIndex = Player.current.GetRandomValue(CreatureSlots + 1, startIndex, endIndex);
                    CreatureMetadata selectedCreature = creatures[selectedIndex];

                    if (!CreaturesCanDuplicate)
                        creatures.RemoveAt(selectedIndex);

                    results.Add(new ChestResultUnit(selectedCreature, 1));
                    break;
                }
            }

            if (Player.current.level >= 5.0f)
                AddXPResult(results, 0.5f);

            Utilities.Shuffle(results);
            return results;
        }

        public List<ChestResult> ConsumeOld()
        {
            // Returns null both when the chest is not ready and when the spend fails. Otherwise
            // cost is taken before any reward is rolled.
            if (!isAvailable)
                return null;

            var cost = this.cost;
            if (!Player.current.Spend(cost, "Chest", "ChestNormal"))
                return null;

            _timeSinceChest = 0.0f;
            isAvailable = false;
            ++_chestsOpened;

            var extraLog = new JObject(2);
            extraLog.Add("cost", cost.value);
            // The cost must be read before _chestsOpened grows, so the logged price matches what
            // was charged.
            extraLog.Add(enableForGold ? "gold" : "diamonds", -cost.value);

            return ConsumeUnconditionallyOld(extraLog);
        }

        public List<ChestResult> ConsumeUnconditionallyOld(JObject extraLog, int countSlots = -1)
        {
            // A countSlots of -1 selects the fixed three-slot roll.
            var result = countSlots == -1 ? GenerateChestResult() : GenerateChestResultDynamic(countSlots);
            var log = new JObject(2) { { "id", Id } }.AppendExtra(extraLog);
            FillLog(log, result);
            Player.current.LogAction("chest", log);

            return result;
        }

        public IEnumerator Consume()
        {
            if (!isAvailable)
                yield break;

            var cost = this.cost;
            // Only checks affordability here. The actual spend happens later, locally in
            // ConsumeUnconditionally or through the server exchange operation.
            if (!Player.current.Check(cost))
                yield break;

            var host = Player.current.hostBehaviour;

            var extraLog = new JObject(2);
            extraLog.Add("cost", cost.value);
            extraLog.Add(enableForGold ? "gold" : "diamonds", -cost.value);
            yield return host.StartCoroutine(ConsumeUnconditionally(extraLog));
        }

        public IEnumerator ConsumeUnconditionally(JObject extraLog, int countSlots = -1)
        {
            // The roll is stored in the result field because GenerateRemoteChestResult and
            // ReportChest both read it.
            result = (countSlots == -1) ? GenerateChestResult() : GenerateChestResultDynamic(countSlots);
            _isOffline = true;

            for (var i = 0; i < result.Count; i++)
            {
                var unit = result[i] as ChestResultUnit;
                if ((unit != null) && (unit.creature != null))
                {
                    // A single Elite or Legend creature sends the whole result to the server. The
                    // loop stops after the first such creature.
                    if (unit.creature.rareness == CreatureRareness.Elite || unit.creature.rareness == CreatureRareness.Legend)
                    {
                        _isOffline = false;
                        yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(cost, false, null, -1));
                        break;
                    }
                }
            }
            // Still true when no rare creature was rolled, or when the remote call fell back to
            // offline slots.
            if (_isOffline)
            {
                Player.current.Spend(cost, "Chest", "ChestNormal");
                ReportChest(extraLog);
            }

            // The timer and counter advance after every attempt, including ones where the remote
            // call reported an error and result was cleared.
            _timeSinceChest = 0.0f;
            isAvailable = false;
            ++_chestsOpened;
        }

        public IEnumerator ConsumeExtraCost(GameCost cost, bool isParcel, ValueRef<bool> flag, int offerId)
        {
            // The parameter is overwritten, so this path always runs in parcel mode and shows an
            // alert instead of substituting offline creatures.
            isParcel = true;
            result = GenerateChestResult();
            yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(cost, isParcel, flag, offerId));
            // ReportChest acts only if result is still non-null. After a successful exchange
            // result is cleared, so nothing is applied or logged here.
            ReportChest(null);
            yield return null;
        }

        public IEnumerator GenerateRemoteChestResult(GameCost cost, bool isParcel, ValueRef<bool> flag, int offerId)
        {
            var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0.0f, 1.0f);
            // The flag stays false until the operation has been added and saved, so a caller
            // polling it sees success only at the very end.
            if (flag != null)
                flag.Value = false;

            var operation = new ChestOperation(ExchangeOperation.GetTimestamp(), ChestType.Normal, cost, 1, offerId, result);
            using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
            {
                // The request is polled once per frame, and the using block disposes it on every
                // exit path.
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                if (r.status != RemoteRequestStatus.Success)
                {
                    if (r.error.CheckOffline())
                    {
                        if (isParcel)
                        {
                            AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection"));
                        }
                        else
                        {
                            // Marks the chest as local so ConsumeUnconditionally spends and
                            // applies the downgraded result itself.
                            _isOffline = true;
                            GenerateOfflineSlot();
                        }
                    }
                    else
                    {
                        // Clearing result makes the later ReportChest a no-op, so a failed request
                        // grants nothing.
                        result = null;
                        AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));
                    }

                    loader.Close();
                    yield break;
                }

                var receivedOperationJson = r.result.Object("exchangeOperation");
                // The server's returned operation, when present, replaces the one sent.
                if (receivedOperationJson != null)
                    operation = new ChestOperation(receivedOperationJson);
            }

            // Cleared so ReportChest does not apply rewards a second time. Once the exchange
            // operation is added, it carries them.
            result = null;
            Player.current.AddExchangeOperation(operation);

            var save = SaveManager.current.Save(Player.current, false);
            while (!save.IsCompleted)
                yield return null;

            if (flag != null)
                flag.Value = true;

            loader.Close();
        }

        void GenerateOfflineSlot()
        {
            for (var i = 0; i < result.Count; i++)
            {
                var unit = result[i] as ChestResultUnit;
                if ((unit != null) && (unit.creature != null))
                {
                    if (unit.creature.rareness == CreatureRareness.Elite || unit.creature.rareness == CreatureRareness.Legend)
                    {
                        // Only Elite and Legend entries are swapped for creatures from
                        // Tables.GenerateOfflineCreature; all other entries are kept.
                        result[i] = new ChestResultUnit(Tables.GenerateOfflineCreature(), 1);
                    }
                }
            }
        }

        void ReportChest(JObject extraLog)
        {
            if (result != null)
            {
                // Each reward is applied before the log is written, and the log lists the same
                // result.
                for (var i = 0; i < result.Count; i++)
                    result[i].Apply();

                var log = new JObject(2) { { "id", Id } }.AppendExtra(extraLog);
                FillLog(log, result);
                Player.current.LogAction("chest", log);
            }
        }

        public override void Step(float dt)
        {
            if (!isAvailable)
            {
                _timeSinceChest += dt;
                // Because cooldown reads _chestsOpened, each opening lengthens the next wait.
                if (_timeSinceChest >= cooldown)
                {
                    _timeSinceChest = 0.0f;
                    isAvailable = true;
                }
            }
        }

        public override void WriteJson(JObject data)
        {
            data["available"] = isAvailable;
            data["opened"] = _chestsOpened;
            // The time is saved only while counting down, since an available chest has no elapsed
            // time to restore.
            if (!isAvailable)
                data["time"] = _timeSinceChest;
        }

        public override void ReadJson(JObject data)
        {
            if (data == null)
            {
                // Missing data yields a fresh, available chest with no openings.
                isAvailable = true;
                _chestsOpened = 0;
                _timeSinceChest = 0.0f;
            }
            else
            {
                isAvailable = data.Bool("available");
                _chestsOpened = Mathf.Max(0, data.Int("opened"));
                // The saved time is used only when the chest is unavailable, and negative values
                // are clamped to 0.
                _timeSinceChest = !isAvailable ? Math.Max(0.0f, data.Float("time")) : 0.0f;
            }
        }

        public bool CheckCost()
        {
            // Uses the current price, so the answer changes as openings move the cost past the
            // gold limit.
            return Player.current.Check(cost);
        }
    }
}
