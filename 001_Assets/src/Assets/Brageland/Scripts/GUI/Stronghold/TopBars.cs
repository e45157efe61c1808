/*
 * Drives a top bar of buttons and status sprites for the current player. Start hides the task
 * button outside the "adventure" scene or below level 7. It also subscribes to the player's
 * blessing state and wires the settings and task buttons to spawn their popups. Update then polls
 * the player's three task slots every frame to show or hide the task indicator and icons. The
 * blessing listener added in Start is removed in OnDestroy, so both rely on Player.current naming
 * the same player.
 */
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BravelandOnline {
    public class TopBars : MonoBehaviour {
        public PPButtonBase settingsButton;
        /// <summary>
        /// Buttons switched together by SetControlsEnabled.
        /// </summary>
        public PPButtonBase[] controlButtons;

        public PPSprite premiumLeft;
        public PPSprite premiumRight;
        public PPButton taskButton;
        public PPSprite taskIndicator;
        public PPSprite taskIcon;
        public PPSprite taskMainIcon;
        public PPSprite taskMainIcon2;

        public SettingsPopup settingsPopucynoBex;
        public TaskPopup taskPopucynoBex;

        void Start() {
			if (SceneManager.GetActiveScene().name != "adventure" ||
			    Player.current.level < 7) {
				taskButton.gameObject.SetActive(false);
			}
            Player.current.blessing.onChangeState.AddListener(ChangeBlessing);
            // Called once directly so the premium sprites match the state at start, not only after
            // the next change.
            ChangeBlessing();

            settingsButton.Tap = (b) => {
                Popup.Spawn(settingsPopucynoBex);
            };

            taskButton.Tap = (b) => {
                Popup.Spawn(taskPopucynoBex);
            };
        }

        void Update() {
            var complete = IsTasksCompleted();
            var cooldown = OnCooldown();
            // Convert.ToInt32 maps true to 1 and false to 0, so each of these sprites is either
            // fully shown or fully hidden.
            taskIndicator.opacity = System.Convert.ToInt32(complete);
            taskIcon.opacity = System.Convert.ToInt32(complete);
            taskMainIcon.opacity = System.Convert.ToInt32(!cooldown);
            taskMainIcon2.opacity = System.Convert.ToInt32(cooldown);
        }

        public void SetControlsEnabled(bool enabled) {
            for (var i = 0; i < controlButtons.Length; i++) {
                controlButtons[i].IsEnabled = enabled;
            }
        }

        void ChangeBlessing() {
            if (Player.current.blessing.hasBlessing) {
                premiumLeft.opacity = 1.0f;
                premiumRight.opacity = 1.0f;
            } else {
                premiumLeft.opacity = 0.0f;
                premiumRight.opacity = 0.0f;
            }
        }

        void OnDestroy() {
            Player.current.blessing.onChangeState.RemoveListener(ChangeBlessing);
        }

        /// <summary>
        /// Returns true on the first of task slots 0 to 2 whose progress is completed, and skips
        /// empty slots. As a side effect it moves taskIcon and switches it to a diamond or coin
        /// animation, depending on that task's currency.
        /// </summary>
        private bool IsTasksCompleted() {
            var player = Player.current;
            var tasks = player.tasks;
            for (int i = 0; i < 3; ++i) {
                var progress = tasks.GetProgress(i);


                if (progress == null) {
                    continue;
                }

                if (progress.isCompleted) {
                    if (progress.GetCurrency() == TasksCostCurrency.Diamonds) {
                        taskIcon.transform.localPosition = new Vector3(-1, -46, taskIcon.transform.localPosition.z);
                        taskIcon.Play("diamond");
                    } else {
                        taskIcon.transform.localPosition = new Vector3(0, -44, taskIcon.transform.localPosition.z);
                        taskIcon.Play("coin");
                    }
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// True only when all three task slots have no progress; Update shows this by swapping
        /// taskMainIcon for taskMainIcon2.
        /// </summary>
        private bool OnCooldown() {
            var player = Player.current;
            var tasks = player.tasks;
            for (int i = 0; i < 3; ++i) {
                var progress = tasks.GetProgress(i);
                if (progress != null) {
                    return false;
                }
            }
            return true;
        }
    }
}
