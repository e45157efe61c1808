/*
 * A debug panel that switches the UI camera and the Chat.skipChats flag on and off. It saves each
 * setting in PlayerPrefs and shows an active setting by turning its label yellow. Awake destroys
 * the panel's GameObject at once.
 */
using UnityEngine;
using System.Collections;

namespace BravelandOnline
{
    public class WorldMapDebugPanel: MonoBehaviour
    {
        public Camera uiCamera;

        public PPTextMesh debugButtonText;
        public PPOpacityController debugButton;
        public PPOpacityController debugPanel;
        public PPTextMesh noChatsText;

        #region MonoBehaviour

        void Awake()
        {
            Destroy(gameObject); return;
        }

        IEnumerator Start()
        {
            yield break;
        }

        #endregion

        private void UpdateColors()
        {
            UpdateNoChats();
            UpdateColor("UI", uiCamera && !uiCamera.enabled);
        }

        /// <summary>
        /// Looks up a child with the given name directly under this transform and does nothing if
        /// there is none. Yellow marks the setting as on, here meaning the UI camera is disabled.
        /// </summary>
        private void UpdateColor(string name, bool value)
        {
            var t = transform.Find(name);
            if(t)
                t.GetComponentInChildren<PPTextMesh>().color = value ? Color.yellow : Color.black;
        }

        private void OnButtonUITap()
        {
            if(uiCamera)
            {
                uiCamera.enabled = !uiCamera.enabled;
                // The stored value is inverted: 1 means the camera is now disabled and 0 means it
                // is enabled.
                PlayerPrefs.SetInt("Debug.UICameraDisabled", uiCamera.enabled ? 0 : 1);
                PlayerPrefs.Save();
            }

            UpdateColors();
        }

        private void OnButtonMouseTap()
        {
        }

        /// <summary>
        /// Colours are refreshed before the panel is shown, so the labels match the current state
        /// of the camera and chat flag.
        /// </summary>
        private void OnButtonDebugTap()
        {
            UpdateColors();
            debugPanel.opacity = 1.0f;
            debugButton.opacity = 0.0f;
        }

        private void OnButtonCloseDebugTap()
        {
            debugButton.opacity = 1.0f;
            debugPanel.opacity = 0.0f;
        }

        private void OnButtonNoChatsTap()
        {
            // When the flag is off, the key is removed rather than set to 0, so only the presence
            // of "SkipChats" marks the setting.
            Chat.skipChats = !Chat.skipChats;
            if(Chat.skipChats)
                PlayerPrefs.SetInt("SkipChats", 1);
            else
                PlayerPrefs.DeleteKey("SkipChats");
            UpdateNoChats();
        }

        private void UpdateNoChats()
        {
            if(noChatsText)
                noChatsText.color = Chat.skipChats ? Color.yellow : Color.black;
        }
    }
}
