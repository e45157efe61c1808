/*
 * The opponent's side of an online PvP battle, fed by websocket messages. Its filter queues
 * incoming decisions, shows chat as hero speech, and records "leave" as a remote disconnect while
 * switching the online lamp off. Its decision state polls each frame for the next queued decision.
 * It hands the turn to the AI state once the opponent is offline.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class PvpRemoteBattlePlayer : PvpBattlePlayerBase, IWebSocketEventFilter
	{
		protected AILogicState _aiState;
		protected WebSocketConnection _connection;

		private readonly Queue<BattleDecision> _decisions = new Queue<BattleDecision>();
		private RemoteState _remoteState;

		public int id { get; private set; }

		public IWebSocketEventFilter Setup(PvpBattleConfiguration config, int index, IPlayerProvider player, int id, WebSocketConnection connection, AILogicState ai)
		{
			Setup(index, config, player);
			this.id = id;
			_connection = connection;
			_aiState = ai;
			return this;
		}

		public bool isOffline
		{
			// Offline when the whole battle is disconnected or a remote disconnect or surrender
			// flag is set.
			get { return config.isDisconnected || (config.offlineModes & (PvpBattleOfflineMode.RemoteDisconnect | PvpBattleOfflineMode.RemoteSurrender)) != 0; }
		}

		public static string GetChatMessageKey(int index)
		{
			// An out-of-range index gives a null key. Otherwise leading '!' and '#' are stripped
			// from the phrase to build the localization key.
			if (index < 0 || index >= PvpBattleConfiguration.ChatMessages.Length)
				return null;
			return "BattlePhrases." + PvpBattleConfiguration.ChatMessages[index].TrimStart('!', '#') + ".Text";
		}

		public bool Filter(ref WebSocketEvent e, WebSocketConnection connection)
		{
			if (e.type != WebSocketEventType.Message || e.jsonValue == null)
				return false;

			var message = e.jsonValue;
			switch (message.String("c"))
			{
				case "d":
					_decisions.Enqueue(BattleDecision.ReadJson(message.Object()));
					return true;
				case "chat":
					if (_hero)
					{
						// Free text takes priority over a phrase index. A missing index reads as
						// -1, giving a null key.
						var text = message.String("t");
						if (text != null)
							_hero.SayText(text, false);
						else
							_hero.Say(GetChatMessageKey(message.Int("i", -1)), false);
					}
					return true;
				case "leave":
					config.ReportDisconnect(PvpBattleOfflineMode.RemoteDisconnect);
					if (BattleScene.current.ui.duelOnlineStatus)
						BattleScene.current.ui.duelOnlineStatus.Play("lamp_off");
					return true;
			}
			return false;
		}

		public override BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
		{
			if (requireAi)
				return _aiState;
			return _remoteState ?? (_remoteState = new RemoteState(this));
		}

		private class RemoteState : BattleStateBase
		{
			private readonly PvpRemoteBattlePlayer _player;

			public RemoteState(PvpRemoteBattlePlayer player)
			{
				_player = player;
			}

			public override IEnumerator Logic(bool newCreature)
			{
				var timer = scene.battleSceneTimer;
				if (newCreature)
				{
					timer.StopTick();
					timer.Tick();
				}

				for (;;)
				{
					// Each pass first waits for any offline popup to close.
					yield return Utilities.WaitForPopup(_player.config.ShowOfflinePopup());

					if (_player._decisions.Count > 0)
					{
						var decision = _player._decisions.Dequeue();
						// An exit or cancel from the opponent marks a remote surrender. If this
						// player's side is Ally, the decision is dropped and polling continues;
						// otherwise it is applied.
						if (decision.type == BattleDecisionType.Exit || decision.type == BattleDecisionType.CancelBattle)
						{
							_player.config.ReportDisconnect(PvpBattleOfflineMode.RemoteSurrender);
							if (_player.side == PlayerSide.Ally)
								continue;
						}
						scene.SetDecision(decision);
						break;
					}

					// With no queued decision and the opponent offline, the AI plays this turn.
					if (_player.isOffline)
					{
						var ai = _player._aiState;
						ai.scene = scene;
						var logic = ai.Logic(newCreature);
						while (scene.decision.type == BattleDecisionType.None && logic.MoveNext())
							yield return logic.Current;
						break;
					}

					// Otherwise it checks again next frame.
					yield return null;
				}

				timer.StopTick();
			}
		}
	}
}
