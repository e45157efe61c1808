/*
 * Scene hooks for the start tutorial battle. OnConfigure clears the static return context,
 * installs StartTutorialBattleConfiguration, and disables the exit and settings buttons, the win
 * popup and the encounter display. OnShow plays a three-line intro chat. Win and loss share one
 * chat that is opened and closed. Returning to the world map sends the player to the "new_game"
 * scene.
 */
using System.Collections;

using RalteNex;

namespace BravelandOnline
{
    public class StartTutorialScript : BattleSceneScript
    {
        protected override IEnumerator OnConfigure()
        {
            // The static node, event and previous-scene fields are cleared so none of them points
            // at an earlier battle while this one runs.
            BattleScene.nodeName = null;
            BattleScene.eventName = null;
            BattleScene.previousScene = null;

            // The configuration is swapped before the UI flags are set, and all of it happens in
            // OnConfigure.
            SingletonBehaviour<BattleScene>.current.ChangeConfiguration(new StartTutorialBattleConfiguration());

            SingletonBehaviour<BattleScene>.current.ui.exitButton.IsEnabled = false;
            SingletonBehaviour<BattleScene>.current.ui.settingsButton.IsEnabled = false;
            SingletonBehaviour<BattleScene>.current.hideWinPopup = true;
            SingletonBehaviour<BattleScene>.current.showEncountered = false;

            // All configuration work above is synchronous, so no enumerator is returned.
            return null;
        }

        protected override IEnumerator OnShow()
        {
            var scene = SingletonBehaviour<BattleScene>.current;
            var chat = scene.OpenChat();

            // Each line is awaited before the next one, so the three speakers appear in this order
            // and the chat closes only after the last line.
            yield return chat.SpeakLeft("face_peasant", RalteNex.Localization.GetMessage("StartTutorialScript.AgainTutorial"));
            yield return chat.SpeakLeft("face_archer", RalteNex.Localization.GetMessage("StartTutorialScript.FinalExam"));
            yield return chat.SpeakLeft("face_footman", RalteNex.Localization.GetMessage("StartTutorialScript.DontWait"));
            yield return chat.Close();
        }

        protected override IEnumerator OnWin()
        {
            var scene = SingletonBehaviour<BattleScene>.current;
            var chat = scene.OpenChat();

            yield return chat.Close();
        }
        
        protected override IEnumerator OnLose()
        {
            // A loss runs the same sequence as a win.
            return OnWin();
        }

        protected override IEnumerator OnReturnToWorldMap()
        {
            // The return target is fixed to "new_game" whatever the outcome was.
            SingletonBehaviour<BattleScene>.current.sceneToReturn = "new_game";
            return null;
        }
    }
}
