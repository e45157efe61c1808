/*
 * Credits popup that scrolls the localized credits text upward in a loop.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class CreditsPopupBase : Popup
    {
        public PPButtonBase closeButton;
        public PPTextMesh text;
        public float speed = 40f;
        public float height = 600f;

        private Vector3 _start;

        public static CreditsPopupBase Create()
        {
            return (CreditsPopupBase)Spawn(Resources.Load<Popup>("Prefabs/CreditsPopup"));
        }

        protected override void OnConfigure()
        {
            closeButton.Tap = CloseHandler;
            text.text = Localization.GetMessage("CreditsPopup.Text");
            _start = text.transform.localPosition;
        }

        /// <summary>
        /// Runs only after the fade-in, and stops when Close clears isReady. The text rises speed
        /// units per second and jumps back to its start after passing height; with 40 and 600 the
        /// loop lasts 15 seconds.
        /// </summary>
        private void Update()
        {
            if (!isReady)
            {
                return;
            }
            Vector3 position = text.transform.localPosition + new Vector3(0f, speed * Time.deltaTime, 0f);
            text.transform.localPosition = position.y - _start.y > height ? _start : position;
        }
    }
}
