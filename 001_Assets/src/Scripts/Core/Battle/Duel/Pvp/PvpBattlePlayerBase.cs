/*
 * Shared player-side logic for PvP duels. Setup stores the side's index, configuration and player.
 * Configure loads runes and spells from the spell provider. On each player change the turn timer
 * and turn icons are animated. From round 2 up to the provider's recovery-round limit, each new
 * turn grants one rune. The special (spell) button allows one cast per turn: StartNewTurn opens it
 * through _spellsAvailable, and ConsumeSpell or SkipSpell closes it.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;
using LitJson;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public abstract class PvpBattlePlayerBase : BattlePlayerBase
	{
		public PvpBattleConfiguration config { get; private set; }
		public int index { get; private set; }
		public int startRunes;

		/// <summary>
		/// Starts false, so the special button stays unavailable until the first StartNewTurn.
		/// </summary>
		private bool _spellsAvailable;

		public override bool isSpecialButtonAvailable
		{
			get { return _spellsAvailable; }
		}

		public override bool hasSpecialButton
		{
			get { return true; }
		}

		/// <summary>
		/// Greet reads player.faction, so a subclass must call Setup before any greeting runs.
		/// </summary>
		protected void Setup(int index, PvpBattleConfiguration config, IPlayerProvider player)
		{
			this.index = index;
			this.config = config;
			this.player = player;
		}

		/// <summary>
		/// Returns whether a line was said. When the earlier speaker had the same faction, the
		/// Unknown intro key is used instead so the same line isn't repeated. If that shared
		/// faction is already Unknown, nothing is said and false is returned.
		/// </summary>
		public virtual bool Greet(CreatureFaction? previousFaction)
		{
			if (!_hero)
				return false;

			var faction = player.faction;
			if (previousFaction.HasValue && faction == previousFaction.Value)
			{
				if (previousFaction.Value == CreatureFaction.Unknown)
					return false;
				faction = CreatureFaction.Unknown;
			}

			_hero.Say("Factions." + faction + ".ChatIntro", false);
			return true;
		}

		public override void Configure()
		{
			SingletonBehaviour<BattleScene>.current.battleSceneTimer.playerTurn.opacityController.opacity = 1f;

			if (spellProvider != null)
			{
				maxRunes = spellProvider.GetMaxRunes();
				// Clamps the provider's runes into [0, maxRunes]. For example, with a max of 5, a
				// stored 7 becomes 5 and -2 becomes 0.
				runes = Mathf.Max(0, Mathf.Min(maxRunes, spellProvider.runes));
				// Keeps the clamped count the side starts the battle with.
				startRunes = runes;
			}

			startDiamonds = Player.current.diamonds;

			InstantiateSpells(spellProvider, this, out availableSpells);
		}

		public override IEnumerator OnPlayerChange(BattlePlayerBase currentPlayerSide)
		{
			var sceneTimer = SingletonBehaviour<BattleScene>.current.battleSceneTimer.transform;

			// Collapses the timer to zero scale so the loop below can grow it back in.
			sceneTimer.localScale =
				new Vector3(0f, 0f, sceneTimer.localScale.z);

			var scale = 0f;
			var time = 0f;

			SingletonBehaviour<BattleScene>.current.battleSceneTimer.charSize.characterSize = 10f;
			SingletonBehaviour<BattleScene>.current.battleSceneTimer.timerLabel.text = string.Empty;

			if (SingletonBehaviour<BattleScene>.current.battleSceneTimer.refreshIcon.opacity == 1f)
				SingletonBehaviour<BattleScene>.current.battleSceneTimer.refreshIcon.opacity = 0f;

			if (side == PlayerSide.User)
			{

				SingletonBehaviour<BattleScene>.current.playerParticleAnim =
					Instantiate(SingletonBehaviour<BattleScene>.current.playerParticle,
						SingletonBehaviour<BattleScene>.current.battleSceneTimer.playerTurn.transform);

				SingletonBehaviour<BattleScene>.current.playerParticleAnim.transform.localPosition =
					new Vector3(-1f, 1f, -1f);

				SingletonBehaviour<BattleScene>.current.battleSceneTimer.enemyTurnIcon.opacity = 0f;
				SingletonBehaviour<BattleScene>.current.battleSceneTimer.playerTurnIcon.opacity = 1f;
				SingletonBehaviour<BattleScene>.current.playerParticleAnim.Play();
			}
			else
			{
				if (SingletonBehaviour<BattleScene>.current.playerParticleAnim)
					SingletonBehaviour<BattleScene>.current.playerParticleAnim.Stop();

				SingletonBehaviour<BattleScene>.current.battleSceneTimer.playerTurnIcon.opacity = 0f;
				SingletonBehaviour<BattleScene>.current.battleSceneTimer.enemyTurnIcon.opacity = 1f;
			}

			// Grows the timer over about 0.43 s on an easeOutExpo curve. The scale is computed
			// after each yield, so the first frame shows 0. The final assignment forces exactly 1,
			// because the loop may stop short of it.
			while (time < 0.43)
			{
				sceneTimer.localScale =
					new Vector3(scale, scale, sceneTimer.localScale.z);

				yield return null;

				scale = Easings.easeOutExpo(0f, 1f, time);
				time += Time.deltaTime;
			}

			sceneTimer.localScale = new Vector3(1f, 1f, sceneTimer.localScale.z);
		}

		public override IEnumerator StartNewTurn()
		{
			base.StartNewTurn();

			_spellsAvailable = true;

			// Recovery covers rounds 2 through GetMaxRuneRecoveryRound inclusive. With a limit of
			// 4, rounds 2, 3 and 4 each add one rune, three in total.
			if (SingletonBehaviour<BattleScene>.current.currentRound > 1 &&
			    SingletonBehaviour<BattleScene>.current.currentRound <=
			    spellProvider.GetMaxRuneRecoveryRound())
			{
				var anim = AnimationSequence.Acquire();
				AddRunes(1, false, anim);
				// Holds the turn until the rune animation finishes, then hands the acquired
				// sequence back with Release.
				while (!anim.CheckFinished())
					yield return null;
				anim.Release();
			}
		}

		public override void Initialize(SpellsButton specialButton)
		{
			// Null slots in availableSpells are skipped. Each remaining spell is bound to this
			// player before its Initialize call.
			if (availableSpells != null)
				for (var i = 0; i < availableSpells.Length; ++i)
					if (availableSpells[i])
					{
						availableSpells[i].SetPlayer(this);
						availableSpells[i].Initialize();
					}
		}

		/// <summary>
		/// Returns the first spell whose className matches, or null when there is none or the array
		/// is null.
		/// </summary>
		public override Spell FindSpell(string name)
		{
			if (availableSpells == null)
				return null;

			for (var i = 0; i < availableSpells.Length; ++i)
				if (availableSpells[i] && availableSpells[i].className == name)
					return availableSpells[i];

			return null;
		}

		public override void ConsumeSpell(Spell spell)
		{
			// The local count is floored at 0. For example, 2 runes minus a cost of 3 leaves 0.
			runes = Mathf.Max(0, runes - spell.runeCost);
			_spellsAvailable = false;

			// Only the user's side also charges Player.current and saves locally.
			if (side == PlayerSide.User)
			{
				Player.current.SpendRunes(spell.runeCost);
				LocalSave();
			}
		}

		/// <summary>
		/// Closes the spell window for this turn without spending runes.
		/// </summary>
		public void SkipSpell()
		{
			_spellsAvailable = false;
		}
	}
}
