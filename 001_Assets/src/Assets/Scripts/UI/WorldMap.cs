/*
 * Runs the world map screen. It builds a graph of nodes and two-way roads from the children of
 * nodesContainer and restores the hero's position and per-node state from the player's
 * worldMapData JSON. It then runs the script triggers in three phases (Configure, Activate, Start)
 * and plays queued node notifications. After that, each tap becomes a breadth-first path search
 * and a frame-by-frame walk along each road's baked path, and node events fire at stops. One
 * counter gates map controls, and its enable and disable calls must be paired. ConstructPath and
 * MoveHero share the _marks, _queue and _route collections, and the walking-target fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using BravelandOnline.Core;
using LitJson;
using RalteNex;
using RalteNex.Notifications;
using BravelandOnline;

namespace BravelandOnline
{
    public class WorldMap : MetagameScreen
    {
        #region Singleton

        /// <summary>
        /// Sentinel object. When a node event's Fire enumerator yields it, FireEvent pauses until
        /// TapNode stores the next tap of an enabled node in tappedNode.
        /// </summary>
        public static readonly System.Object WaitForNodeTap = new System.Object();
        /// <summary>
        /// Reset to false in DoAwake and set to true in Start only after the loader has been
        /// hidden.
        /// </summary>
        public static bool animateOpacity = false;

        public static WorldMap current
        {
            // Returns null whenever the active GameScreen is not a WorldMap, because of the "as"
            // cast.
            get { return GameScreen.current as WorldMap; }
        }

        #endregion

        #region Inspector

        [HideInInspector]
        public WorldMapSceneBuilder builder;
        public PPSpriteBundle objsBundle;
	    public WorldMapView view;
        public WorldMapHero hero;

        public float roadDotSpacing = 16;
        public float roadDotPadding = 8;

        public GameObject roadDotPrototype;
        public BattleStartPopup battleStartPopupPrototype;
        public Chat chatPrototype;
        public InfoPopup infoPopupPrototype;
        public ItemInfoPopup itemInfoPopupPrototype;
        public UnitInfoShortPopup unitInfoShortPopupPrototype;
        public Shop2Popup shopPopupPrototype;

        public GameObject moveTargetPrototype;

	    public DungeonIcons dungeonIconsPrototype;

        public PPSpriteBundle[] preloadSpriteBundles;

        public TopBars topBars;
	    
        #endregion
        
        #region Public Fields

        public WorldMapScript script { get; set; }
        public Transform nodesContainer { get; set; }

        #endregion

        #region Private Fields

        /// <summary>
        /// Set by LoadBattle and LoadScreen. Once it is true, the trigger loops in Start, the rest
        /// of Start and FireNode's event loop all stop.
        /// </summary>
        protected bool _loading = false;
	    private Node _startNode;
	    private Node[] _nodes;
	    /// <summary>
	    /// Keyed by GameObject name. If two nodes share a name, LoadNodes keeps the last one found.
	    /// </summary>
	    private Dictionary<String, Node> _nodeIndex;
	    private List<Road> _roads;

	    private bool _mapControlsEnabled = false;
        /// <summary>
        /// Net count of EnableMapControls(true) minus (false) calls. It starts at 0, so controls
        /// stay off until Start enables them.
        /// </summary>
        private int _mapControlsEnabledCounter = 0;
	    /// <summary>
	    /// mapViewEnabled is true when this equals the controls counter. MoveHero lowers both
	    /// together, so the view stays usable while walking. FireEvent lowers only the controls
	    /// counter, so the view is disabled during events.
	    /// </summary>
	    private int _mapViewEnabledCounter = 1;

	    /// <summary>
	    /// Predecessor map from the last ConstructPath search: node -&gt; the node it was reached
	    /// from. The hero's node maps to null.
	    /// </summary>
	    private Dictionary<Node, Node> _marks = new Dictionary<Node, Node>();
	    private Queue<Node> _queue = new Queue<Node>();
	    /// <summary>
	    /// Route being walked. The top of the stack is the next node to step to.
	    /// </summary>
	    private Stack<Node> _route = new Stack<Node>();

	    /// <summary>
	    /// Written by SetWalkingTarget and taken by MoveHero. MoveHero clears it and rereads it
	    /// after each node, so a tap during a walk redirects the hero.
	    /// </summary>
	    private Node _walkingTarget = null;
	    private bool _walkingActivateEvents = false;
	    private bool _walkingSetPrevNode = false;
	    private GameObject _walkingTargetIndicator = null;

	    /// <summary>
	    /// Rightmost x among enabled nodes from the previous ProcessNodes pass. 0 means no pass has
	    /// run yet.
	    /// </summary>
	    private float _mapXLimit = 0.0f;

	    private bool _waitForNodeTap = false;

        private bool _isMoving = false;
	    private bool _refreshState = false;
	    private IEnumerator _refreshStateCoroutine;

        /// <summary>
        /// Lazy cache: null means not read yet, false means no valid configuration was found, and
        /// true means the fields below hold the range.
        /// </summary>
        private Nullable<bool> _difficultyHasConfiguration = null;
        private int _difficultyStart;
        private float _difficultyStartFactor;
        private int _difficultyFinish;
        private float _difficultyFinishFactor;
        private float _difficultyBeforeFactor;

        #endregion

        #region Public Properties

        public Node tappedNode { get; set; }
        public Node gotoNode { get; set; }

        public bool mapControlsEnabled
        {
            get { return _mapControlsEnabled; }
        }

        public bool mapViewEnabled
        {
            // Example: after Start both counters are 1, so the view is enabled. During MoveHero
            // both drop to 0 and stay equal. During FireEvent the controls counter drops to 0 but
            // the view counter stays 1, so the view is disabled.
            get { return _mapControlsEnabled || _mapControlsEnabledCounter == _mapViewEnabledCounter; }
        }
        
        #endregion

        #region Public Static Methods

        /// <summary>
        /// Inserts or replaces a notification in worldMapData under
        /// nodes/&lt;node&gt;/events/&lt;nodeEvent&gt;/notifications, matching on "id". Empty names
        /// are only logged and the write still happens. ProcessNodeNotifications plays and removes
        /// these entries later.
        /// </summary>
        public static void NotifyEvent(string node, string nodeEvent, JValue data)
        {
            if (String.IsNullOrEmpty(node))
            {
                Debug.Log("Finish battle: node is empty");
            }

            if (String.IsNullOrEmpty(nodeEvent))
            {
                Debug.Log("Finish battle: node event is empty");
            }

            int id = JValueExtensions.Int(data, "id");
            JArray notifications = GlobalSingleton<Player>.current.worldMapData.EnsureObject("nodes")
                .EnsureObject(node).EnsureObject("events")
                .EnsureObject(nodeEvent).EnsureArray("notifications");
            bool found = false;
            for (int i = 0; i<notifications.Count; i++)
            {
                // Entries that have no id are never matched, so they are never replaced.
                if (JValueExtensions.IsNull(notifications[i], "id")) continue;
                if (id != JValueExtensions.Int(notifications[i], "id")) continue;
                found = true;
                // Replacing means removing the old entry and appending the new one, so the updated
                // notification moves to the end of the processing order.
                notifications.RemoveAt(i);
                notifications.Add(data);
                break;
            }

            if (!found)
            {
                notifications.Add(data);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null for unknown names. _nodeIndex only exists once Start has built it.
        /// </summary>
        public Node FindNode(string nodeName)
	    {
		    Node result;
            if (!_nodeIndex.TryGetValue(nodeName, out result)) return null;
		    return result;
	    }

        public NodeEvent FindEvent(string nodeName, string eventName)
	    {
		    Node node;	
		    if (!_nodeIndex.TryGetValue(nodeName, out node)) return null;
		    return node.FindEvent(eventName);
	    }

        public NodeScript FindScript(string nodeName, string scriptName)
	    {
		    Node node;	
		    if (!_nodeIndex.TryGetValue(nodeName, out node)) return null;
		    return node.FindScript(scriptName);
	    }

	    public InfoPopup MakeInfo(string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite)
	    {
	        // Instantiated directly at z=20 and activated here, while the item and unit popups
	        // below go through Popup.Spawn.
	        InfoPopup result = GameObject.Instantiate(infoPopupPrototype, new Vector3(0.0f, 0.0f, 20.0f), Quaternion.identity);
            result.title = title;
            result.description = description;
            result.iconSpriteBundle = iconSpriteBundle;
	        result.iconSprite = iconSprite;
	        result.gameObject.SetActive(true);
		    return result;
	    }

        public ItemInfoPopup MakeItemInfo(Item item)
        {
            ItemInfoPopup result = (ItemInfoPopup)Popup.Spawn(itemInfoPopupPrototype);
            result.item = item;
            result.gameObject.SetActive(true);
            return result;
        }
        
        public UnitInfoShortPopup MakeUnitShortInfo(CreatureMetadata creatureMetadata)
        {
            UnitInfoShortPopup result = (UnitInfoShortPopup)Popup.Spawn(unitInfoShortPopupPrototype);
            result.creature = creatureMetadata;
            result.gameObject.SetActive(true);
            return result;
        }

	    public Chat OpenChat()
	    {
	        return GameObject.Instantiate(chatPrototype, new Vector3(0.0f, 0.0f, 35.0f), Quaternion.identity);
	    }

        /// <summary>
        /// A null or unknown spell name logs an error and returns null. A coroutine yielding that
        /// null just resumes on the next frame.
        /// </summary>
        public YieldInstruction ShowSpellInfo(string spell, int level)
        {
            Spell s;
            if (spell == null || (s = Spell.Find(spell)) == null)
            {
                Debug.LogError("No spell provided!");
                return null;
            }

            return ShowSpellInfo(s, level);
        }

        public YieldInstruction ShowSpellInfo(Spell spell, int level)
        {
            if (spell == null)
            {
                Debug.LogError("No spell provided!");
                return null;
            }

            // The description text depends on both the spell level and the player's level.
            return ShowInfo(spell.title, spell.GetDescription(level, player.level), spell.iconSpriteBundle, spell.iconSprite);
        }

	    /// <summary>
	    /// The returned coroutine completes when the popup's GameObject has been destroyed (see
	    /// CheckObject).
	    /// </summary>
	    public YieldInstruction ShowInfo(string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite)		
	    {		
		    InfoPopup popup = MakeInfo(title, description, iconSpriteBundle, iconSprite);		
		    return StartCoroutine(CheckObject(popup));	    
	    }

        public YieldInstruction ShowMessage(string text)
        {
            AlertPopup msg = AlertPopup.Create(20.0f, text);
            return StartCoroutine(CheckObject(msg));
        }

	    /// <summary>
	    /// Ignored while the hero is walking. The walk neither records a previous node nor fires
	    /// events at the destination.
	    /// </summary>
	    public YieldInstruction StepBack()
	    {
		    if (_isMoving) return null;
		    // With no distinct previous node, the hero walks to the first neighbor in
		    // roads-dictionary order that is active and whose current event does not block. If
		    // none qualifies, nothing happens and null is returned.
		    if (hero.prevNode == hero.node)
		    {
			    foreach (KeyValuePair<Node, Road> kvp in hero.node.roads)
				{
					if (!kvp.Key.isActive) continue;
					NodeEvent ev = kvp.Key.currentEvent;
					if (ev != null && ev.isBlocking) continue;
					SetWalkingTarget(kvp.Key, false, false, false);
					return StartCoroutine(MoveHero());
				}
				return null;
		    }

            SetWalkingTarget(hero.prevNode, false, false, false);
		    return StartCoroutine(MoveHero());
            
	    }

        public void LoadBattle(BattleConfiguration battle)
        {
            // Lowers the controls counter without a matching raise. Together with _loading this
            // keeps the map frozen while the battle loads.
            EnableMapControls(false);
            _loading = true;
            BattleConfiguration.StartBattle(battle);
        }

        public void LoadScreen(string levelName)	
	    {		
		    _loading = true;		

            EnableMapControls(false);
		    Loader.LoadLevel(levelName);	
	    }

	    /// <summary>
	    /// Enables every node. Refresh then shows every road, because both ends of each road are
	    /// now enabled.
	    /// </summary>
	    public void UnlockMap()
	    {
		    foreach(Node node in _nodes)
		    {
			    if (!node.isEnabled)
			    {
				    node.isEnabled = true;
			    }
		    }
		    Refresh();
	    }

	    /// <summary>
	    /// Coalesces requests. If the coroutine is already running, the flag makes its outer loop
	    /// run one more full pass.
	    /// </summary>
	    public void RefreshState()
	    {
            _refreshState = true;
		    if (_refreshStateCoroutine != null) return;
		    StartCoroutine(_refreshStateCoroutine = RefreshCoroutine());
	    }

	    /// <summary>
	    /// Unlike Activate, this also hides a road again when either end is no longer enabled.
	    /// </summary>
	    public void Refresh()
	    {
		    foreach(Road road in _roads)
		    {
                road.isVisible = road.from.isEnabled && road.to.isEnabled;
		    }

		    ProcessNodes(false);
	    }

	    /// <summary>
	    /// Taps of disabled nodes are dropped. A pending WaitForNodeTap takes priority over any
	    /// movement. During a walk the tap only sets a new walking target, which MoveHero picks up
	    /// at the next node. Otherwise a tap on another node starts a walk, and a tap on the hero's
	    /// own node fires its events, passable ones included.
	    /// </summary>
	    public void TapNode(Node node)
	    {
		    if (!node.isEnabled) return;

		    if (_waitForNodeTap)
		    {
			    _waitForNodeTap = false;
			    tappedNode = node;
			    return;
		    }

		    if (_mapControlsEnabled || _isMoving)
		    {
			    SetWalkingTarget(node, true, true, true);
		    }

            if (!_mapControlsEnabled) return;

		    if (node != hero.node && !_isMoving)
		    {
			    StartCoroutine(MoveHero());
			    return;
		    }

            // activate node
		    if (_walkingTargetIndicator)
		    {
			    Destroy(_walkingTargetIndicator);
			    _walkingTargetIndicator = null;
		    }

		    if (node != null && node.currentEvent != null)
		    {
			    StartCoroutine(FireNode(node, true));
		    }
	    }

        /// <summary>
        /// Example: with start distance 2 (factor 1.0) and finish distance 6 (factor 2.0), a node
        /// at distance 4 gets 1.0 + 2 * 1.0 / 4 = 1.5. Distances below 2 get the before-factor and
        /// distances of 6 or more get 2.0. When start equals finish every distance falls into one
        /// of the two early returns, so the division is never reached with zero.
        /// </summary>
        public float GetNodeDifficulty(Node node)
        {
            if (!node || !node.distance.HasValue)
            {
                return 1.0f;
            }

            if (_difficultyHasConfiguration == null)
            {
                // Set to false before reading, so a configuration that fails to read is not read
                // again.
                _difficultyHasConfiguration = false;
                ReadNodeDifficultyConfiguration();
            }

            if (_difficultyHasConfiguration.Value == false)
            {
                return 1.0f;
            }

            int nodeDistance = node.distance.Value;
            if (nodeDistance < _difficultyStart)
            {
                return _difficultyBeforeFactor;
            }

            if (nodeDistance >= _difficultyFinish)
            {
                return _difficultyFinishFactor;
            }

            return _difficultyStartFactor + (nodeDistance - _difficultyStart) *
                   (_difficultyFinishFactor - _difficultyStartFactor) /
                   (_difficultyFinish - _difficultyStart);
        }

        #endregion

        #region Unity Methods

        protected override void DoAwake()
        {
            base.DoAwake();
			
            animateOpacity = false;
            // Offline players are sent to log in, and notification registration is skipped.
            if (!GlobalSingleton<Player>.current.isOnline)
            {
                LoaderScreen.TryLogin();
                return;
            }

            if (GlobalSingleton<Player>.current.level > 6)
            {
                GlobalSingletonBehaviour<NotificationManager>.current.Register(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound, true);
            }
        }

        protected override void DoDestroy()
        {
            base.DoDestroy();
            GlobalSingleton<PPTextureManager>.current.IncrementBatch();
        }

        /// <summary>
        /// Runs only if node "1_7_1_shop" exists and is enabled. It counts the check, then scans
        /// picked-unit slots 0 to 49. If any picked unit's amount is below its creature's maximum,
        /// it asks the player whether to go there, and a Yes answer taps that node.
        /// </summary>
        private void CheckBattle()
        {
            Node nodeCamp = current.FindNode("1_7_1_shop");
            if (nodeCamp == null || !nodeCamp.isEnabled) return;

            player.totalNodeChecks++;
            bool Bank = false;

            for (int i = 0; i < 50; i++)
            {
                var picked = player.GetPickedUnit(i);
                if (picked == null) continue;

                var creature = CreatureMetadata.Find(picked.name);
                Debug.Log(picked.amount + " <==> " + (creature != null ? creature.GetMaxCreatures() : 0));
                if (creature != null &&
                    picked.amount < creature.GetMaxCreatures())
                {
                    Bank = true;
                }
            }
            
            if (!Bank) return;
            PromptPopup.Create(
                Localization.GetMessage("WorldMap.ForceArmy"),
                1.0f,
                1.0f).onResult = p =>
            {
                if (p.result == PromptPopupResult.Yes)
                {
                    TapNode(nodeCamp);
                }
            };
        }

        protected override IEnumerator Start()
        {
            IEnumerator baseStart = base.Start();
            if (baseStart != null)
            {
                while (baseStart.MoveNext())
                {
                    yield return baseStart.Current;
                }
            }
            
            // Picks a random track from Tables.WorldMapMusic. Random.Range with int bounds
            // excludes the upper bound, so the index stays valid.
            GlobalSingleton<PPSoundManager>.current.PlayMusic(Tables.WorldMapMusic[UnityEngine.Random.Range(0, Tables.WorldMapMusic.Length)], true);

            // The returned loader stays visible until it is hidden later in this method, after
            // assets have loaded.
            Loader loader = Loader.FinishLoading();
            // If the assigned top bars are not in the active hierarchy, a copy is instantiated and
            // used instead.
            if (!topBars.gameObject.activeInHierarchy)
            {
                TopBars tb = Instantiate(topBars);
                tb.name = topBars.name;
                topBars = tb;
            }

            // Controls stay locked until EnableMapControls(true) near the end of this method.
            controlsLocked = true;
            topBars.SetControlsEnabled(false);

            while (!player.isLoaded)
            {
                yield return null;
            }

            // If the hero is not already in the scene, a copy is instantiated and parented under
            // the view.
            if (!hero.gameObject.activeInHierarchy)
            {
                hero = Instantiate(hero);
                hero.transform.SetParent(view.transform, false);
                hero.map = view;
            }
            hero.Configure();

		    script.map = this;
		    view.Start();
            // Order matters. LoadNodes fills the index and finds the start node (a start node must
            // exist, or the next line throws). Roads must be registered before the hero is placed
            // and before distances are computed over them.
            _nodeIndex = new Dictionary<String, Node>();
	        _roads = new List<Road>();
            LoadNodes();
	        _startNode.startEnabled = true;
            ConfigureRoads();
            ConfigureNodes();
            ConfigureHero();
            CalculateNodeDistances();

            IEnumerator configure = OnConfigure();
            if (configure != null)
            {
                while (configure.MoveNext())
                {
                    yield return configure.Current;
                }
            }

            // Each trigger of the matching phase runs only when the player variable it names is
            // true. Its script is started on the script component and awaited before the next
            // trigger runs.
            ScriptTrigger[] triggers = builder.triggers;
		    if (triggers != null && triggers.Length > 0)
		    {
			    JObject vars = player.variables;
			    for (int i = 0; i < triggers.Length; i++)
			    {
				    if (_loading) break;
				    if (triggers[i].type != ScriptTriggerType.Configure || String.IsNullOrEmpty(triggers[i].trigger) || String.IsNullOrEmpty(triggers[i].script)) continue;
				    if (!vars.Bool(triggers[i].trigger)) continue;
				    yield return script.StartCoroutine(triggers[i].script, triggers[i].trigger);
			    }
		    }

            // Roads become visible and nodes activate only after the Configure-phase scripts have
            // finished.
            Activate();

		    triggers = builder.triggers;
		    if (triggers != null && triggers.Length > 0)
		    {
			    JObject vars = player.variables;
			    for (int i = 0; i < triggers.Length; i++)
			    {
				    if (_loading) break;
				    if (triggers[i].type != ScriptTriggerType.Activate || String.IsNullOrEmpty(triggers[i].trigger) || String.IsNullOrEmpty(triggers[i].script)) continue;
				    if (!vars.Bool(triggers[i].trigger)) continue;
				    yield return script.StartCoroutine(triggers[i].script, triggers[i].trigger);
			    }
		    }

            // Bundles are preloaded in reverse array order, and null entries are skipped.
            if (preloadSpriteBundles != null && preloadSpriteBundles.Length > 0)
            {
                for (int i = preloadSpriteBundles.Length - 1; i >= 0; i--)
                {
                    if (preloadSpriteBundles[i] == null) continue;
                    preloadSpriteBundles[i].Preload();
                }
            }

            // After waiting one frame, unused assets are freed, and the loader is hidden only once
            // the texture and sound managers have finished loading.
            yield return null;
            Resources.UnloadUnusedAssets();
            GlobalSingleton<PPTextureManager>.current.UnloadUnusedTextures();
            System.GC.Collect();
            while (GlobalSingleton<PPTextureManager>.current.isLoading || GlobalSingleton<PPSoundManager>.current.isLoading)
            {
                yield return null;
            }

            yield return loader.Hide();
		    
		    animateOpacity = true;
            // The first refresh plays level-ups and node notifications before OnStart and the
            // Start-phase triggers run.
            RefreshState();

            // wait until first refresh completes
            while (_refreshStateCoroutine != null)
            {
                yield return null;
            }
            
            IEnumerator start = OnStart();
            if (start != null)
            {
                while (start.MoveNext())
                {
                    yield return start.Current;
                }
            }

            // Reuses the trigger array read for the Activate phase.
            if (triggers != null && triggers.Length > 0)
		    {
			    JObject vars = player.variables;
			    for (int i = 0; i < triggers.Length; i++)
			    {
				    if (_loading) break;
				    if (triggers[i].type != ScriptTriggerType.Start || String.IsNullOrEmpty(triggers[i].trigger) || String.IsNullOrEmpty(triggers[i].script)) continue;
				    if (!vars.Bool(triggers[i].trigger)) continue;
				    yield return script.StartCoroutine(triggers[i].script, triggers[i].trigger);
			    }
		    }

            if (_loading) yield break;

            // Fires only non-passable auto events at the hero's node. StartCoroutine runs
            // FireEvent up to its first yield, so such an event has already dropped the controls
            // counter to -1. The next line brings it to 0, and the event's own final
            // EnableMapControls(true) unlocks the map.
            StartCoroutine(FireNode(hero.node, false));
            EnableMapControls(true);

            // The army check runs only while the check count is below its cap, the player's level
            // is within the configured maximum, a check was requested, and the last battle was not
            // won. The request flag is then cleared.
            if (player.totalNodeChecks < player.cache.vars.maxNodeChecks &&
                player.level <= player.cache.vars.maxCheckNodeLevel && player.needCheckNode && !player.lastBattleWin)
            {
                player.needCheckNode = false;
                CheckBattle(); 
            }
        }

        protected override void Update()
	    {
		    base.Update();		
	    }

        /// <summary>
        /// The screen counts as idle exactly when map controls are enabled.
        /// </summary>
        protected override bool CheckIdle()
        {
            return mapControlsEnabled;
        }

        #endregion

        #region Protected Methods

        protected void EnableMapControls(bool enable)
        {
            EnableMapControls(enable, false);
        }

        /// <summary>
        /// Calls must be paired. controlsLocked and the top bars change only when the counter
        /// crosses between 0 and 1. With leaveView, the view counter moves too, so mapViewEnabled
        /// can stay true while controls are off.
        /// </summary>
        protected void EnableMapControls(bool enable, bool leaveView)
        {
            _mapControlsEnabledCounter += enable ? 1 : -1;
            if (leaveView)
            {
                _mapViewEnabledCounter += enable ? 1 : -1;
            }

            bool controlsEnabled = _mapControlsEnabledCounter > 0;
            if (_mapControlsEnabled != controlsEnabled)
            {
                _mapControlsEnabled = controlsEnabled;
                controlsLocked = !controlsEnabled;
                topBars.SetControlsEnabled(controlsEnabled);
            }
        }

	    /// <summary>
	    /// Lock and unlock requests from the base screen go through the same counter, so they must
	    /// also be balanced.
	    /// </summary>
	    protected override void LockControls()
	    {
		    EnableMapControls(false);
	    }

	    protected override void UnlockControls()
	    {
		    EnableMapControls(true);
	    }

        /// <summary>
        /// Overridable hooks. Returning null means there is nothing to run, and a non-null
        /// enumerator is stepped by the caller within its own coroutine.
        /// </summary>
        protected virtual IEnumerator OnConfigure()
	    {
		    return null;
	    }

	    protected virtual IEnumerator OnStart()
	    {
		    return null;
	    }

        protected virtual IEnumerator OnAfterFireEvent(NodeEvent nodeEvent)
	    {
		    return null;
	    }

        protected virtual IEnumerator OnAfterNotifyEvents()
        {
            return null;
        }

	    /// <summary>
	    /// Returning non-null stops the walk at this node. MoveHero runs the returned enumerator
	    /// after the hero is idle and before controls come back.
	    /// </summary>
	    protected virtual IEnumerator OnNodeStep(Node node, Node targetNode)
	    {
	        return null;
	    }
        
        #endregion

        #region Internal Logic

        /// <summary>
        /// The outer loop repeats while RefreshState was called again during a pass. Each pass
        /// waits until no popups are open, shows one level-up popup at a time while ShouldLevelUp
        /// stays positive (checking the tutorial after each), and then plays node notifications.
        /// </summary>
        private IEnumerator RefreshCoroutine()
	    {
            while (_refreshState)
            {
                _refreshState = false;
                while (true)
                {
                    while (PopupBase.popupsCount > 0) yield return null;
                    if (player.ShouldLevelUp() > 0)
                    {
                        LevelUpPopup popup = CommonUI.current.MakeLevelUpPopup();
                        while (popup)
                        {
                            yield return null;
                        }

                        var i = CheckTutorial();
                        if (i != null)
                        {
                            while (i.MoveNext()) yield return i.Current;
                        }
                        continue;
                    }
	                break;
                }

                while (PopupBase.popupsCount > 0) yield return null;

                IEnumerator e = ProcessNodeNotifications();
                while (e.MoveNext())
                {
                    yield return e.Current;
                }
            }
            // Clearing this lets the next RefreshState start a new coroutine, and it is what the
            // wait in Start polls.
            _refreshStateCoroutine = null;
	    }

        /// <summary>
        /// Returns the new-creature tutorial once the player is level 2 or above and the
        /// "tutorial2" variable is not yet set. Otherwise it returns null.
        /// </summary>
        private IEnumerator CheckTutorial()
        {
            Player player = GlobalSingleton<Player>.current;
            if (player.level >= 2 && !player.variables.Bool( "tutorial2"))
            {
                return TutorialNewCreatureCoroutine("tutorial2");
            }
            return null;
        }

        /// <summary>
        /// The variable is set first, so the tutorial is marked done even when the player has no
        /// faction or no creature qualifies.
        /// </summary>
        private IEnumerator TutorialNewCreatureCoroutine(string tutorialId)
        {
            player.variables[tutorialId] = true;
            if (GlobalSingleton<Player>.current.currentFaction == null) yield break;
            // Candidates are unlocked creatures of the current faction, with minLevel at most the
            // player's level, that the player does not already have. They are sorted by minLevel,
            // then by factionOrder, and the first one is chosen.
            var creatures = CreatureMetadata.FindFilterSortUnlocked(c =>
                c.faction == GlobalSingleton<Player>.current.currentFaction.faction
                && c.minLevel <= GlobalSingleton<Player>.current.level
                && GlobalSingleton<Player>.current.GetAvaliableUnit(c.className) == null
            , (a, b) => Utilities.IfZero(a.minLevel - b.minLevel, a.factionOrder - b.factionOrder));
            if (creatures.Count == 0)
            {
                yield break;
            }
            CreatureMetadata creature = creatures[0];
            // Example: LeadershipBase 100 with creature leadership 30 gives floor(3.33) = 3 units.
            // The result is never below 1.
            int amount = Mathf.Max( 1, Mathf.FloorToInt( (float)GlobalSingleton<Player>.current.GetAttributeValue(PlayerAttribute.LeadershipBase) / (float) creature.leadership) );
                
            GlobalSingleton<Player>.current.AddUnits(creature, amount);
            GlobalSingleton<Player>.current.AddUnitToSquad(creature);
            GlobalSingleton<Player>.current.Save(false);

            RewardPopup.Create(creature, Localization.GetMessage("WorldMap.JoinNewSquad"), String.Empty);
        }

        /// <summary>
        /// Each notification is removed only after its processing coroutine has finished, and the
        /// emptied array key is then deleted. The player is saved and the map refreshed only if at
        /// least one notification was played.
        /// </summary>
        private IEnumerator ProcessNodeNotifications()
        {
            bool hasUpdate = false;
            foreach (Node node in _nodes)
            {
                 foreach (KeyValuePair<string, NodeEvent> kvp in node.events)
                 {
                     JObject eventData = GlobalSingleton<Player>.current.worldMapData.Object("nodes").Object(node.name).Object("events").Object(kvp.Key);
                     JArray notifications = eventData.Array("notifications");
                     if (notifications != null)
                     {
                         while (notifications.Count > 0)
                         {
                             hasUpdate = true;
                             IEnumerator n = kvp.Value.ProcessNotification(notifications[0]);
                             if (n != null)
                             {
                                 while (n.MoveNext())
                                 {
                                     yield return n.Current;
                                 }
                             }
                             notifications.RemoveAt(0);
                         }
                     }
                     if (eventData != null)
                     {
                         eventData.Remove("notifications");
                     }
                 }
            }

            if (hasUpdate)
            {
                GlobalSingleton<Player>.current.Save(false);
                Refresh();
            }

            IEnumerator eNotify = OnAfterNotifyEvents();
            if (eNotify != null)
            {
                while (eNotify.MoveNext())
                {
                    yield return eNotify.Current;
                }
            }
            yield break;
        }

        /// <summary>
        /// Relies on Unity's overloaded boolean test, which becomes false once the object is
        /// destroyed.
        /// </summary>
        private IEnumerator CheckObject(UnityEngine.Object obj)
        {
            while (obj)
            {
                yield return null;
            }
        }

	    /// <summary>
	    /// Registers each road under both of its end nodes, so every road can be walked in both
	    /// directions. Roads missing an end, roads that loop back to one node, and second roads
	    /// between the same pair are destroyed. Example: if A-&gt;B and then B-&gt;A are both
	    /// present, the first fills A.roads[B] and B.roads[A], and the second finds B.roads[A] held
	    /// by the first and is destroyed.
	    /// </summary>
	    private void ConfigureRoads()
	    {
		    Road[] rs = nodesContainer.GetComponentsInChildren<Road>();
		    foreach(Road r in rs)
		    {
			    if (r.from == null || r.to == null)
			    {
				    Transform p = r.transform.parent;
				    Debug.LogWarning("Empty road " + r.name + " in " + (p ? p.name : "root"));
				    Destroy(r.gameObject);
			    }
			    else if (r.to == r.from)
			    {
				    Debug.LogWarning("Loopback road " + r.name + "(" + r.from.name + ")");
				    Destroy(r.gameObject);
			    }
			    else 
				{
				    Road t;
				    bool f = false;
				    bool g = false;
                    // A road already registered as itself is not written again.
                    if (r.from.roads.TryGetValue(r.to, out t))
				    {
					    if (t != r)
					    {
						    Debug.LogWarning("Duplicate road " + r.name + " from " + r.from.name + " to " + r.to.name);
						    Destroy(r.gameObject);
						    continue;
					    }
				    }
				    else
				    {
					    f = true;
				    }

                    if (r.to.roads.TryGetValue(r.from, out t))
                    {
						if (t != r)
						{
							Debug.LogWarning("Duplicate road " + r.name + " from " + r.to.name + " to " + r.from.name);
							Destroy(r.gameObject);
							continue;
						}
					}
					else
				    {
					    g = true;
				    }
                    
				    if (f)
				    {
					    r.from.roads[r.to] = r;
				    }

					if (g)
				    {
					    r.to.roads[r.from] = r;
				    }

				    Transform t1 = r.transform;
				    Vector3 v = t1.position;
				    // Roads sit at z=110 and nodes at z=100.
				    v.z = 110.0f;
				    t1.position = v;
                    r.scene = this;
                    _roads.Add(r);
                }
		    }
	    }

        /// <summary>
        /// By default GetComponentsInChildren skips inactive objects, so inactive nodes are not
        /// indexed. If several nodes are marked as start, the last one found wins.
        /// </summary>
        private void LoadNodes()
	    {
		    _nodes = nodesContainer.GetComponentsInChildren<Node>();
		    foreach (Node node in _nodes)
		    {
			    _nodeIndex[node.name] = node;
			    Transform t = node.transform;
			    Vector3 pos = t.position;
			    pos.z = 100.0f;
			    t.position = pos;
			    if (node.isStartNode)
			    {
				    _startNode = node;
			    }
		    }
	    }

	    /// <summary>
	    /// Gives each node a reference to this map, routes its button taps to TapNode, and applies
	    /// any saved state stored under the node's name.
	    /// </summary>
	    private void ConfigureNodes()
	    {
            JObject nodes = player.worldMapData.Object("nodes");
            foreach (Node node in _nodes)
		    {
			    node.map = this;
			    if (node.button)
			    {
				    node.button.Tap = OnNodeTap;
			    }
                JObject nodeData = nodes.Object(node.name);
                if (nodeData != null)
                {
                    node.Configure(nodeData);
                }
		    }
	    }
        
	    /// <summary>
	    /// Breadth-first search over all roads from the start node, ignoring isEnabled, so each
	    /// distance is a hop count. Nodes that cannot be reached keep a null distance, and
	    /// GetNodeDifficulty gives them 1.0.
	    /// </summary>
	    private void CalculateNodeDistances()
	    {
		    if (!_startNode) return;
		    Queue<Node> q = new Queue<Node>();
		    _startNode.distance = 0;
		    q.Enqueue(_startNode);
		    while (q.Count > 0)
		    {
			    Node n = q.Dequeue();
			    foreach (KeyValuePair<Node, Road> kvp in n.roads)
			    {
				    if (kvp.Key.distance.HasValue) continue;
					kvp.Key.distance = n.distance.Value + 1;
					q.Enqueue(kvp.Key);
			    }
		    }

            // Runs the same per-node setup as ConfigureNodes again, now with distances assigned.
            JObject nodes = player.worldMapData.Object("nodes");
            foreach (Node node in _nodes)
            {
                node.map = this;
                if (node.button)
                {
                    node.button.Tap = OnNodeTap;
                }
                JObject nodeData = nodes.Object(node.name);
                if (nodeData != null)
                {
                    node.Configure(nodeData);
                }
            }
	    }

        /// <summary>
        /// If any name is empty, any node is missing or unreachable, or the start is farther than
        /// the finish, the configuration stays false. A start equal to the finish is accepted.
        /// </summary>
        private void ReadNodeDifficultyConfiguration()
        {
            PlayerWorldMapDifficulty d = GlobalSingleton<Player>.current.MapDifficulty();

            if (String.IsNullOrEmpty(d.startNode)) return;
            Node startNode = FindNode(d.startNode);
            if (!startNode) return;

            if (String.IsNullOrEmpty(d.finishNode)) return;
            Node finishNode = FindNode(d.finishNode);
            if (!finishNode) return;

            if (!startNode.distance.HasValue || !finishNode.distance.HasValue) return;
            if (startNode.distance > finishNode.distance) return;

            _difficultyBeforeFactor = d.beforeFactor;
            _difficultyStart = startNode.distance.Value;
            _difficultyStartFactor = d.startFactor;
            _difficultyFinish = finishNode.distance.Value;
            _difficultyFinishFactor = d.finishFactor;
            _difficultyHasConfiguration = true;
        }

	    /// <summary>
	    /// An empty or unknown saved "heroNode" puts the hero on the start node with no previous
	    /// node. "heroNodePrev" is read only when the saved node was found.
	    /// </summary>
	    private void ConfigureHero()
	    {
            Node node = null;
            Node nodePrev = null;
            String heroNodeName = player.worldMapData.String("heroNode");
            if (!String.IsNullOrEmpty(heroNodeName))
            {
                node = FindNode(heroNodeName);
            }
            if (node == null)
            {
                node = _startNode;
            }
            else
            {
                heroNodeName = player.worldMapData.String("heroNodePrev");
                if (!String.IsNullOrEmpty(heroNodeName))
                {
                    nodePrev = FindNode(heroNodeName);
                }
            }

            hero.SetNode(node, nodePrev, true);
            hero.position = node.transform.position;
            hero.SetIdle();
	    }

        /// <summary>
        /// Unlike Refresh, this only turns roads on. It activates every node and centres the view
        /// on the hero.
        /// </summary>
        private void Activate()
	    {
		    foreach (Road r in _roads)
		    {
				if (r.from.isEnabled && r.to.isEnabled)
				{
					r.isVisible = true;
				}
		    }

            ProcessNodes(true);
		    view.Focus(hero.position);
	    }

	    /// <summary>
	    /// Tracks the rightmost enabled node. maxX starts at 0, so nodes at negative x never count.
	    /// Example: if the previous limit was 800 and a node at x 1200 becomes enabled, and the
	    /// view limits its visible area, the view moves to that node. On the first pass, when
	    /// _mapXLimit is still 0, the view never moves.
	    /// </summary>
	    private void ProcessNodes(bool initial)
	    {
		    float maxX = 0.0f;
		    Node maxNode = null;
		    for (int i = 0; i < _nodes.Length; i++)
		    {
			    Node node = _nodes[i];
			    if (node.isEnabled)
			    {
				    float p = node.transform.position.x;
				    if (p > maxX)
				    {
					    maxX = p;
					    maxNode = node;
				    }
			    }
			    if (initial)
			    {
				    node.Activate();
			    }
			    else
			    {
				    node.Refresh();
                }
		    }

            view.SetLimit(maxX);
            if (view.limitVisibleArea && _mapXLimit != 0.0f && maxX > _mapXLimit && maxNode != null)
		    {
                view.MoveTo(maxNode.transform.position, false);
            }
		    _mapXLimit = maxX;
	    }

        private void OnHeroMenu(PPButtonBase button)
	    {
		    if (!_mapControlsEnabled) return;
	    }

	    private void OnSettingsMenu(PPButtonBase obj)
	    {
		    if (!_mapControlsEnabled) return;
	    }
        #endregion

        #region Node Control

        private void OnNodeTap(PPButtonBase button)
	    {
            TapNode(button.GetComponent<Node>());
	    }

	    /// <summary>
	    /// Fires the node's auto-activated events one after another (passable ones only when
	    /// openPassable is set). It stops when an event sets stopExecution, when the node's current
	    /// event is the same after firing, or when loading begins. Nothing fires while the hero is
	    /// walking.
	    /// </summary>
	    private IEnumerator FireNode(Node node, bool openPassable)
	    {
		    if (node == null || _isMoving) yield break;
		    NodeEvent ev = node.currentEvent;
		    int count = 0;
		    while (!_loading && ev != null && ev.isAutoActivated && (openPassable || !ev.isPassable))
		    {
			    count++;
			    ev.stopExecution = false;
			    yield return StartCoroutine(FireEvent(ev));
			    if (ev.stopExecution)
				    break;
			    NodeEvent newEv = node.currentEvent;
			    if (newEv == ev) break;
			    ev = newEv;
		    }			
	    }
	    
	    /// <summary>
	    /// Steps the event's enumerator by hand so it can catch the WaitForNodeTap sentinel.
	    /// Controls are re-enabled before gotoNode is tapped, so that tap passes TapNode's controls
	    /// check.
	    /// </summary>
	    private IEnumerator FireEvent(NodeEvent nodeEvent)
	    {
		    EnableMapControls(false);
		    NodeEvent.current = nodeEvent;
		    IEnumerator e = nodeEvent.Fire();
		    if (e != null)
		    {
		        while (e.MoveNext())
		        {
		            object result = e.Current;
		            if (result == WaitForNodeTap)
		            {
		                _waitForNodeTap = true;
		                tappedNode = null;
		                while (_waitForNodeTap)
		                {
		                    yield return null;
		                }
		            }
		            // After a tap arrives, the sentinel is still yielded, and Unity treats it as a
		            // one-frame wait.
		            yield return result;
		        }
		    }
		    // Runs after the event has finished: clears tap state, saves, refreshes the map, runs
		    // the hook, and then re-enables controls.
		    tappedNode = null;
		    NodeEvent.current = null;
            GlobalSingleton<Player>.current.Save(false);
            Refresh();
            IEnumerator eFired = OnAfterFireEvent(nodeEvent);
		    if (eFired != null)
		    {
		        while (eFired.MoveNext())
		        {
		            yield return eFired.Current;
		        }
		    }

            EnableMapControls(true);
		    Node node = gotoNode;
		    gotoNode = null;
            if (node)
            {
                TapNode(node);
            }
	    }

	    /// <summary>
	    /// Breadth-first search from the hero's node that records predecessors in _marks. On
	    /// success _marks is left filled for MoveHero to read and clear. Nodes along the path must
	    /// be enabled, but the target is accepted before its isEnabled check.
	    /// </summary>
	    private bool ConstructPath(Node target)
	    {
		    bool found = false;
		    _marks[hero.node] = null;
		    NodeEvent ev = hero.node.currentEvent;
		    // When the hero has arrived from another node and the current event here blocks, the
		    // search may only leave back through prevNode. It fails if prevNode is disabled.
		    if (ev != null && ev.isBlocking && hero.node != hero.prevNode)
		    {
			    if (!hero.prevNode.isEnabled) return false;
			    _marks[hero.prevNode] = hero.node;
			    if (target == hero.prevNode)
			    {
				    found = true;
			    }
			    else
			    {
				    _queue.Enqueue(hero.prevNode);
			    }
		    }
		    else
		    {
			    _queue.Enqueue(hero.node);
		    }

            while (_queue.Count > 0)
		    {
			    Node n = _queue.Dequeue();
			    foreach(KeyValuePair<Node, Road> kvp in n.roads)
				{
					if (kvp.Key == target)
					{
						_marks[target] = n;
						found = true;
						break;
					}
					if (kvp.Key.isEnabled && !_marks.ContainsKey(kvp.Key))
					{
						_marks[kvp.Key] = n;
						_queue.Enqueue(kvp.Key);
					}
				}
			    if (found) break;
		    }
		    _queue.Clear();

		    if (!found)
		    {
			    _marks.Clear();
			    return false;
		    }

		    return true;
	    }

	    /// <summary>
	    /// The flags are always updated. For the same target, only a missing indicator is created.
	    /// A new target replaces the indicator, which is placed 0.1 nearer in z than the node.
	    /// </summary>
	    private void SetWalkingTarget(Node target, bool show, bool setPrevNode, bool activateEvents)
	    {
		    _walkingSetPrevNode = setPrevNode;
		    _walkingActivateEvents = activateEvents;
		    if (_walkingTarget == target)
		    {
			    if (show && !_walkingTargetIndicator)
			    {
				    Vector3 pos = target.transform.position;
				    pos.z -= 0.1f;
				    if (moveTargetPrototype)
				    {
					    _walkingTargetIndicator = GameObject.Instantiate(moveTargetPrototype, pos, Quaternion.identity) as GameObject;
					    _walkingTargetIndicator.SetActive(true);
				    }
			    }
			    return;
		    }

		    if (_walkingTargetIndicator)
		    {
			    Destroy(_walkingTargetIndicator);
			    _walkingTargetIndicator = null;
		    }

		    _walkingTarget = target;
		    if (show && target)
		    {
			    Vector3 pos = target.transform.position;
			    pos.z -= 0.1f;
			    if (moveTargetPrototype)
			    {
				    _walkingTargetIndicator = GameObject.Instantiate(moveTargetPrototype, pos, Quaternion.identity) as GameObject;
				    _walkingTargetIndicator.SetActive(true);
			    }
		    }
	    }

        /// <summary>
        /// Example with these defaults: a 3-node route gives 1 + 0.2 * (3 - 2) = 1.2, and a 5-node
        /// route gives 1.6, which is capped to 1.4. Routes shorter than 2 nodes keep 1.0.
        /// </summary>
        public int moveSpeedupNodeCount = 2;
        public float moveSpeedupStep = 0.2f;
        public float moveSpeedupMax = 1.4f;

        /// <summary>
        /// The target and flags are copied and _walkingTarget is cleared, so a tap during the walk
        /// shows up as a new target to check at each node.
        /// </summary>
        private IEnumerator MoveHero()
	    {
		    _isMoving = true;
		    Node target = _walkingTarget;
		    bool setPrevNode = _walkingSetPrevNode;
		    bool activateEvents = _walkingActivateEvents;
		    _walkingTarget = null;
		    // On failure controls were never lowered here, so there is nothing to restore except
		    // the indicator.
		    if (!ConstructPath(target))
		    {
				_isMoving = false;
			    if (_walkingTargetIndicator)
			    {
				    Destroy(_walkingTargetIndicator);
				    _walkingTargetIndicator = null;
			    }
			    yield break;
		    }

		    _route.Clear();
		    // Follows predecessors from the target back to the hero's node, so the first step ends
		    // up on top of the stack.
		    for(Node node = target; node != hero.node; node = _marks[node])
		    {
			    _route.Push(node);
		    }
		    _marks.Clear();

		    float distance = 0.0f;

            // Lowers both counters, so the view stays enabled during the walk while controls are
            // off.
            EnableMapControls(false, true);
		    if (hero.node != null)
		    {
			    hero.node.SetHasHero(false);
		    }

		    float timeFactor = (_route.Count < moveSpeedupNodeCount) ? 1 : 1 + moveSpeedupStep*(_route.Count - moveSpeedupNodeCount) ;
		    timeFactor = Mathf.Min(timeFactor, moveSpeedupMax);

            float extraTimeWalking = 1;
		    if (Tables.ExtraWalkingSkin.ContainsKey(hero.skinId))
		    {
		        extraTimeWalking = Tables.ExtraWalkingSkin[hero.skinId];
		    }

		    hero.SetWalking(timeFactor * extraTimeWalking);
		    IEnumerator customEvent = null;
		    while (_route.Count > 0)
		    {
			    Node from = hero.node;
			    Node to = _route.Pop();
                Road road = from.roads[to];
			    // Path points are offsets from road.from's position in both directions, so fromPos
			    // stays road.from even when walking backward.
			    Vector2 fromPos = road.from.transform.position;

                // Walks the baked path forward when the hero is at the road's from-node and
                // backward otherwise. end is one step past the last index in that direction.
                int start = road.from == from ? 0 : road.bakedPath.Length - 1;
                int end = road.from == from ? road.bakedPath.Length : -1;
                int increment = road.from == from ? 1 : -1;
			    int i = start;
				float roadDistance = 0.0f;
			    float segmentLength = 0.0f;
			    // If neither end is on screen, the animation is skipped and the hero jumps to the
			    // next node.
			    bool walk = view.isNodeVisible(from) || view.isNodeVisible(to);

			    while (walk)
			    {
				    // Overshoot past a road's end is carried into the next road by the subtraction
				    // below.
				    distance += hero.speed * Time.deltaTime * timeFactor;

				    bool done = false;
				    bool newSegment = false;
				    // roadDistance is the path length up to point i. Indices advance until that
				    // length covers the distance walked.
				    while (distance > roadDistance)
				    {
					    newSegment = true;
					    i += increment;
					    if (i == end)
					    {
						    done = true;
						    break;
					    }
					    Vector2 v = road.bakedPath[i] - road.bakedPath[i - increment];
					    segmentLength = v.magnitude;
						roadDistance += segmentLength;
				    }

				    if (done)
				    {
					    distance = distance - roadDistance;
					    break;
				    }

				    if (i == start)
				    {
					    yield return null;
					    continue;
				    }

				    if (newSegment)
				    {
					    hero.SetDirection(road.bakedPath[i] - road.bakedPath[i - increment]);
				    }
				    // t is the unwalked fraction of the current segment, measured back from point
				    // i. Example: a segment of length 10 with roadDistance 10 and distance 4 gives
				    // t 0.6, which puts the hero 40% of the way along it.
				    hero.position = fromPos + Vector2.Lerp(road.bakedPath[i], road.bakedPath[i - increment], (roadDistance - distance) / segmentLength);
				    yield return null;
			    }
			    hero.position = to.transform.position;
                // The node just left becomes the previous node only when setPrevNode is set.
                // Otherwise null is passed.
                hero.SetNode(to, setPrevNode ? hero.node : null, false);

			    yield return null;
                // The walk ends early at a node whose hook returns an enumerator, or whose current
                // event blocks or is auto-activated and not passable, even when the target is
                // farther on.
                customEvent = OnNodeStep(to, target);
                if (customEvent != null) break;
                if (to.currentEvent != null && ((!to.currentEvent.isPassable && to.currentEvent.isAutoActivated) || to.currentEvent.isBlocking)) break;

			    // A newer target that can be reached from here replaces the route, flags and
			    // speed. If there is none, or it cannot be reached, the old route continues.
			    target = _walkingTarget;
			    _walkingTarget = null;
			    if (target != null && ConstructPath(target))
			    {
				    setPrevNode = _walkingSetPrevNode;
				    activateEvents = _walkingActivateEvents;

				    _route.Clear();
				    for(Node node = target; node != hero.node; node = _marks[node])
				    {
					    _route.Push(node);
				    }
				    _marks.Clear();
				    distance = 0.0f;
				    timeFactor = (_route.Count < moveSpeedupNodeCount) ? 1 : 1 + moveSpeedupStep*(_route.Count - moveSpeedupNodeCount) ;
				    timeFactor = Mathf.Min(timeFactor, moveSpeedupMax);
				    hero.SetWalking(timeFactor * extraTimeWalking);
			    }
		    }
		    // The position is written into worldMapData only. Saving happens elsewhere, for
		    // example after FireEvent.
		    hero.node.SetHasHero(true);
	        GlobalSingleton<Player>.current.worldMapData["heroNodePrev"] = hero.prevNode.name;
	        GlobalSingleton<Player>.current.worldMapData["heroNode"] = hero.node.name;
		    hero.SetIdle();

		    _isMoving = false;
		    _walkingTarget = null;
		    if (_walkingTargetIndicator)
		    {
			    Destroy(_walkingTargetIndicator);
			    _walkingTargetIndicator = null;
		    }

            if (customEvent != null)
		    {
                while (customEvent.MoveNext()) yield return customEvent.Current;
		    }

		    // Started before controls come back. FireEvent lowers the counter in this same frame,
		    // so controls stay off until the event ends.
		    if (activateEvents)
		    {
			    StartCoroutine(FireNode(hero.node, true));
		    }

            EnableMapControls(true, true);
	    }
        #endregion
    }
}
