/*
 * Runs one user decision per stack. Logic clears a stale selection, lets the tutorial hold back
 * the start, and wires the battle buttons. It then steps the tap-waiting state until a decision is
 * set, the taps end, or the AI battle button takes over; the finally block unwires the buttons and
 * closes any spells popup. CheckTutorial offers every button decision and selection to the
 * tutorial first, and the tutorial may cancel it. Select keeps the player's selected action and
 * the button highlights in step.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    /// <summary>
    /// The user's choice for a stack: the battle's buttons and the taps on tiles, each shown to the tutorial first.
    /// </summary>
    public class BattlePlayerInputState : BattleStateBase
    {
        public const string SpellsPopupPrefab = "Prefabs/SpellsPopup";

        private readonly BattlePlayerBase _player;

        public BattlePlayerInputState(BattlePlayerBase player)
        {
            _player = player;
        }

        public override IEnumerator Logic(bool newCreature)
        {
            var scene = this.scene;
            // A new stack starts with no selection, and a kept selection is dropped once its
            // action is no longer available.
            if (newCreature || (_player.selectedAction && !_player.selectedAction.IsAvailable()))
            {
                Select(scene, null);
            }

            // back for the same stack: the tap that decided is a frame old
            if (!newCreature)
            {
                yield return null;
            }

            var decision = new BattlePlayerDecision();
            // The tutorial holds back the decision start for as long as it returns true.
            while (scene.tutorial != null && scene.tutorial.ProcessDecisionPhase(scene, BattleTutorialDecisionPhase.SelectStart, ref decision))
            {
                yield return null;
            }

            Listen(scene);
            try
            {
                var input = WaitingForPlayerActionState.instance;
                input.scene = scene;
                // Uses the shared tap-waiting instance, pointed at this scene.
                var taps = input.Logic(newCreature);
                // Ends as soon as any handler or tap sets the scene decision.
                while (scene.decision.type == BattleDecisionType.None && taps.MoveNext())
                {
                    yield return taps.Current;

                    // the tutorial goes on while the spells are open
                    if (_player.currentSpellsPopup && scene.tutorial != null)
                    {
                        scene.tutorial.ProcessDecisionPhase(scene, BattleTutorialDecisionPhase.SpecialPopupStart, ref decision);
                    }

                    // Only sides that support AI battles read the button; for other sides the flag
                    // keeps its value.
                    if (_player.isAiBattleSupported)
                    {
                        scene.SetAiBattle(scene.ui.aiBattleButton.isSelected);
                    }
                    if (scene.aiBattleActivated)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Clears the handlers however the loop ends: by break, by running out, or by an
                // exception.
                Unlisten(scene);
            }
        }

        private static bool CheckTutorial(BattleScene scene, BattleTutorialDecisionPhase phase, BattleDecisionType type, ActionBase action)
        {
            // Without a tutorial, every choice is allowed.
            if (scene.tutorial == null)
            {
                return true;
            }

            // The tutorial may set cancel on this copy, and cancel is the only value read back.
            var decision = new BattlePlayerDecision { type = type, action = action };
            scene.tutorial.ProcessDecisionPhase(scene, phase, ref decision);
            return !decision.cancel;
        }

        private static void Decide(BattleScene scene, BattleDecision decision)
        {
            if (CheckTutorial(scene, BattleTutorialDecisionPhase.SelectSwitch, decision.type, null))
            {
                scene.SetDecision(decision);
            }
        }

        private void Listen(BattleScene scene)
        {
            var ui = scene.ui;
            ui.waitButton.Tap = b => Decide(scene, BattleDecision.Wait);
            ui.defenseButton.Tap = b => Decide(scene, BattleDecision.Defend);
            ui.exitButton.Tap = b => PromptPopup.Create(20, Localization.GetMessage("BattleScene.SurrenderPrompt")).onResult = p =>
            {
                // The prompt may be answered after the turn has moved on, so Exit is set only if
                // this side is still acting and no decision was made in the meantime.
                if (p.result == PromptPopupResult.Yes && scene.currentPlayer == _player && scene.decision.type == BattleDecisionType.None)
                {
                    scene.SetDecision(BattleDecision.Exit);
                }
            };

            for (var i = 0; i < ui.specialButton.Length; i++)
            {
                // Each handler casts the tapped button, so every special button must be an
                // ActionButton.
                ui.specialButton[i].Tap = b => SelectSpecial(scene, (ActionButton)b);
            }

            ui.rageButton.Tap = b => OpenSpells(scene);
        }

        private void Unlisten(BattleScene scene)
        {
            var ui = scene.ui;
            ui.waitButton.Tap = null;
            ui.defenseButton.Tap = null;
            ui.exitButton.Tap = null;
            for (var i = 0; i < ui.specialButton.Length; i++)
            {
                ui.specialButton[i].Tap = null;
            }
            ui.rageButton.Tap = null;

            if (_player.currentSpellsPopup)
            {
                _player.currentSpellsPopup.Close();
            }
        }

        private void SelectSpecial(BattleScene scene, ActionButton button)
        {
            // Tapping the already selected special button deselects it. The tutorial sees this as
            // a return to the default action with no action.
            var select = !button.isSelected;
            var type = select ? BattleDecisionType.SpecialAction : BattleDecisionType.DefaultAction;
            if (CheckTutorial(scene, BattleTutorialDecisionPhase.SelectSwitch, type, select ? button.action : null))
            {
                Select(scene, select ? button.action : null);
            }
        }

        private void OpenSpells(BattleScene scene)
        {
            // Allows only one spells popup at a time, and only while the player may still cast.
            if (_player.currentSpellsPopup || !_player.isSpecialButtonAvailable)
            {
                return;
            }

            if (!CheckTutorial(scene, BattleTutorialDecisionPhase.SpecialPopupStart, BattleDecisionType.SpellAction, null))
            {
                return;
            }

            var popup = SpellsPopup.Open(Resources.Load<SpellsPopup>(SpellsPopupPrefab), _player, _player.GetAvailableSpells());
            _player.currentSpellsPopup = popup;
            // The reference is cleared first, so a popup closed without a spell leaves nothing
            // stale. A chosen spell must pass both the popup-end check and the switch check before
            // it is selected.
            popup.onResult = spell =>
            {
                _player.currentSpellsPopup = null;
                if (spell && CheckTutorial(scene, BattleTutorialDecisionPhase.SpecialPopupEnd, BattleDecisionType.SpellAction, spell) &&
                    CheckTutorial(scene, BattleTutorialDecisionPhase.SelectSwitch, BattleDecisionType.SpellAction, spell))
                {
                    Select(scene, spell);
                }
            };
        }

        private void Select(BattleScene scene, ActionBase action)
        {
            _player.selectedAction = action;

            var ui = scene.ui;
            for (var i = 0; i < ui.specialButton.Length; i++)
            {
                // A null action clears every highlight; otherwise only the button holding that
                // action is lit.
                ui.specialButton[i].isSelected = action && ui.specialButton[i].action == action;
            }

            // The rage button, which opens the spells popup, stays lit while a spell is selected.
            ui.rageButton.isSelected = action is Spell;
        }
    }
}
