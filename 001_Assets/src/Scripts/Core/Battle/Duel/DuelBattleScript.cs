/*
 * Coroutine that reports a finished duel to the server and applies the answer. It waits for the
 * request. On success it clears the pending duel only if both enemyId and randomId match, then
 * stores the returned rating (keeping the old one if absent) and saves the cache. When the answer
 * carries ratingDelta, it also fills the rating and prestige deltas and switches to the duel end
 * popup.
 */
using System.Collections;
using BravelandOnline.Battle;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
	public static class DuelBattleScript
	{
		public static IEnumerator ConfigureBattleResult(int enemyId, int randomId, bool isOnline, bool ignoreRating, int kills)
		{
			var data = new RemoteEndDuelData
			{
				enemyId = enemyId,
				win = BattleResult.win,
				isOnline = isOnline,
				ignoreRating = ignoreRating,
				kills = kills,
			};

			var scene = BattleScene.current;
			if (scene && scene.cpuPlayer)
			{
				var total = BattleConfiguration.CalcFullLeadership(scene.cpuPlayer.totalArmy);
				// A zero total leaves enemyLossFactor unset instead of dividing by zero. Otherwise
				// it is the share of the CPU army's leadership that died.
				if (total > 0f)
					data.enemyLossFactor = BattleConfiguration.CalcDeadLeadership(scene.cpuPlayer.totalArmy) / total;
			}

			using (var r = Remote.current.EndDuel(data))
			{
				while (r.status == RemoteRequestStatus.Working)
					yield return null;

				if (r.status != RemoteRequestStatus.Success)
					yield break;

				var p = Player.current;
				if (p.pendingDuel != null && p.pendingDuel.enemyId == enemyId && p.pendingDuel.randomId == randomId)
					p.pendingDuel = null;
				p.cache.rating = r.result.Int("rating", p.cache.rating);
				SaveManager.current.SaveCache(p);

				if (r.result.Value("ratingDelta") != null)
				{
					BattleResult.ratingDelta = r.result.Int("ratingDelta");
					BattleResult.prestigeDelta = r.result.Int("prestigeDelta");
					BattleResult.battleEndPopupPrototype = Resources.Load<BattleEndPopup>("Prefabs/BattleEndDuelPopup");
					BattleResult.isPvpBattle = true;
				}
			}
		}
	}
}
