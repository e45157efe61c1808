/*
 * The local side of an online PvP battle. It sends chat and each human decision over the
 * websocket. It gives the battle either the AI state or a user state that enforces the turn timer
 * and auto-surrender. At battle end it asks the server to check the result and waits for a
 * "result" message; its filter turns that message into the rating plus rank and prestige deltas.
 * No result within both timeouts counts as a local disconnect.
 */
using System.Collections;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class PvpLocalBattlePlayer : PvpBattlePlayerBase, IWebSocketEventFilter
	{
		public const string ChatPopupPath = "Prefabs/PvpChatPopup";

		protected AILogicState _aiState;
		protected WebSocketConnection _connection;

		private UserState _userState;
		private bool _hasResult;

		public override bool isAiBattleSupported
		{
			get { return true; }
		}

		/// <summary>
		/// Returns itself as the websocket event filter. Until this runs, _connection is null and
		/// every send is dropped.
		/// </summary>
		public IWebSocketEventFilter Setup(PvpBattleConfiguration config, int index, IPlayerProvider player, WebSocketConnection connection, AILogicState ai)
		{
			Setup(index, config, player);
			_connection = connection;
			_aiState = ai;
			return this;
		}

		public override void InitializeHero(BattleHeroSpot spot)
		{
			base.InitializeHero(spot);

			// The hero spot's button opens the chat phrase picker.
			var button = spot ? spot.GetComponentInChildren<PPButtonBase>() : null;
			if (button)
				button.Tap = b => OpenChat();
		}

		public PvpChatPopup OpenChat()
		{
			var popup = (PvpChatPopup)Popup.Spawn(Resources.Load<PvpChatPopup>(ChatPopupPath));
			popup.onPick = i => SendChat(i);
			return popup;
		}

		public void SendChat(int index)
		{
			if (_hero)
				_hero.Say(PvpRemoteBattlePlayer.GetChatMessageKey(index), false);
			// The hero speaks locally at once, while the remote side receives only the phrase
			// index on the chat queue.
			Send(new JObject(2) { { "c", "chat" }, { "i", index } }, WebSocketConnection.ChatQueue);
		}

		public void SendChat(string text)
		{
			if (_hero)
				_hero.SayText(text, false);
			Send(new JObject(2) { { "c", "chat" }, { "t", text } }, WebSocketConnection.ChatQueue);
		}

		private void Send(JObject message, int queue)
		{
			// Messages are dropped silently when there is no active connection.
			if (_connection != null && _connection.isActive)
				_connection.Send(message, queue);
		}

		public override BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
		{
			if (requireAi)
				return _aiState;

			return _userState ?? (_userState = new UserState(this));
		}

		public override IEnumerator OnBeforeProcessDecision(BattleScene scene, BattleStateBase state, ref BattleDecision decision)
		{
			// Leaving or cancelling records a local surrender first.
			if (decision.type == BattleDecisionType.Exit || decision.type == BattleDecisionType.CancelBattle)
				config.ReportDisconnect(PvpBattleOfflineMode.LocalSurrender);

			// Decisions from the AI state and empty decisions are not sent.
			if (state == _aiState || decision.type == BattleDecisionType.None)
				return null;

			// Each decision is sent with the round and action number, and decision.WriteJson adds
			// its own fields to this object.
			var message = new JObject(5) { { "c", "d" }, { "r", scene.currentRound }, { "n", scene.actionNumber } };
			decision.WriteJson(message);
			Send(message, WebSocketConnection.MainQueue);
			return null;
		}

		public override IEnumerator OnBeforeWin(BattleScene scene, BattlePlayerBase winner, BattleWinMode mode)
		{
			scene.battleSceneTimer.StopTick();

			if (_connection == null || !_connection.isActive || config.isDisconnected)
				yield break;

			Send(new JObject(3)
			{
				{ "c", "check" },
				{ "win", winner && winner.side != PlayerSide.Enemy },
				{ "mode", (int)mode }
			}, WebSocketConnection.MainQueue);

			// It first waits up to primaryCheckTimeout in unscaled time, then under a loading
			// popup up to secondaryCheckTimeout. Losing the connection ends either wait early.
			var t = 0f;
			while (!_hasResult && t < config.primaryCheckTimeout && _connection.isActive)
			{
				yield return null;
				t += Time.unscaledDeltaTime;
			}

			if (_hasResult || !_connection.isActive)
				yield break;

			var loader = LoadingPopup.Create(Localization.GetMessage("Common.Loading"));
			t = 0f;
			while (!_hasResult && t < config.secondaryCheckTimeout && _connection.isActive)
			{
				yield return null;
				t += Time.unscaledDeltaTime;
			}
			loader.Close();

			// A missing result at this point, including a connection lost during the second wait,
			// counts as a local disconnect.
			if (!_hasResult)
				config.ReportDisconnect(PvpBattleOfflineMode.LocalDisconnect);
		}

		public bool Filter(ref WebSocketEvent e, WebSocketConnection connection)
		{
			// Only "result" messages are consumed; all other events return false.
			if (e.type != WebSocketEventType.Message || e.jsonValue.String("c") != "result")
				return false;

			_hasResult = true;
			// The rating falls back to the cached value when absent and is saved at once.
			Player.current.cache.rating = e.jsonValue.Int("rating", Player.current.cache.rating);
			SaveManager.current.SaveCache(Player.current);
			if (config.script)
			{
				config.script.rankDelta = e.jsonValue.Int("rankDelta");
				config.script.prestigeDelta = e.jsonValue.Int("prestigeDelta");
			}
			return true;
		}

		/// <summary>
		/// Turn state for the human player. It waits out any offline popup, restarts the timer for
		/// a new creature, then steps either the AI or the input logic until a decision exists.
		/// </summary>
		private class UserState : BattleStateBase
		{
			private readonly PvpLocalBattlePlayer _player;
			private readonly BattlePlayerInputState _input;

			public UserState(PvpLocalBattlePlayer player)
			{
				_player = player;
				_input = new BattlePlayerInputState(player);
			}

			public override IEnumerator Logic(bool newCreature)
			{
				yield return Utilities.WaitForPopup(_player.config.ShowOfflinePopup());

				var timer = scene.battleSceneTimer;
				if (newCreature)
				{
					timer.StopTick();
					timer.Tick();
				}

				if (_player.config.autoSurrender)
				{
					scene.SetDecision(BattleDecision.Lose);
					yield break;
				}

				BattleStateBase state = scene.aiBattleActivated ? (BattleStateBase)AILogicState.instance : _input;
				state.scene = scene;
				var logic = state.Logic(newCreature);
				// The inner logic is stepped by hand so the timer can be checked between steps. On
				// timeout, the turn becomes Defend and defenseCount grows.
				while (scene.decision.type == BattleDecisionType.None && logic.MoveNext())
				{
					if (timer.isOver)
					{
						scene.SetDecision(BattleDecision.Defend);
						timer.defenseCount++;
						break;
					}
					yield return logic.Current;
				}

				// If the inner logic ended without a decision, the timer keeps ticking.
				if (scene.decision.type != BattleDecisionType.None)
					timer.StopTick();
			}
		}
	}
}
