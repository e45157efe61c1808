/*
 * Base flow for networked duels over a WebSocketConnection. OnLoaded registers the pending duel
 * before base loading. OnStart launches the message scanner and the ping loop. OnShow sends
 * "ready", plays the league intro, waits up to 15 s in total for the peer to be ready, then starts
 * the greetings. Every received event resets both ping timers. If 65 s pass with no event, the
 * battle reports a local disconnect.
 */
using RalteNex;
using System.Collections;
using LitJson;
using UnityEngine;

namespace BravelandOnline
{
	public abstract class PvpBattleScriptBase : DuelBattleScriptBase
	{
		public bool useWinCountFactor = true;
		public float goldFactor = 1f;
		public float xpFactor = 1f;
		/// <summary>
		/// Both values are in seconds of unscaled time.
		/// </summary>
		private const float PingInterval = 10f;
		private const float PingTimeout = 65f;
		public int? rankDelta;
		public int? prestigeDelta;
		public PvpBattleConfiguration configuration;
		public WebSocketConnection connection;
		private bool _isReady;
		/// <summary>
		/// Shared by ScanMessages, which zeroes these on every non-close event, and Ping, which
		/// advances them each frame.
		/// </summary>
		private float _pingInterval;
		private float _pingTimeout;

		/// <summary>
		/// Together with CalculateMedals, a win always awards all 5 medals.
		/// </summary>
		public override int maxAmountMedals
		{
			get { return 5; }
		}

		public int kills { get; protected set; }

		protected override IEnumerator OnLoaded()
		{
			var e = RegisterPendingDuel();
			if (e != null)
				while (e.MoveNext())
					yield return e.Current;

			SingletonBehaviour<BattleScene>.current.showEncountered = false;

			e = base.OnLoaded();
			if (e != null)
				while (e.MoveNext())
					yield return e.Current;
		}

		protected virtual IEnumerator RegisterPendingDuel()
		{
			return null;
		}

		public override IEnumerator OnBeforeRoundLoop()
		{
			// Writes a "round" entry with a snapshot of the battle state, only when a log exists
			// and configuration.logState is set.
			if (SingletonBehaviour<BattleScene>.current.log != null &&
			    configuration.logState)
			{
				var s = new JObject();
				SingletonBehaviour<BattleScene>.current.FillStateLog(s);
				var entry = new JObject(2);
				entry.Add("t", "round");
				entry.Add("s", s);
				SingletonBehaviour<BattleScene>.current.log.Log(entry);
			}

			return null;
		}

		protected override IEnumerator OnStart()
		{
			StartCoroutine(ScanMessages());
			StartCoroutine(Ping());

			return null;
		}

		protected override int CalculateMedals(bool win)
		{
			if (win)
				return maxAmountMedals;
			return base.CalculateMedals(win);
		}

		protected virtual Component CreateIntroAnimation()
		{
			var leagueAnimation = Instantiate(SingletonBehaviour<BattleScene>.current.leagueAnimationPrototype);
			leagueAnimation.transform.position = new Vector3(0f, 0f, 5f);
			leagueAnimation.league = configuration.arenaLeague;
			return leagueAnimation;
		}
		
		protected override IEnumerator OnShow()
		{
			var e = base.OnShow();
			if (e != null)
				while (e.MoveNext())
					yield return e.Current;

			var readyMessage = new JObject(1);
			readyMessage.Add("c", "ready");
			connection.Send(readyMessage, WebSocketConnection.MainQueue);

			// t counts unscaled seconds from the start of the intro. The 15 s budget therefore
			// includes the animation: an intro of 4 s leaves at most 11 s of waiting.
			var t = 0f;
			var leagueAnimation = CreateIntroAnimation();
			while (leagueAnimation)
			{
				t += Time.unscaledDeltaTime;
				yield return null;
			}

			// A close event also sets _isReady, so a lost connection ends this wait early.
			if (t < 15f && !_isReady)
			{
				string message = SingletonBehaviour<BattleScene>.current.isRaidbossBattle ? Localization.GetMessage("PvpBattleScriptBase.WaitAlly") : Localization.GetMessage("PvpBattleScript.WaitOpponent");
				var loader = LoadingPopup.Create(message, 2f, 1f);
				while (t < 15f && !_isReady)
				{
					yield return null;
					t += Time.unscaledDeltaTime;
				}
				loader.Close();
			}

			StartCoroutine(GreetCoroutine());
		}

		private IEnumerator GreetCoroutine()
		{
			CreatureFaction? prev = null;

			// Greetings run in order: CPU side, then duel side, then user. The user gets the CPU
			// side's faction only if the CPU side actually spoke, so the user doesn't repeat the
			// same intro.
			var p = SingletonBehaviour<BattleScene>.current.cpuPlayer as PvpBattlePlayerBase;
			if (p)
				if (p.Greet(null))
				{
					prev = p.player.faction;
					yield return new WaitForSecondsRealtime(2.0f);
				}

			p = SingletonBehaviour<BattleScene>.current.duelPlayer as PvpBattlePlayerBase;
			if (p)
				if (p.Greet(null))
					yield return new WaitForSecondsRealtime(1.0f);

			p = SingletonBehaviour<BattleScene>.current.userPlayer as PvpBattlePlayerBase;
			if (p)
				p.Greet(prev);
		}

		protected void OnDestroy()
		{
			
		}

		private IEnumerator ScanMessages()
		{
			while (true)
			{
				yield return connection;

				WebSocketEvent e;
				while (connection.GetEvent(out e))
				{
					if (e.type == WebSocketEventType.Close)
					{
						configuration.ReportDisconnect(PvpBattleOfflineMode.LocalDisconnect);
						// Leaves only the inner drain loop. The outer loop keeps polling.
						break;
					}

					_pingInterval = 0f;
					_pingTimeout = 0f;
					// Only the first "ready" message is consumed here. Every later event goes to
					// configuration.ProcessMessage.
					if (!_isReady && CheckReady(ref e))
						continue;

					configuration.ProcessMessage(ref e);
				}
			}
		}

		private IEnumerator Ping()
		{
			while (true)
			{
				_pingInterval += Time.unscaledDeltaTime;
				_pingTimeout += Time.unscaledDeltaTime;

				// After the timeout the coroutine reports the disconnect, closes the connection
				// and stops pinging.
				if (_pingTimeout >= PingTimeout)
				{
					configuration.ReportDisconnect(PvpBattleOfflineMode.LocalDisconnect);
					connection.Disconnect();
					yield break;
				}

				// A ping goes out after 10 s without any received event, and again every 10 s
				// while the silence lasts.
				if (_pingInterval >= PingInterval)
				{
					_pingInterval = 0f;
					connection.Ping();
				}

				yield return null;
			}
		}

		/// <summary>
		/// Returns true only for the "ready" message, which is then consumed. A close marks the
		/// peer ready but still lets the event be processed.
		/// </summary>
		private bool CheckReady(ref WebSocketEvent e)
		{
			if (e.type == WebSocketEventType.Message && e.jsonValue.String("c") == "ready")
			{
				_isReady = true;
				return true;
			}

			if (e.type == WebSocketEventType.Close)
			{
				_isReady = true;
				return false;
			}

			return false;
		}
	}
}
