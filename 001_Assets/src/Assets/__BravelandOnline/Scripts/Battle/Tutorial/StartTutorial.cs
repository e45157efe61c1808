/*
 * Scripts the opening tutorial battle as a coroutine that yields BattleTutorialState steps. These
 * steps are forced commands for the other side, message popups the player waits through, and waits
 * for one specific user decision on one specific tile. The six Creature fields must be set before
 * Logic runs, because their stacks and tiles are read throughout. After the basic move-and-attack
 * lesson, each later lesson runs only if every creature it involves is still alive. A battle that
 * went differently therefore skips the steps that would point at dead stacks.
 */
using System.Collections;
using System.Collections.Generic;

using BravelandOnline.Core;

using LitJson;

using RalteNex;

using UnityEngine;

namespace BravelandOnline
{
    public class StartTutorial : BattleTutorialLogic
    {
        public Creature peasant;
        public Creature peasant2;
        public Creature archer;
        public Creature ghost;
        public Creature skeletonClose;
        public Creature skeletonFar;

        public override IEnumerator<BattleTutorialState> Logic()
        {
            // Reports the tutorial start through the platform extras manager before any battle
            // step is yielded.
            GlobalSingleton<PlatformExtrasManager>.current.LogStartTutorial("start_tutorial");

            // Skips ahead until the ghost's stack acts. It then issues the ghost's move to tile
            // (4, 3) and ends its turn, so the scripted position is the same on every run.
            yield return BattleTutorial.SkipUntil(ghost.stack);

            var target = scene.field.GetTileAtIndex(4, 3);

            yield return BattleTutorial.Command(BattleDecision.Move(target.index));
            yield return BattleTutorial.Command(BattleDecision.EndTurn);
            // Waits for the peasant stack to reach SelectStart, so the messages below appear while
            // the player is choosing that stack's action.
            yield return BattleTutorial.SkipUntil(peasant.stack, BattleTutorialDecisionPhase.SelectStart);

            // The first basics text is a format string; its placeholder is filled with the peasant
            // stack's unit count.
            var msg = scene.ShowTutorialMessageWait(peasant.stack.tile, string.Format(GetMessage("Tutorial.Basics.1"), peasant.stack.count));

            yield return msg.WaitTutorial(180);

            msg = scene.ShowTutorialMessageWait(peasant.stack.tile, GetMessage("Tutorial.Basics.2"));

            yield return msg.WaitTutorial(180);

            target = scene.field.GetTileAtIndex(3, 3);

            msg = scene.ShowTutorialMessageWait(target, GetMessage("Tutorial.Basics.3"));

            yield return msg.WaitTutorial(180);

            // The arrow message stays open while WaitForUser holds the tutorial until the player
            // moves to tile (3, 3). It is closed only after that move.
            msg = scene.ShowTutorialMessageArrow(target, GetMessage("Tutorial.Basics.4"));

            yield return BattleTutorial.WaitForUser(BattleDecisionType.Move, target);

            msg.Close();

            // A second SkipUntil on the same peasant waits for its next SelectStart, which comes
            // after the move above has been played out.
            yield return BattleTutorial.SkipUntil(peasant.stack, BattleTutorialDecisionPhase.SelectStart);

            msg = scene.ShowTutorialMessageWait(ghost.stack.tile, GetMessage("Tutorial.Basics.5"));

            yield return msg.WaitTutorial(180);

            msg = scene.ShowTutorialMessageArrow(ghost.stack.tile, GetMessage("Tutorial.Basics.6"));

            // The player must use the default action on the ghost's tile; other decisions do not
            // advance this step.
            yield return BattleTutorial.WaitForUser(BattleDecisionType.DefaultAction, ghost.stack.tile);

            msg.Close();

            // The ghost lesson is shown only if the ghost and the second peasant both survived the
            // first attack.
            if (!ghost.stack.isDead && !peasant2.stack.isDead)
            {
                yield return BattleTutorial.SkipUntil(peasant2.stack, BattleTutorialDecisionPhase.SelectStart);

                msg = scene.ShowTutorialMessageWait(ghost.stack.tile, GetMessage("Tutorial.Basics.7"));

                yield return msg.WaitTutorial(180);

                msg = scene.ShowTutorialMessageWait(ghost.stack.tile, GetMessage("Tutorial.Basics.8"));

                yield return msg.WaitTutorial(180);
            }

            // The ranged lesson needs the archer and both skeletons alive. skeletonClose is first
            // moved to (6, 4) and its turn ended, and only then is the player pointed at it with
            // the archer.
            if (!archer.stack.isDead && !skeletonClose.stack.isDead && !skeletonFar.stack.isDead)
            {
                yield return BattleTutorial.SkipUntil(skeletonClose.stack);

                target = scene.field.GetTileAtIndex(6, 4);

                yield return BattleTutorial.Command(BattleDecision.Move(target.index));
                yield return BattleTutorial.Command(BattleDecision.EndTurn);
                yield return BattleTutorial.SkipUntil(archer.stack, BattleTutorialDecisionPhase.SelectStart);

                // Like the first basics text, the first ranged text is formatted with a unit
                // count, here the archer stack's.
                msg = scene.ShowTutorialMessageWait(archer.stack.tile, string.Format(GetMessage("Tutorial.Ranged.1"), archer.stack.count));

                yield return msg.WaitTutorial(180);

                msg = scene.ShowTutorialMessageWait(skeletonFar.stack.tile, GetMessage("Tutorial.Ranged.2"));

                // right is set after the popup is created, so it changes which side this one
                // message is placed on.
                msg.right = true;

                yield return msg.WaitTutorial(180);

                msg = scene.ShowTutorialMessageCenter(skeletonClose.stack.tile, GetMessage("Tutorial.Ranged.3"));

                yield return msg.WaitTutorial(180);

                msg = scene.ShowTutorialMessageCenter(skeletonClose.stack.tile, GetMessage("Tutorial.Ranged.4"));

                yield return msg.WaitTutorial(180);

                msg = scene.ShowTutorialMessageArrow(skeletonClose.stack.tile, GetMessage("Tutorial.Ranged.5"));

                msg.right = true;

                yield return BattleTutorial.WaitForUser(BattleDecisionType.DefaultAction, skeletonClose.stack.tile);

                msg.Close();
            }
        }
    }
}
