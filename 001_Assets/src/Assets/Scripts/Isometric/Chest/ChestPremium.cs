/*
 * Runs the premium chest: it counts openings, keeps a cooldown timer, prices each opening in
 * diamonds and produces creature rewards either locally or through a server exchange operation.
 * The coroutine path goes from Consume, which checks availability and price, to
 * GenerateRemoteChestResult on the player's host behaviour. The opened count and availability
 * change only when the shared ValueRef flag comes back true. The older synchronous path spends
 * diamonds, rolls creatures with the player's random source, applies the rewards and logs them.
 * Step advances the cooldown each frame, and WriteJson/ReadJson persist the counter, availability
 * and elapsed time.
 */
using UnityEngine;
using RalteNex;
using RalteNex.Fibers;
using System.Collections;
using System.Collections.Generic;
using LitJson;

namespace BravelandOnline.Core
{
    public class ChestPremium : Chest
    {
        /// <summary>
        /// Id tags normal openings in the action log, while Id_legend tags openings made through
        /// ConsumeWithLegendUnconditionallyOld.
        /// </summary>
        public const string Id = "premium";
        public const string Id_legend = "legend";

        public override string id { get { return Id; } }

        public const int CreatureSlots = 5;

        public bool isAvailable { get; protected set; }

        /// <summary>
        /// Per-slot rarity weights whose sum, 760, is the draw range: Rare gets 500 of 760, Elite
        /// 200 and Legend 60. A Common weight of zero gives the Common branch no share of a draw
        /// starting at 0, so Common creatures come from the fallback loop stepping down past empty
        /// rarenesses.
        /// </summary>
        private const int CommonWeight = 0;
        private const int RareWeight = 500;
        private const int EliteWeight = 200;
        private const int LegendWeight = 60;

        private const bool ForcedEliteGeneration = true;
        private const bool CreaturesCanDuplicate = false;

        /// <summary>
        /// Price is CostBase plus CostIncrement per chest already opened, so with a zero increment
        /// every opening costs 350. The cooldown is also zero, so an opening leaves the chest
        /// available.
        /// </summary>
        private const int CostBase = 350;
        private const int CostIncrement = 0;

        private const float CooldownBase = 0f;
        private const float CooldownIncrement = 0f;

        /// <summary>
        /// _chestsOpened drives both cost and cooldown; _timeSinceChest counts time only while the
        /// chest is unavailable and is reset on each opening and when the cooldown completes.
        /// </summary>
        private int _chestsOpened = 0;
        private float _timeSinceChest = 0f;

        public float cooldown { get { return _chestsOpened * CooldownIncrement + CooldownBase; } }

        public int cost { get { return CostBase + _chestsOpened * CostIncrement; } }

        /// <summary>
        /// Whole seconds left, rounded and clamped at zero; for example, cooldown 10 with 3.4
        /// elapsed gives RoundToInt(6.6) = 7, and any elapsed time past the cooldown gives 0.
        /// </summary>
        public int secondsToChest { get { return Mathf.Max(0, Mathf.RoundToInt(cooldown - _timeSinceChest)); } }

        public List<ChestResult> result { get; private set; }

        public override string GetAdjective()
        {
            return Localization.GetMessage("ChestPremium.Premium");
        }

        // returns null if failed to consume
        public List<ChestResult> ConsumeOld()
        {
            int cost = this.cost;
            if (!isAvailable ||
                !Player.current.SpendDiamonds(cost, "Chest", "ChestPremium"))
                return null;

            _timeSinceChest = 0f;
            _chestsOpened++;
            isAvailable = cooldown <= 0f;

            // Records the price and the diamond change as a negative delta;
            // ConsumeUnconditionallyOld merges these into the chest log.
            JObject extraLog = new JObject(2);
            extraLog.Add("cost", cost);
            extraLog.Add("diamonds", -cost);

            return ConsumeUnconditionallyOld(extraLog);
        }

