/*
 * Sets up a three-player raid boss battle over a websocket: the local player and a remote ally
 * against a CPU-controlled boss. The constructor reads reward settings and a weighted resource
 * pool filtered by player level, then moves the base enemy index to the ally and makes index 2 the
 * enemy. ShowOfflinePopup sets _isLowReward when a disconnect comes before the escape round.
 * ConfigureBattleResult then uses that flag to lower the gold factor and the number of resources
 * drawn on a win.
 */
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using System.Collections.Generic;
using UnityEngine;

namespace BravelandOnline
{
    public class RaidbossBattleConfiguration : PvpBattleConfiguration
    {
        /// <summary>
        /// Index of the remote ally in _players; the constructor copies it from the base enemy
        /// index.
        /// </summary>
        private int _allyIndex;

        /// <summary>
        /// Resource draws per win: the failed count when the reward is lowered, the blessing count
        /// when the player has a blessing, and the normal count otherwise.
        /// </summary>
        private int _raidbossResCountFailed;
        private int _raidbossResCountNormal;
        private int _raidbossResCountBlessing;

        /// <summary>
        /// A disconnect whose round is below this value marks the reward as low.
        /// </summary>
        private int _escapeRound;


        /// <summary>
        /// Weighted pool of item resource indices that GenerateLoot draws from.
        /// </summary>
        private List<ItemResourcesConfigurationItem> _reward;

        /// <summary>
        /// Set only by ShowOfflinePopup, and read by ConfigureBattleResult.
        /// </summary>
        private bool _isLowReward;


        public RaidbossBattleConfiguration(WebSocketConnection connection, JValue message)
            : base(connection, message)
        {
            JObject rewardParams = message.Object("reward").Object("params");
            JObject rewardResource = message.Object("reward").Object("resources");
            // Default multipliers and counts apply when a key is missing: gold 2.5, and 1, 3 or 5
            // resources.
            goldFactor = rewardParams.Float("raidbossBattleGoldFactor", 2.5f);

            _raidbossResCountFailed = rewardParams.Int("raidbossResCountFailed", 1);
            _raidbossResCountNormal = rewardParams.Int("raidbossResCountNormal", 3);
            _raidbossResCountBlessing = rewardParams.Int("raidbossResCountBlessing", 5);

            _escapeRound = rewardParams.Int("escapeRound", 3);

            _reward = new List<ItemResourcesConfigurationItem>();

            if (rewardResource != null)
            {
                foreach (KeyValuePair<string, JValue> resource in rewardResource)
                {
                    // A missing weight reads as 0, and such an entry is never drawn; a missing
                    // level reads as 0.
                    int weight = resource.Value.Int("weight", 0);
                    int level = resource.Value.Int("level", 0);
                    // Resources whose level is above the player's level are left out of the pool.
                    if (level <= Player.current.level)
                    {
                        for (int i = 0; i < Tables.ItemResources.Length; i++)
                        {
                            // Keys that match no Tables.ItemResources id add nothing; the first
                            // match stores its table index.
                            if (resource.Key == Tables.ItemResources[i].Id)
                            {
                                _reward.Add(new ItemResourcesConfigurationItem()
                                {
                                    itemResourceIndex = i,
                                    weight = weight
                                });
                                break;
                            }
                        }
                    }
                }
            }

            scene = "arena_raidboss";
            // This order matters: the ally must take the old enemy index before _enemyIndex is
            // overwritten with 2.
            _allyIndex = _enemyIndex;
            _enemyIndex = 2;

            _isLowReward = false;
        }

        public IPlayerProvider ally
        {
            get { return _players[_allyIndex]; }
        }

        public int allyId
        {
            get { return _players[_allyIndex].id; }
        }

        public static RaidbossBattleConfiguration CreateConfiguration(
            WebSocketConnection connection, JValue message)
        {
            return new RaidbossBattleConfiguration(connection, message);
        }

        public override BattlePlayerBase CreateBattlePlayer(PlayerLocation location, GameObject host)
        {
            // Only three locations are used; they map Left to 0, LeftBottom to 1 and Right to 2.
            if (location != PlayerLocation.Left && location != PlayerLocation.LeftBottom &&
                location != PlayerLocation.Right)
            {
                return null;
            }

            int index = location == PlayerLocation.Left ? 0 :
                (location == PlayerLocation.LeftBottom ? 1 : 2);

            if (index == _playerIndex)
            {
                var localPlayer = host.AddComponent<PvpLocalBattlePlayer>();
                localPlayer.side = PlayerSide.Player;
                IWebSocketEventFilter filter = localPlayer.Setup(this, index, _players[index],
                    _connection, _aiState);
                // Setup can return null, and only a non-null filter is added to the message
                // filters.
                if (filter != null)
                {
                    _messageFilters.Add(filter);
                }

                return localPlayer;
            }
            else if (index == _allyIndex)
            {
                var ally = host.AddComponent<PvpRemoteBattlePlayer>();
                ally.side = PlayerSide.Ally;
                IWebSocketEventFilter filter = ally.Setup(this, index, _players[index],
                    _players[index].id, _connection, _aiState);
                if (filter != null)
                {
                    _messageFilters.Add(filter);
                }

                // The duel UI is configured as soon as the ally player component is created.
                BattleScene.current.ui.ConfigureDuelUI(PlayerLocation.Left);
                return ally;
            }
            else if (index == _enemyIndex)
            {
                // The boss is driven locally through _aiState and registers no message filter.
                var bot = host.AddComponent<BattleCpuPlayer>();
                bot.side = PlayerSide.Enemy;
                bot.Setup(_players[index], _aiState);
                return bot;
            }

            return null;
        }

