/*
 * Online PvP battle. Before loading, it records a pending duel with a random id on the current
 * player and waits for the save. Enemy stacks that have an original index get a death effect that
 * counts kills. When the result is configured and the match disconnected without a rank delta, the
 * duel is finished offline through DuelBattleScript using that kill count. Otherwise the pending
 * duel is cleared if it still matches this battle, and any rank and prestige deltas go to
 * BattleResult.
 */
using BravelandOnline.Core;
using RalteNex;
using System.Collections;
using UnityEngine;

namespace BravelandOnline
{
    public class PvpBattleScript : PvpBattleScriptBase
    {
        /// <summary>
        /// Death effect that adds one to the script's kills after the stack dies, unless the script
        /// is gone or the match was already disconnected.
        /// </summary>
        private class PvpKillFeature : CreatureFeatureEffect
        {
            private PvpBattleScript _script;

            public PvpKillFeature(PvpBattleScript script)
            {
                _script = script;
            }

            public override void OnDeath(CreatureStack killer,
                ActionBase action,
                AnimationSequence animationSequence,
                out bool preventAfterDeath,
                out AfterDeathHandler afterDeath)
            {
                preventAfterDeath = false;

                // The boolean test on a Unity object is false once it has been destroyed, so a
                // torn-down script gets no after-death handler.
                if (!_script || _script.configuration.isDisconnected)
                {
                    afterDeath = null;
                    return;
                }

                // Checks again inside the handler, because it runs after OnDeath and the script
                // may have been destroyed by then.
                afterDeath = (CreatureStack target) =>
                {
                    if (_script)
                        _script.kills += 1;
                };
            }
        }

        /// <summary>
        /// Ties this battle to the pending-duel record it saved, so the result code touches only
        /// that record.
        /// </summary>
        private int _randomId;

        protected override IEnumerator RegisterPendingDuel()
        {
            var p = Player.current;

            if (p.pendingDuel == null)
                p.pendingDuel = new PlayerPendingDuel();
            else
                p.pendingDuel.Clear();

            p.pendingDuel.enemyId = configuration.enemyId;
            p.pendingDuel.win = false;
            p.pendingDuel.isOnline = true;
            p.pendingDuel.ignoreRating = true;
            // Unity's integer Random.Range excludes its upper bound, so int.MaxValue itself is
            // never drawn.
            _randomId = p.pendingDuel.randomId = Random.Range(int.MinValue, int.MaxValue);
            p.shouldSave = true;
            // Loading does not go on until the save completes, because OnLoaded runs this
            // enumerator to the end first.
            var save = SaveManager.current.Save(p, true);
            while (!save.IsCompleted)
                yield return null;
        }

        protected override IEnumerator OnConfigureBattleResult()
        {
            var e = base.OnConfigureBattleResult();
            if (e != null)
                while (e.MoveNext())
                    yield return e.Current;

            if (!rankDelta.HasValue && configuration.isDisconnected)
            {
                configuration.battleFinishedOffline = true;
                e = DuelBattleScript.ConfigureBattleResult(configuration.enemyId,
                    _randomId,
                    true,
                    configuration.disconnectRound.Value < configuration.offlineRound,
                    kills);
                while (e.MoveNext())
                    yield return e.Current;
            }
            else
            {
                var p = Player.current;
                // The record is cleared only if it matches this battle's enemy, online flag and
                // random id, so a pending duel written by another battle is left intact.
                if (p.pendingDuel != null &&
                    p.pendingDuel.enemyId == configuration.enemyId &&
                    p.pendingDuel.isOnline &&
                    p.pendingDuel.randomId == _randomId)
                {
                    p.pendingDuel = null;
                }

                if (rankDelta != null)
                {
                    BattleResult.prestigeDelta = prestigeDelta;
                    BattleResult.ratingDelta = rankDelta;
                    BattleResult.battleEndPopupPrototype =
                        Resources.Load<BattleEndPopup>("Prefabs/BattleEndDuelPopup");
                    BattleResult.isPvpBattle = true;
                }
            }
        }

        public override void InitializeCreatureStack(CreatureStack stack)
        {
            base.InitializeCreatureStack(stack);

            // Only enemy-side stacks with an original index can add to the kill count.
            if (stack.player.side != PlayerSide.Enemy || !stack.originalIndex.HasValue)
                return;

            stack.AddEffectToList(new PvpKillFeature(this));
        }
    }
}
