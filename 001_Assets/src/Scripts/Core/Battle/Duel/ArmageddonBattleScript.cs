/*
 * Once a fight drags on, this script deals rising damage at round start to each stack that is not
 * dead. After roundsBeforeCheck rounds, armageddon starts once, either when the living creature
 * total has not dropped for roundsWithoutDecrease rounds or when the round reaches
 * roundsBeforeForced. From then on it hits every period rounds, starting with the start round
 * itself.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
	public class ArmageddonBattleScript : BattleSceneScript
	{
		public int level;
		public int roundsBeforeCheck = 10;
		public int roundsWithoutDecrease = 3;
		public int roundsBeforeForced = 20;
		public int period = 1;
		public int levelIncrement = 1;
		public int levelIncrementRounds = 1;

		private int _lastCount = -1;
		private int _roundsWithoutDecrease;
		private int? _startRound;

		protected override IEnumerator OnStartRound()
		{
			var scene = SingletonBehaviour<BattleScene>.current;
			var round = scene.currentRound;

			var count = 0;
			for (int i = 0; i < scene.aliveCreatures.Count; i++)
				count += scene.aliveCreatures[i].count;
			// A _lastCount of -1 marks the first round, which never extends the streak.
			_roundsWithoutDecrease = _lastCount >= 0 && count >= _lastCount ? _roundsWithoutDecrease + 1 : 0;
			_lastCount = count;

			if (!_startRound.HasValue && round > roundsBeforeCheck &&
			    (_roundsWithoutDecrease >= roundsWithoutDecrease || round >= roundsBeforeForced))
			{
				_startRound = round;
				scene.battleSceneTimer.armageddonMode = true;
			}

			if (!_startRound.HasValue || (round - _startRound.Value) % Mathf.Max(1, period) != 0)
				yield break;

			// Example: level 2, levelIncrement 1, levelIncrementRounds 2, six rounds after start
			// gives 2 + 1*(6/2) = 5 per creature. The result is never below 1.
			var damage = Mathf.Max(1, level + levelIncrement * ((round - _startRound.Value) / Mathf.Max(1, levelIncrementRounds)));
			var animation = AnimationSequence.Acquire();
			var stacks = scene.aliveCreatures.ToArray();
			for (int i = 0; i < stacks.Length; i++)
			{
				if (!stacks[i].isDead)
					stacks[i].TakeRawDamage(null, null, damage * stacks[i].count, true, true, animation, null);
			}
			yield return Utilities.WaitForAnimationAndRelease(animation);
		}
	}
}
