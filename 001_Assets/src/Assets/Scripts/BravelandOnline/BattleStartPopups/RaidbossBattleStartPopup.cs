/*
 * Shows the raid-boss battle start popup. When configured, it asks the server for the raid-boss
 * battle and either builds the seven-unit enemy line-up and gold bonus label, or, on a cooldown
 * error, offers to pay diamonds to skip the cooldown and then builds the same line-up. The
 * connected flag, set by Spawn along with a copied army, is sent with the request and decides
 * whether the line-up comes from that army or from the server reply. Both paths run
 * BattlePreConfigure, then the base OnConfigure, then PreparePopup, and finally set _isLoading.
 * CheckArmyStars caps the total level of the first three player slots.
 */
using BravelandOnline.Core;
using Facebook.MiniJSON;
using LitJson;
using RalteNex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline
{
    public class RaidbossBattleStartPopup : DuelStartPopup
    {
        public BattleStartUnit enemyUnitPrototype;
        public Transform enemyUnitContainer;
        public PPTextMesh goldFactor;

        /// <summary>
        /// Invoked only after a paid cooldown reset succeeds and the popup is configured; the plain
        /// load path does not call it.
        /// </summary>
        public Action OnComplete;

        [NonSerialized]
        public string[] army = null;
        [NonSerialized]
        public bool connected = false;

        /// <summary>
        /// The server army must contain exactly this many entries, and PreparePopup fills this many
        /// child slots of enemyUnitContainer.
        /// </summary>
        private const int N_ENEMY_UNITS = 7;
        private const int N_FIRST_UNITS = 3;
        /// <summary>
        /// Maximum summed creature level of the first N_FIRST_UNITS player slots; see
        /// CheckArmyStars.
        /// </summary>
        private const int STARS_LIMIT = 9;

        private bool _isLoading = false;
        private string[] _enemyUnitName = null;
        private float _goldFactor;

        protected override void Awake()
        {
            base.Awake();
            backgroundSprite = null;
        }

        protected override bool CheckLoading()
        {
            // _isLoading is cleared in OnPreConfigure and set only after the enemy line-up is
            // built, so this returns the negation of that flag.
            return !_isLoading;
        }

        protected override void OnPreConfigure()
        {
            connected = false;
            _isLoading = false;
        }

        protected override void OnConfigure()
        {
            StartCoroutine(LoadBattleConfiguration());
        }

        public static RaidbossBattleStartPopup Spawn(string[] army)
        {
            // The army is copied element by element, so later changes to the caller's array do not
            // alter this popup.
            var result = Popup.Spawn(Resources.Load<Popup>("Prefabs/RaidbossBattleStartPopup")) as RaidbossBattleStartPopup;
            result.army = new string[army.Length];
            for (int i = 0; i < army.Length; ++i)
            {
                result.army[i] = army[i];
            }
            result.connected = true;
            return result;
        }

        IEnumerator LoadBattleConfiguration()
        {
            var loader = LoadingPopup.Create(String.Format("{0}...", Localization.GetMessage("RaidbossBattleStartPopup.Loading")));

            // The request is disposed when the using block exits, including after a yield break.
            using (var r = Remote.current.GetRaidbossBattle(connected))
            {
                // get
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;
                loader.Close();

                if (r.status == RemoteRequestStatus.Successful)
                {
                    var data = r.result;
                    var json = data["data"].Array("army");

                    // Read from the top level of the reply, while the army is read from its nested
                    // data object; defaults to 2.5, which shows as 250%.
                    _goldFactor = data.Float("goldFactor", 2.5f);

                    // Anything but exactly seven units closes the popup with an alert instead of
                    // configuring it.
                    if (json == null || json.Count != N_ENEMY_UNITS)
                    {
                        Close();
                        AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
                        yield break;
                    }

                    // The line-up must be stored before PreparePopup, which reads _enemyUnitName.
                    BattlePreConfigure(json);

                    base.OnConfigure();
                    PreparePopup();

                    _isLoading = true;
                }
                else
                {
                    var error = r.error;
                    var currentTime = error.extra.DateTimeUtc("currentTime", DateTime.MinValue);
                    var availableTime = error.extra.DateTimeUtc("availableTime", DateTime.MinValue);
                    // Remaining cooldown: an availableTime 30 minutes after currentTime gives 1800
                    // seconds. A missing timestamp makes this value meaningless, and the check
                    // below then discards it.
                    float seconds = (float)(availableTime - currentTime).TotalSeconds;
                    string timeRemains = Utilities.MakeTime((int)seconds);

                    // Without both timestamps no cooldown can be offered, so every error code
                    // falls back to the alert.
                    if (currentTime == DateTime.MinValue || availableTime == DateTime.MinValue)
                    {
                        AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
                        Close();
                    }
                    else if (error.code.Equals("cant_create"))
                    {
                        // cant_create offers a restart (isCreate true), with the army and gold
                        // factor taken from the error's extra data.
                        yield return StartCoroutine(TryCooldown(error.extra["data"].Array("army"), error.extra["data"].Float("goldFactor", 2.5f), timeRemains, seconds, true));
                    }
                    else if (error.code.Equals("cant_connect"))
                    {
                        // cant_connect offers a reconnect with the same data, but isCreate is
                        // false.
                        yield return StartCoroutine(TryCooldown(error.extra["data"].Array("army"), error.extra["data"].Float("goldFactor", 2.5f), timeRemains, seconds, false));
                    }
                    else
                    {
                        AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Validates the army from the error, then prompts with the remaining time and diamond
        /// price. On Yes it either opens the shop when diamonds are short or runs ResetCooldown;
        /// declining closes the popup.
        /// </summary>
        IEnumerator TryCooldown(JArray armyJson, float goldFactor, string timeRemains, float seconds, bool isCreate)
        {
            if (armyJson == null || armyJson.Count != N_ENEMY_UNITS)
            {
                Close();
                AlertPopup.Create(Localization.GetMessage("RaidbossBattleStartPopup.CantStartBattle"));
                yield break;
            }

            // Save goldFactor
            this._goldFactor = goldFactor;

            var template = String.Format(Localization.GetMessage(isCreate ? "RaidbossBattleStartPopup.Restart" : "RaidbossBattleStartPopup.Reconnect"), timeRemains);
            // The price rounds up. 1850 seconds is about 30.8 minutes; at 10 minutes per diamond
            // that is 3.08, so the cost is 4 diamonds.
            int cost = Mathf.CeilToInt(seconds / 60f / Player.current.cache.vars.raidbossCooldownMinutesPerDiamond);
            var msg = template + "\n" + String.Format(Localization.GetMessage("HeroItemsEnchantPopupButton.SpeedUp"), cost, PPText.Decline(cost, Localization.GetMessage("Common.Diamond"), Localization.GetMessage("Common.DiamondGenitive"), Localization.GetMessage("Common.DiamondGenitivePlural")));

            var prompt = PromptPopup.Create(-1, msg);

            yield return prompt.WaitForResult();

            if (prompt.result == PromptPopupResult.Yes)
            {
                // Only checks the balance here; ResetCooldown passes the cost into the exchange
                // operation.
                if (!Player.current.Check(new GameCost(GameCurrency.Diamonds, cost)))
                {
                    DiamondShopPopup.ShowNotEnough();
                    Close();
                }
                else
                {
                    yield return StartCoroutine(ResetCooldown(armyJson, (int)seconds, cost, isCreate));
                }
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Reserves a cooldown exchange operation on the server, records it on the player, saves,
        /// and waits for the save to finish. The line-up is built and OnComplete invoked only if
        /// the handler saw the operation succeed. A failed reservation closes just the loader,
        /// while a failed save closes the popup.
        /// </summary>
        public IEnumerator ResetCooldown(JArray armyJson, int cooldown, int cost, bool isCreate)
        {
            var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"), 0f, 1);

            var operation = new RaidbossCooldownOperation(ExchangeOperation.GetTimestamp(), cooldown, cost, isCreate);
            using (var r = Remote.current.ReserveExchangeOperation(operation.ToJson()))
            {
                while (r.status == RemoteRequestStatus.Working)
                    yield return null;

                if (r.status != RemoteRequestStatus.Successful)
                {
                    if (r.error.CheckOffline())
                        AlertPopup.Create(Localization.GetMessage("UnitRefill.NoConnection"));
                    else
                        AlertPopup.Create(Localization.GetMessage("HeroItemsEnchantPopupButton.OperationError"));

                    loader.Close();
                    yield break;
                }
                else
                {
                    // If the server returns its own version of the operation, it replaces the
                    // locally built one, so the player records what the server reserved.
                    var receivedOperationJson = r.result.Object("exchangeOperation");
                    if (receivedOperationJson != null)
                        operation = new RaidbossCooldownOperation(receivedOperationJson);
                }
            }

            // initial operation add
            Player.current.AddExchangeOperation(operation);

            var handler = new SaveResultHandler(operation);
            // Subscribed before Save so the handler can observe the status change that reports
            // this operation's result.
            SaveManager.current.OnStatusChanged += handler.StatusChangedHandler;

            // save
            ISaveManagerSaveResult save = SaveManager.current.Save(Player.current);

            while (!save.IsCompleted)
            {
                yield return null;
            }


            loader.Close();

            // success is set only in OnOperationSuccess, so a completed save without that callback
            // counts as a failure.
            if (handler.success)
            {
                BattlePreConfigure(armyJson);

                base.OnConfigure();
                PreparePopup();

                _isLoading = true;

                if (OnComplete != null)
                    OnComplete();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Turns the save callback into a flag that ResetCooldown reads after the save completes.
        /// </summary>
        class SaveResultHandler : ExchangeOperationSaveHandler
        {
            public bool success;

            public SaveResultHandler(ExchangeOperation op) : base(op)
            {
                success = false;
            }

            protected override void OnOperationSuccess(RemoteRequestSecure request, JObject obj)
            {
                success = true;
            }
        }

        void PreparePopup()
        {
            goldFactor.text = String.Format(Localization.GetMessage("ChallengeHeroBattleStartPopup.GoldPercent"), Mathf.RoundToInt(_goldFactor * 100));
            // Y is reset to 0 while x and z are kept.
            transform.localPosition = new Vector3(transform.localPosition.x, 0, transform.localPosition.z);

            for (int i = 0; i < N_ENEMY_UNITS; ++i)
            {
                // Each enemy unit goes under the i-th child of the container, so the container
                // needs at least seven children; x and y are zeroed inside the slot.
                var unit = Instantiate(enemyUnitPrototype, enemyUnitContainer.GetChild(i));
                unit.transform.localPosition = new Vector3(0, 0, unit.transform.localPosition.z);
                // Sharing the popup's opacity controller makes the units fade together with it.
                unit.opacityController.opacityController = opacityController;

                var metadata = CreatureMetadata.Find(_enemyUnitName[i]);
                // Shown with count 1 and not clickable.
                unit.Set(metadata, 1, false);
            }
        }

        /// <summary>
        /// Fills _enemyUnitName with seven names. When connected, the names come from the army
        /// given to Spawn and armyJson is ignored. Otherwise both _enemyUnitName and army are
        /// filled from armyJson, whose length the callers have already checked to be seven.
        /// </summary>
        void BattlePreConfigure(JArray armyJson)
        {
            // Save line-up as enemyUnits
            if (connected)
            {
                _enemyUnitName = new string[N_ENEMY_UNITS];

                for (int i = 0; i < army.Length; ++i)
                {
                    _enemyUnitName[i] = army[i];
                }
            }
            else
            {
                _enemyUnitName = new string[N_ENEMY_UNITS];
                army = new string[N_ENEMY_UNITS];

                for (int i = 0; i < armyJson.Count; ++i)
                {
                    _enemyUnitName[i] = armyJson[i].ToString();
                    army[i] = armyJson[i].ToString();
                }
            }
        }

        /// <summary>
        /// Sums creature levels in the first three slots of the current page, skipping empty ones.
        /// Levels 3, 3, 3 give 9 and pass; 4, 3, 3 give 10 and fail.
        /// </summary>
        protected override bool CheckArmyStars()
        {
            int stars = 0;
            for (int i = 0; i < N_FIRST_UNITS; ++i)
            {
                var unit = _units[_currentPage][i];
                if (unit != null && unit.creature != null)
                {
                    stars += unit.creature.level;
                }
            }

            return stars <= STARS_LIMIT;
        }
    }
}
