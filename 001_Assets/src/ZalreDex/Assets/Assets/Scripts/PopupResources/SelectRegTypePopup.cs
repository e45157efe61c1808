/*
 * Lets the player pick a registration or sign-in provider. OnConfigure clones one template button
 * for each available provider, labels each with the provider's text and icon, and stacks them
 * downward from the center transform. A tap resolves the provider from the button's Index, fires
 * onResult once and closes. WaitForResult yields until result is no longer zero or the popup is
 * destroyed.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class SelectRegTypePopup : Popup
    {
        private const int SizeButton = 70;
        private const int Indent = 30;
        [SerializeField]
        public PPButtonBase _closeButton;
        [SerializeField]
        public PPButtonBase _vkButton;
        [SerializeField]
        public PPButtonBase _emailButton;
        public PPButtonBase _fbButton;
        public Transform center;
        public PPButtonBase[] button;
        public PPTextMesh title;

        [System.NonSerialized]
        public RegType type;
        public RegisterProvider provider;
        public SNPopupResult result;

        public System.Action<SelectRegTypePopup> onResult { get; set; }

        protected override void OnOpen()
        {
            this.result = SNPopupResult.Unknown;
        }

        public YieldInstruction WaitForResult()
        {
            return (YieldInstruction)this.StartCoroutine(this.WaitForResultCoroutine());
        }

        private IEnumerator WaitForResultCoroutine()
        {
            // this != null uses Unity's destroyed-object check, so the wait also ends when the
            // popup is destroyed.
            while (this != null && (int)this.result == 0)
                yield return null;
        }

        protected override void OnConfigure()
        {
            this._closeButton.Tap = new System.Action<PPButtonBase>(this.CloseHandler);
            if (this.type == RegType.Register)
                this.title.text = Localization.GetMessage("SocialPopup.ContentRegisterText0");
            else
                this.title.text = Localization.GetMessage("SelectRegTypePopup.EnterGame");
            int availableProviderCount = RegisterProvider.GetCountAvailableProvider();
            // The first button's height is 35 * (n - 1) + ((n - 1) / 2) * 30, using integer
            // division. Each further button sits 100 lower. With n = 3 the first is at 100, giving
            // 100, 0 and -100; with n = 2 it gives 35 and -65.
            Vector2 inPos = new Vector2(0.0f, (float)(35 * (availableProviderCount - 1) + (availableProviderCount - 1) / 2 * 30));
            this.button = new PPButtonBase[availableProviderCount];
            for (int index1 = 0; index1 < availableProviderCount; ++index1)
            {
                // Each button is cloned from _vkButton, which must have a "Text" child holding a
                // PPTextMesh and a "Logo" grandchild holding a PPSprite.
                this.button[index1] = Object.Instantiate<PPButtonBase>(this._vkButton);
                int idAvailableProvider = RegisterProvider.GetIdAvailableProvider(index1);
                this.button[index1].transform.Find("Text").GetComponent<PPTextMesh>().text = RegisterProvider.GetText(idAvailableProvider);
                this.button[index1].transform.Find("Text").Find("Logo").GetComponent<PPSprite>().Play(RegisterProvider.GetIcon(idAvailableProvider));
                this.button[index1].gameObject.SetActive(true);
                Utilities.AttachTo(this.button[index1].transform, this.center, (Vector3)inPos);
                // The button's Index stores the provider id, not the loop position, and the tap
                // handler resolves the provider from it.
                this.button[index1].Index = idAvailableProvider;
                this.button[index1].Tap = b =>
                {
                    this.provider = RegisterProvider.GetRegisterProvider(b.Index);
                    // The callback is cleared before it runs, so a second tap before closing
                    // cannot report twice.
                    System.Action<SelectRegTypePopup> onResult = this.onResult;
                    this.onResult = null;
                    if (onResult != null)
                        onResult(this);
                    this.Close();
                };
                inPos.y -= 100f;
            }
        }
    }
}