        /// <summary>
        /// Rolls and applies a full chest through GetChestResultOld with no availability or payment
        /// check, so the caller must handle payment. It then logs action "chest" with this chest's
        /// id, the caller's extra fields and the rewards added by FillLog.
        /// </summary>
        public List<ChestResult> ConsumeUnconditionallyOld(JObject extraLog)
        {
            List<ChestResult> result = GetChestResultOld();

            JObject arg = new JObject(2);
            arg.Add("id", Id);
            JObject log = arg.AppendExtra(extraLog);

            Chest.FillLog(log, result);

            Player.current.LogAction("chest", log);

            return result;
        }

        /// <summary>
        /// Follows the same logging flow as ConsumeUnconditionallyOld, but rolls through
        /// GenerateChestResultWithLegendOld, which applies its own results, and logs under
        /// Id_legend.
        /// </summary>
        public List<ChestResult> ConsumeWithLegendUnconditionallyOld(JObject extraLog)
        {
            List<ChestResult> result = GenerateChestResultWithLegendOld();

            JObject arg = new JObject(2);
            arg.Add("id", Id_legend);
            JObject log = arg.AppendExtra(extraLog);

            Chest.FillLog(log, result);

            Player.current.LogAction("chest", log);

            return result;
        }

        /// <summary>
        /// Only checks affordability with Check and deducts nothing here. The opened count and
        /// availability are updated only after the remote operation sets flag true, so a failed or
        /// offline request leaves the chest state untouched.
        /// </summary>
        public IEnumerator Consume()
        {
            if (!isAvailable)
                yield break;

            if (!Player.current.Check(new GameCost(GameCurrency.Diamonds, cost)))
                yield break;

            ValueRef<bool> flag = new ValueRef<bool>();
            // Yielding the Coroutine returned by StartCoroutine waits until the nested routine has
            // finished, so flag holds its final value when read below.
            yield return Player.current.hostBehaviour.StartCoroutine(ConsumeUnconditionally(null, flag));
            if (flag.Value)
            {
                _timeSinceChest = 0f;
                _chestsOpened++;
                isAvailable = cooldown <= 0f;
            }
        }

        /// <summary>
        /// Turns the current price into a diamond cost and forwards it as a non-parcel request with
        /// offer id -1, so the player is saved after the operation is recorded.
        /// </summary>
        public IEnumerator ConsumeUnconditionally(JObject extraLog, ValueRef<bool> flag)
        {
            GameCost cost = new GameCost(GameCurrency.Diamonds, this.cost);
            yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(cost, false, flag, -1));
        }

