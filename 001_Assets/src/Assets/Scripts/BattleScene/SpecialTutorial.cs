/*
 * Scripted battle tutorial that teaches an archer's special ability as a sequence of coroutine
 * steps. It picks the first living user shooter whose first special action is an ActionRanged, and
 * it ends at once if there is none or that action is locked. The target is the living CPU stack
 * with the largest tile y. The steps are: wait for the archer's turn, show a message at the first
 * special button, wait for the user to select the ability, then point at the enemy tile. After the
 * user uses the ability there, the script waits for the archer's next turn and shows a closing
 * message.
 */
using System.Collections.Generic;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class SpecialTutorial : BattleTutorialLogic
    {
        public override IEnumerator<BattleTutorialState> Logic()
        {
            PlatformExtrasManager.current.LogStartTutorial("special-ability");

            CreatureStack archer = null;
            for (int i = 0; i < scene.userPlayer.aliveArmy.Count; i++)
            {
                CreatureStack stack = scene.userPlayer.aliveArmy[i];
                // Checks the array length and the first entry before the type test, so a creature
                // with no special actions is skipped.
                if (stack.creature.isShooter && stack.creature.specialActions != null &&
                    stack.creature.specialActions.Length > 0 && stack.creature.specialActions[0] && stack.creature.specialActions[0] is ActionRanged)
                {
                    archer = stack;
                    break;
                }
            }

            if (!archer || archer.creature.specialActions[0].isLocked)
            {
                yield break;
            }

            CreatureStack enemy = null;
            for (int i = 0; i < scene.cpuPlayer.aliveArmy.Count; i++)
            {
                CreatureStack stack = scene.cpuPlayer.aliveArmy[i];
                // Replaces the pick only on a strictly larger y, so ties keep the earlier stack;
                // for example, y values 2, 5, 5 pick the second stack.
                if (enemy && stack.tile.index.y <= enemy.tile.index.y)
                {
                    continue;
                }
                enemy = stack;
            }

            // With no living enemy, the tutorial stops before showing any message.
            if (!enemy)
            {
                yield break;
            }

            yield return BattleTutorial.SkipUntil(archer, BattleTutorialDecisionPhase.SelectStart);

            yield return BattleTutorial.Wait(1f);
            BattleTutorialMessageCorner msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(
                scene.tutorialMessageWaitPrototype, scene.ui.specialButton[0].transform.position,
                GetMessage("Tutorial.Special.1"));
            msg.down = true;
            yield return msg.WaitTutorial(180f);

            msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(
                scene.tutorialMessageArrowPrototype, scene.ui.specialButton[0].transform.position,
                GetMessage("Tutorial.Special.2"));
            msg.down = true;
            // The ability must be selected before the target step below, which waits for it to be
            // used on the enemy tile.
            yield return BattleTutorial.WaitForUserSelect(BattleDecisionType.SpecialAction, archer.creature.specialActions[0]);
            msg.Close();

            msg = scene.ShowTutorialMessageArrow(
                enemy.tile, GetMessage("Tutorial.Special.3"), false);
            msg.right = true;
            yield return BattleTutorial.WaitForUser(BattleDecisionType.SpecialAction, enemy.tile, true);
            msg.Close();

            // After the special action is used, the script waits for the archer's next SelectStart
            // before the closing message.
            yield return BattleTutorial.WaitUntil(archer, BattleTutorialDecisionPhase.SelectStart);

            msg = (BattleTutorialMessageCorner)scene.ShowTutorialMessage(
                scene.tutorialMessageWaitPrototype, scene.ui.specialButton[0].transform.position,
                GetMessage("Tutorial.Special.4"));
            msg.down = true;
            yield return msg.WaitTutorial(180f);
        }
    }
}
