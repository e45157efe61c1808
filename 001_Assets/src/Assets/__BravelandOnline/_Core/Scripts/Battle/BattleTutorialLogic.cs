/*
 * Teaches spell casting in several stages. The coroutine first checks that the assigned spell is
 * among the user's available spells and that some tile can be targeted. It then steers the player
 * through opening the spells popup, picking that spell and casting it on a tile. Three nested
 * BattleTutorialState classes do the steering: they set decision.cancel on unwanted choices and
 * set done when the wanted phase arrives. Message keys end with a suffix chosen from the current
 * player's faction. If the spell, a target or a BattlePlayer user is missing, the lesson ends
 * before any message is shown.
 */
using System.Collections;
using System.Collections.Generic;

using RalteNex;

using UnityEngine;

namespace BravelandOnline
{
    public class SpellTutorial : BattleTutorialLogic
    {
        /// <summary>
        /// Spell names by faction; SpellPirates and SpellKnights hold the same name.
        /// </summary>
        public const string SpellWizard = "Ice.Shard";
        public const string SpellPirates = "Courage.Cannon";
        public const string SpellKnights = "Courage.Cannon";

        public Spell spell;
        public FieldTile target;

        public override IEnumerator<BattleTutorialState> Logic()
        {
            if (spell == null)
            {
                yield break;
            }

            // The assigned spell is matched by name and then replaced with the user's own
            // instance, so later rune cost, state and target checks use that instance.
            var found = false;
            var spells = scene.userPlayer.GetAvailableSpells();

            if (spells != null)
            {
                for (int i = 0; i < spells.Length; i++)
                {
                    if (spells[i].name == spell.name)
                    {
                        found = true;
                        spell = spells[i];
                        break;
                    }
                }
            }

            if (!found)
            {
                yield break;
            }

            // FindTarget also fills the public target field; if no tile can be targeted, the
            // lesson ends here.
            if (!FindTarget(out target))
            {
                yield break;
            }

            // The spells popup that GetSpellPosition reads belongs to BattlePlayer, so any other
            // kind of user ends the lesson.
            var player = scene.userPlayer as BattlePlayer;

            if (!player)
            {
                yield break;
            }

            // Waits until a left-side stack reaches SelectStart, then pauses half a second before
            // pointing at the rage button.
            yield return new WaitForSelectState();
            yield return BattleTutorial.Wait(0.5f);

            // All three opening messages are anchored at the rage button's world position and
            // placed down and to the right of it.
            var pos = scene.ui.rageButton.transform.position;

            var msg = scene.ShowTutorialMessage<BattleTutorialMessageCorner>(scene.tutorialMessageWaitPrototype, pos, GetMessage("Tutorial.Spells.1"));

            msg.down = true;
            msg.right = true;

            yield return msg.WaitTutorial(180);

            msg = scene.ShowTutorialMessage<BattleTutorialMessageCorner>(scene.tutorialMessageWaitPrototype, pos, GetMessage("Tutorial.Spells.2"));

            msg.down = true;
            msg.right = true;

            yield return msg.WaitTutorial(180);

            msg = scene.ShowTutorialMessage<BattleTutorialMessageArrow>(scene.tutorialMessageArrowPrototype, pos, GetMessage("Tutorial.Spells.3"));

            msg.down = true;
            msg.right = true;

            // While this state runs, every decision except the one arriving at SpecialPopupStart
            // is cancelled, so opening the spells popup is the only way forward.
            yield return new WaitForOpenSpellsState();

            msg.Close();

            yield return BattleTutorial.Wait(0.5f);

            // The bool result is ignored. If no slot holds the spell, pos is Vector3.zero and the
            // next two messages are anchored there.
            GetSpellPosition(player, spell, out pos);

            // Northern gives "Northern", Pirates gives "Pirates", and every other faction gives
            // "Knights". For example, a Pirates player sees the text for
            // "Tutorial.Spells.4Pirates".
            var suffix = GlobalSingleton<BravelandOnline.Core.Player>.current.currentFaction.faction == CreatureFaction.Northern ? "Northern" :
                GlobalSingleton<BravelandOnline.Core.Player>.current.currentFaction.faction == CreatureFaction.Pirates ? "Pirates" : "Knights";

            var textMessage = GetMessage("Tutorial.Spells.4" + suffix);

            msg = scene.ShowTutorialMessage<BattleTutorialMessageCorner>(scene.tutorialMessageWaitPrototype, pos, textMessage);

            yield return msg.WaitTutorial(180);

            textMessage = GetMessage("Tutorial.Spells.5" + suffix);
            // The fifth message is a format string filled with the spell's rune cost.
            textMessage = string.Format(textMessage, spell.runeCost);

            msg = scene.ShowTutorialMessage<BattleTutorialMessageArrow>(scene.tutorialMessageArrowPrototype, pos, textMessage);

            // Holds until the player switches to a SpellAction of this spell; picking another
            // spell or closing the popup without it is cancelled.
            yield return new WaitForSpellSelectState { spell = spell };

            msg.Close();

            // FindTarget runs again and overwrites target. The cast prompt appears only if some
            // tile still qualifies, and the lesson ends once the cast is made on that tile.
            if (FindTarget(out target) && target != null)
            {
                textMessage = GetMessage("Tutorial.Spells.6" + suffix);

                msg = scene.ShowTutorialMessageArrow(target, textMessage, true);

                msg.right = true;
                msg.down = false;

                yield return BattleTutorial.WaitForUser(BattleDecisionType.SpellAction, target);

                msg.Close();
            }
        }