        /// <summary>
        /// Requests the legend chest type at zero diamonds and passes no flag, so the caller gets
        /// no success signal.
        /// </summary>
        public IEnumerator ConsumeWithLegendUnconditionally(JObject extraLog)
        {
            GameCost cost = new GameCost(GameCurrency.Diamonds, 0);
            yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResultWithLegend(cost, false, null, -1));
        }

        /// <summary>
        /// Passes a caller-chosen cost, parcel mode and offer id straight through; isParcel true
        /// skips the save at the end of the request.
        /// </summary>
        public IEnumerator ConsumeExtraCost(GameCost cost, bool isParcel, ValueRef<bool> flag, int offerId)
        {
            yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResult(cost, isParcel, flag, offerId));
        }

        public IEnumerator ConsumeWithLegendExtraCost(GameCost cost, bool isParcel, ValueRef<bool> flag, int offerId)
        {
            yield return Player.current.hostBehaviour.StartCoroutine(GenerateRemoteChestResultWithLegend(cost, isParcel, flag, offerId));
        }

        /// <summary>
        /// The flag is cleared first so every early exit reports failure; only reaching the end
        /// sets it true.
        /// </summary>
        public IEnumerator GenerateRemoteChestResult(GameCost cost, bool isParcel, ValueRef<bool> flag, int offerId)
        {
            if (flag != null)
                flag.Value = false;

            // The loading popup stays up for the whole request, and both the error exit and the
            // normal end close it.
            var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0f, 1f);

            // This local request carries the current timestamp, the premium chest type, the cost
            // and the offer id; the server's reply may replace it.
            ChestOperation operation = new ChestOperation(
                ChestOperation.GetTimestamp(),
                ChestType.Premium,
                cost,
                4,
                offerId,
                null);

            // The using block disposes the request on both the error exit and the normal path.
            // While it is Working, the coroutine yields one frame per check.
            using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                // Any non-success status shows either a no-connection alert or a generic operation
                // error, then returns without recording anything.
                if (r.status != RemoteRequestStatus.Success)
                {
                    if (r.error.CheckOffline())
                        AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection"));
                    else
                        AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));

                    loader.Close();
                    yield break;
                }

                // When the response carries an exchangeOperation object, the player records the
                // server's version; otherwise the locally built operation is kept.
                JObject receivedOperationJson = r.result.Object("exchangeOperation");
                if (receivedOperationJson != null)
                    operation = new ChestOperation(receivedOperationJson);
            }

            Player.current.AddExchangeOperation(operation);

            // Non-parcel openings save the player and wait for the save task to complete, so flag
            // true means the operation was reserved, recorded and the save had finished.
            if (!isParcel)
            {
                var save = SaveManager.current.Save(Player.current, false);
                while (!save.IsCompleted)
                    yield return null;
            }

            if (flag != null)
                flag.Value = true;

            loader.Close();
        }

        /// <summary>
        /// Mirrors GenerateRemoteChestResult; only the chest type PremiumWithLegend and the numeric
        /// operation argument differ, so changes to one usually belong in both.
        /// </summary>
        public IEnumerator GenerateRemoteChestResultWithLegend(GameCost cost, bool isParcel, ValueRef<bool> flag, int offerId)
        {
            if (flag != null)
                flag.Value = false;

            var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0f, 1f);

            ChestOperation operation = new ChestOperation(
                ChestOperation.GetTimestamp(),
                ChestType.PremiumWithLegend,
                cost,
                12,
                offerId,
                null);

            using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                if (r.status != RemoteRequestStatus.Success)
                {
                    if (r.error.CheckOffline())
                        AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection"));
                    else
                        AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));

                    loader.Close();
                    yield break;
                }

                JObject receivedOperationJson = r.result.Object("exchangeOperation");
                if (receivedOperationJson != null)
                    operation = new ChestOperation(receivedOperationJson);
            }

            Player.current.AddExchangeOperation(operation);

            if (!isParcel)
            {
                var save = SaveManager.current.Save(Player.current, false);
                while (!save.IsCompleted)
                    yield return null;
            }

            if (flag != null)
                flag.Value = true;

            loader.Close();
        }

        /// <summary>
        /// Accumulates dt only while the chest is unavailable; once elapsed time reaches the
        /// cooldown, the timer resets and the chest becomes available. With a zero cooldown, a
        /// chest loaded as unavailable becomes available on the first step.
        /// </summary>
        public override void Step(float dt)
        {
            if (!isAvailable)
            {
                _timeSinceChest += dt;
                if (_timeSinceChest >= cooldown)
                {
                    _timeSinceChest = 0f;
                    isAvailable = true;
                }
            }
        }

        /// <summary>
        /// Elapsed time is written only while the chest is unavailable, which matches ReadJson
        /// zeroing it for an available chest.
        /// </summary>
        public override void WriteJson(JObject data)
        {
            data["available"] = isAvailable;
            data["opened"] = _chestsOpened;
            if (!isAvailable)
                data["time"] = _timeSinceChest;
        }

        /// <summary>
        /// Null data yields a fresh, available chest. Otherwise the loaded count and time are
        /// clamped to non-negative values, and time is zeroed when the chest is available.
        /// </summary>
        public override void ReadJson(JObject data)
        {
            if (data == null)
            {
                isAvailable = true;
                _chestsOpened = 0;
                _timeSinceChest = 0f;
                return;
            }
            isAvailable = data.Bool("available");
            _chestsOpened = Mathf.Max(0, data.Int("opened"));
            _timeSinceChest = isAvailable ? 0f : System.Math.Max(0f, data.Float("time"));
        }

        /// <summary>
        /// Rolls the standard five slots with no bans, then applies the rewards through
        /// ApplyChestResult before returning them.
        /// </summary>
        public List<ChestResult> GetChestResultOld()
        {
            var result = GenerateChestResultOld(CreatureSlots, null);
            ApplyChestResult(result);
            return result;
        }

        /// <summary>
        /// Rolls countSlots creatures, guarantees one Elite-or-higher creature, adds a premium XP
        /// reward and shuffles, but applies nothing. The capacity of countSlots + 1 leaves room for
        /// the XP entry.
        /// </summary>
        public List<ChestResult> GenerateChestResultOld(int countSlots, List<CreatureMetadata> banned)
        {
            List<ChestResult> result = new List<ChestResult>(countSlots + 1);
            // Candidates are unlocked creatures whose level requirement is met, whose faction the
            // player has and whose rareness is at most 3. The ascending rareness sort is what the
            // binary searches below rely on.
            List<CreatureMetadata> availableCreatures = CreatureMetadata.FindFilterSortUnlocked(c => (c.minLevel <= Player.current.level) && (Player.current.GetFaction(c.faction) != null) && ((int)c.rareness <= 3), (a, b) => ((int)a.rareness).CompareTo((int)b.rareness));
            // Banned creatures are removed up front so no slot can draw them.
            if (banned != null && banned.Count > 0)
            {
                for (int i = 0; i < banned.Count; i++)
                    availableCreatures.Remove(banned[i]);
            }

            bool hasElite = false;
            bool hasLegend = false;

            for (int i = 0; i < countSlots; i++)
            {
                // Worked draws: 120 gives Rare; 620 leaves 120 after subtracting 500, so Elite;
                // 730 leaves 230, which is not under 200, so Legend, or Elite if a Legend was
                // already drawn in this chest.
                int weight = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 0, CommonWeight + RareWeight + EliteWeight + LegendWeight);

                int rarity;

                if (weight < 0)
                    rarity = (int)CreatureRareness.Common;
                else if ((weight -= CommonWeight) < RareWeight)
                    rarity = (int)CreatureRareness.Rare;
                else if ((weight -= RareWeight) < EliteWeight)
                    rarity = (int)CreatureRareness.Elite;
                else
                    rarity = hasLegend ? (int)CreatureRareness.Elite : (int)CreatureRareness.Legend;

                // Steps down one rareness at a time until a tier with candidates is found. If
                // every tier is empty the slot stays unfilled, so the result can hold fewer than
                // countSlots creatures.
                for (; rarity >= 0; rarity--)
                {
                    // index is the first creature of this rareness, and a negative result means
                    // the tier is empty. When the next rareness is absent, the complement of the
                    // negative endIndex gives where that tier would start, which is the end of
                    // this tier's run. For rarenesses [0,0,1,1,1,2] and rarity 1, index is 2 and
                    // endIndex is 5.
                    int index = Utilities.BinarySearchFirst(availableCreatures, rarity, (c, v) => ((int)c.rareness - v));
                    if (index < 0)
                        continue;

                    int endIndex = Utilities.BinarySearchFirst(availableCreatures, rarity + 1, (c, v) => ((int)c.rareness - v));
                    if (endIndex < 0)
                        endIndex = ~endIndex;

                    if (endIndex <= index)
                        continue;

                    // The flags follow the tier actually drawn after stepping down, not the tier
                    // first rolled.
                    if (rarity >= (int)CreatureRareness.Elite)
                        hasElite = true;

                    if (rarity >= (int)CreatureRareness.Legend)
                        hasLegend = true;

                    // Removing the drawn creature stops it repeating within this chest; later
                    // binary searches run on the shortened list, so their indices stay correct.
                    int randomIndex = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, index, endIndex);
                    CreatureMetadata creature = availableCreatures[randomIndex];
                    availableCreatures.RemoveAt(randomIndex);

                    // The leadership-based level survives only for a rareness outside the switch
                    // cases. Common and Rare get a random level from the 2..4 range, Elite from
                    // 1..4, and Legend gets 1.
                    float level = Player.current.GetLeadership(creature.profession) / creature.leadership;

                    switch (creature.rareness)
                    {
                        case CreatureRareness.Common:
                            level = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 2, 4);
                            break;
                        case CreatureRareness.Rare:
                            level = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 2, 4);
                            break;
                        case CreatureRareness.Elite:
                            level = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 1, 4);
                            break;
                        case CreatureRareness.Legend:
                            level = 1f;
                            break;
                    }

                    result.Add(new ChestResultUnitPremium(creature, Mathf.RoundToInt(level)));

                    break;
                }
            }

            // Guarantee draw over 0..260: below 200 gives Elite, otherwise Legend. Stepping down
            // stops at Elite. The creature is appended if a slot is free; otherwise it replaces a
            // random existing entry, so the count stays at countSlots.
            if (!hasElite)
            {
                int weight = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 0, EliteWeight + LegendWeight);

                int rarity;

                if (weight < EliteWeight)
                    rarity = (int)CreatureRareness.Elite;
                else
                    rarity = (int)CreatureRareness.Legend;

                for (; rarity >= (int)CreatureRareness.Elite; rarity--)
                {
                    int index = Utilities.BinarySearchFirst(availableCreatures, rarity, (c, v) => ((int)c.rareness - v));
                    if (index < 0)
                        continue;

                    int endIndex = Utilities.BinarySearchFirst(availableCreatures, rarity + 1, (c, v) => ((int)c.rareness - v));
                    if (endIndex < 0)
                        endIndex = ~endIndex;

                    if (endIndex <= index)
                        continue;

                    int randomIndex = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, index, endIndex);
                    CreatureMetadata creature = availableCreatures[randomIndex];
                    availableCreatures.RemoveAt(randomIndex);

                    int level = 1;

                    if (result.Count < countSlots)
                    {
                        result.Add(new ChestResultUnitPremium(creature, level));
                    }
                    else
                    {
                        result[Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 0, result.Count)] = new ChestResultUnitPremium(creature, level);
                    }


                    break;
                }
            }

            // Adds the XP reward with factor 3 once the player level is at least 1. The shuffle
            // afterwards keeps the guaranteed creature and the XP entry away from fixed positions.
            if (Player.current.level >= 1f)
                AddPremiumXPResult(result, 3f);

            result.Shuffle();
            return result;
        }

        /// <summary>
        /// Draws one creature from rareness 3 only and applies it; the list is empty when no
        /// candidate of that rareness exists.
        /// </summary>
        public List<ChestResult> GenerateChestResultWithLegendOld()
        {
            List<ChestResult> result = new List<ChestResult>(1);

            List<CreatureMetadata> availableCreatures = CreatureMetadata.FindFilterSortUnlocked(c => (c.minLevel <= Player.current.level) && (Player.current.GetFaction(c.faction) != null) && ((int)c.rareness <= 3), (a, b) => ((int)a.rareness).CompareTo((int)b.rareness));

            ChestResult legendResult = GenerateCreatureResultOld(availableCreatures, 3, 3);
            if (legendResult != null)
                result.Add(legendResult);

            for (int i = 0; i < result.Count; i++)
                result[i].Apply();

            return result;
        }

        /// <summary>
        /// Returns at most one creature, searching from rarity down to minRarity and removing the
        /// pick from the list; returns null when every tier in that range is empty.
        /// </summary>
        private ChestResult GenerateCreatureResultOld(List<CreatureMetadata> availableCreatures, int rarity, int minRarity)
        {
            for (; rarity >= minRarity; rarity--)
            {
                int index = Utilities.BinarySearchFirst(availableCreatures, rarity, (c, v) => ((int)c.rareness - v));
                if (index < 0)
                    continue;

                int endIndex = Utilities.BinarySearchFirst(availableCreatures, rarity + 1, (c, v) => ((int)c.rareness - v));
                if (endIndex < 0)
                    endIndex = ~endIndex;

                if (endIndex <= index)
                    continue;

                int randomIndex = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, index, endIndex);
                CreatureMetadata creature = availableCreatures[randomIndex];
                availableCreatures.RemoveAt(randomIndex);

                int level = 1;

                switch (creature.rareness)
                {
                    case CreatureRareness.Common:
                        level = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 2, 4);
                        break;
                    case CreatureRareness.Rare:
                        level = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 2, 4);
                        break;
                    case CreatureRareness.Elite:
                        level = Player.current.GetRandomValue(LibPurpose.ChestPremiumUnit, 1, 4);
                        break;
                    case CreatureRareness.Legend:
                        level = 1;
                        break;
                }
                return new ChestResultUnitPremium(creature, level);
            }
            return null;
        }

        /// <summary>
        /// Affordability test only; no diamonds are deducted.
        /// </summary>
        public bool CheckCost()
        {
            return Player.current.Check(new GameCost(GameCurrency.Diamonds, cost));
        }
    }
}