        public override void AwakeBattleScene(BattleScene scene)
        {
            base.AwakeBattleScene(scene);

            // The enemy icon is configured from the ally's index, not from the boss.
            ConfigurateEnemyIcon(_allyIndex, scene);

            scene.isRaidbossBattle = true;
        }

        protected override PvpBattleScriptBase CreateBattleScript(BattleScene scene)
        {
            return scene.gameObject.AddComponent<RaidbossPvpBattleScript>();
        }

        public override void ConfigureBattleResult(BattleScene scene)
        {
            // Gold factor is 0 for a cancelled battle under autoSurrenderNoGold. It is the
            // configured factor (default 2.5) when a script exists and the reward is not low, and
            // 1 otherwise.
            float goldFactor = BattleResult.winMode == BattleWinMode.CancelBattle && autoSurrenderNoGold ? 0f :
                (script && !_isLowReward ? this.goldFactor : 1f);

            BattleConfiguration.ConfigureBattleResultBase(scene, goldFactor,
                script ? script.xpFactor : 1f);

            if (BattleResult.win)
            {
                // For example, with the defaults a normal win draws 3 resources, a blessed win 5,
                // and a low-reward win 1.
                int slots = _isLowReward ? _raidbossResCountFailed :
                    (Player.current.blessing.hasBlessing ? _raidbossResCountBlessing : _raidbossResCountNormal);
                BattleResult.itemResources = GetRewardItemResources(slots);
            }
        }

        public override bool GetAllySlot(int index, out BattleSlotConfiguration slot)
        {
            return GetSlot(ref _players[_allyIndex], index, out slot);
        }

        /// <summary>
        /// Draws up to slots resources, each with count 1, and stops at the first -1. An empty or
        /// zero-weight pool gives an empty list, and the same resource can appear more than once
        /// because draws do not remove it.
        /// </summary>
        private List<ItemResource> GetRewardItemResources(int slots)
        {
            if (_reward == null)
            {
                return null;
            }
            
            List<ItemResource> rewardItemResourcesList = new List<ItemResource>();

            for (int i = 0; i < slots; i++)
            {
                int rewardItemResourcesIndex = GenerateLoot();

                if (rewardItemResourcesIndex < 0)
                {
                    break;
                }

                rewardItemResourcesList.Add(new ItemResource(Tables.ItemResources[rewardItemResourcesIndex].Id, 1));
            }

            return rewardItemResourcesList;
        }

        /// <summary>
        /// Weighted pick over _reward that returns a Tables.ItemResources index or -1. For example,
        /// weights 2 and 6 give a sum of 8: roll 0 or 1 picks the first, and roll 2 to 7 picks the
        /// second.
        /// </summary>
        public int GenerateLoot()
        {
            List<ItemResourcesConfigurationItem> currectLoot = _reward;
            int weightsSum = 0;

            for (int i = 0; i < currectLoot.Count; i++)
            {
                if (currectLoot[i].weight > 0)
                {
                    weightsSum += currectLoot[i].weight;
                }
            }

            if (weightsSum == 0)
            {
                return -1;
            }

            int roll = UnityEngine.Random.Range(0, weightsSum);
            int itemIndex = -1;
            weightsSum = 0;

            for (int i = 0; i < currectLoot.Count; i++)
            {
                if (currectLoot[i].weight == 0)
                {
                    continue;
                }

                weightsSum += currectLoot[i].weight;
                itemIndex = i;

                if (roll < weightsSum)
                {
                    break;
                }
            }

            if (itemIndex < 0)
            {
                return -1;
            }

            return currectLoot[itemIndex].itemResourceIndex;
        }

        public override Popup ShowOfflinePopup()
        {
            // Popups appear only when the LocalSurrender flag is not set in offlineModes.
            if ((offlineModes & PvpBattleOfflineMode.LocalSurrender) == 0)
            {
                bool isLocalDisconnect = _showLocalDisconnect != null && (bool)_showLocalDisconnect;
                if (isLocalDisconnect)
                {
                    // Clearing the flag makes this popup appear once per disconnect.
                    _showLocalDisconnect = false;

                    // With autoSurrender on, the low-reward flag is left unchanged and only the
                    // connection message is shown.
                    if (autoSurrender)
                    {
                        return AlertPopup.Create(Localization.GetMessage(autoSurrenderNoGold
                            ? "PvpRemoteBattlePlayer.LostConnectionOfflineNoGold" : "PvpRemoteBattlePlayer.LostConnectionOffline"));
                    }

                    // For example, with escapeRound 3, a local disconnect in round 2 lowers the
                    // reward and a disconnect in round 3 does not.
                    _isLowReward = disconnectRound.Value < _escapeRound;
                    return AlertPopup.Create(_isLowReward ?
                        Localization.GetMessage("RaidbossBattleConfiguration.Disconnect") : Localization.GetMessage("PvpRemoteBattlePlayer.LostConnection"));
                }
                else if (_showRemoteDisconnect != null && (bool)_showRemoteDisconnect)
                {
                    _showRemoteDisconnect = false;

                    // The remote ally's retreat round is compared in the same way, and it chooses
                    // between two retreat messages.
                    _isLowReward = remoteDisconnectRound.Value < _escapeRound;

                    return AlertPopup.Create(_isLowReward ?
                        Localization.GetMessage("RaidbossBattleConfiguration.RetreatReward") : Localization.GetMessage("RaidbossBattleConfiguration.Retreat"));
                }
            }

            return null;
        }
    }
}
