/*
 * This side allows one spell per turn unless spells are unlimited. From the second round up to the
 * provider's recovery limit, it regains one rune at the start of each round. For each decision it
 * picks either the AI state or its single input state, following the AI battle button.
 */
using System.Collections;
using System.Collections.Generic;
using BravelandOnline.Core;

namespace BravelandOnline
{
    /// <summary>
    /// The user's side: its stacks wait for the user's taps (or the AI plays them in an auto battle).
    /// </summary>
    public class BattlePlayer : BattlePlayerBase
    {
        private bool _spellsAvailable;
        private BattlePlayerInputState _inputState;

        public override bool isSpecialButtonAvailable
        {
            get { return _spellsAvailable || unlimitedSpells; }
        }

        public override bool hasSpecialButton
        {
            get { return availableSpells != null && availableSpells.Length > 0; }
        }

        public override bool isAiBattleSupported
        {
            get { return true; }
        }

        public override void Configure()
        {
            if (player == null)
            {
                // Falls back to the current player only when none was assigned, and does so before
                // the base setup.
                player = Player.current;
            }

            base.Configure();
        }

        public override IEnumerator StartNewTurn()
        {
            _spellsAvailable = true;

            var round = BattleScene.current.currentRound;
            // With a recovery limit of 4, rounds 2, 3 and 4 each add a rune; round 1 adds none.
            if (round > 1 && round <= spellProvider.GetMaxRuneRecoveryRound())
            {
                AddRunes(1, false, null);
            }

            yield break;
        }

        /// <summary>The effects of the items the player holds.</summary>
        protected override IList<ICreatureStackEffectBuilder> GetCreatureEffects()
        {
            var owner = player as Player;
            if (owner == null)
            {
                // A side led by something other than Player gets no item effects.
                return null;
            }
            var effects = new List<ItemEffect>();
            owner.GetItemEffects(effects);
            return effects.ConvertAll<ICreatureStackEffectBuilder>(e => e);
        }

        public override void ConsumeSpell(Spell spell)
        {
            base.ConsumeSpell(spell);
            // Stays false until the next StartNewTurn.
            _spellsAvailable = false;
        }

        public override BattleStateBase GetDecisionState(BattleScene scene, CreatureStack currentStack, bool requireAi)
        {
            // The AI battle flag is re-read from the button every time a decision is requested.
            scene.SetAiBattle(scene.ui.aiBattleButton.isSelected);

            if (requireAi || scene.aiBattleActivated)
            {
                return AILogicState.instance;
            }

            // Created once and reused for every later input decision.
            return _inputState ?? (_inputState = new BattlePlayerInputState(this));
        }
    }
}