        /// <summary>
        /// Scans the slot components under the open spells popup. Each filled slot's spell is
        /// looked up again by name through the player's spell provider, and the position of the
        /// first one matching the lesson spell is returned.
        /// </summary>
        private bool GetSpellPosition(BattlePlayer player, Spell spell, out Vector3 pos)
        {
            var slots = player.currentSpellsPopup.slots.GetComponentsInChildren<SpellsSlotBase>();

            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i].spell != null)
                {
                    var s = player.spellProvider.GetAvailableSpell(slots[i].spell.name);

                    if (s != null && s.name == spell.name)
                    {
                        pos = slots[i].transform.position;
                        return true;
                    }
                }
            }

            pos = Vector3.zero;
            return false;
        }

        /// <summary>
        /// Refreshes the spell's state, then scans columns x and, within each, rows y. It returns
        /// the first non-null tile the spell can target, so the lowest x wins, then the lowest y.
        /// </summary>
        private bool FindTarget(out FieldTile tile)
        {
            var field = global::Field.current;

            spell.UpdateState();

            for (int x = 0; x < field.tilesWidth; x++)
            {
                for (int y = 0; y < field.tilesHeight; y++)
                {
                    var t = field.tiles[x, y];

                    if (t != null && spell.CanTarget(t))
                    {
                        tile = t;
                        return true;
                    }
                }
            }

            tile = null;
            return false;
        }

        /// <summary>
        /// Never cancels anything. It finishes at the first SelectStart while the current stack
        /// belongs to the left side.
        /// </summary>
        private class WaitForSelectState : BattleTutorialState
        {
            public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
            {
                done = false;
                return false;
            }

            public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
            {
                done = scene.currentStack != null && scene.currentStack.player.side == PlayerSide.Left && phase == BattleTutorialDecisionPhase.SelectStart;

                return false;
            }
        }

        /// <summary>
        /// Finishes on SpecialPopupStart. Any other decision phase has its decision cancelled and
        /// keeps the state waiting.
        /// </summary>
        private class WaitForOpenSpellsState : BattleTutorialState
        {
            public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
            {
                done = false;
                return false;
            }

            public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
            {
                if (phase == BattleTutorialDecisionPhase.SpecialPopupStart)
                {
                    done = true;
                    return false;
                }

                decision.cancel = true;
                done = false;

                return false;
            }
        }

        /// <summary>
        /// Lets only the chosen spell through. A popup closing without this spell, or a switch to
        /// anything other than a SpellAction of this spell, is cancelled. The state finishes only
        /// on a matching SelectSwitch.
        /// </summary>
        private class WaitForSpellSelectState : BattleTutorialState
        {
            public Spell spell;

            public override bool ProcessPhase(BattleScene scene, BattleTutorialPhase phase, out bool done)
            {
                done = false;
                return false;
            }

            public override bool ProcessDecisionPhase(BattleScene scene, BattleTutorialDecisionPhase phase, ref BattlePlayerDecision decision, out bool done)
            {
                if (phase == BattleTutorialDecisionPhase.SpecialPopupEnd)
                {
                    // A popup closing with no action or with another spell is cancelled. A
                    // matching close is left alone, but the state keeps waiting for SelectSwitch
                    // in both cases.
                    if (decision.action == null || decision.action.className != spell.name)
                    {
                        decision.cancel = true;
                    }

                    done = false;
                    return false;
                }

                if (phase == BattleTutorialDecisionPhase.SelectSwitch)
                {
                    if (decision.type != BattleDecisionType.SpellAction || decision.action == null || decision.action.className != spell.name)
                    {
                        decision.cancel = true;
                        done = false;
                        return false;
                    }

                    done = true;
                    return false;
                }

                done = false;
                return false;
            }
        }
    }
}
