/*
 * Settings popup that wires buttons for credits, volume, social, support, purchase restore and
 * exit. The profile button is set up by the register provider matching the player's cached
 * registration type. Exit asks for confirmation, then runs SaveProgress. That coroutine is kept in
 * a field so only one runs at a time, and OnClose stops it. OpenSupport builds a mailto link
 * filled with account and device details.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class SettingsPopup : Popup
    {
        [SerializeField]
        private PPButtonBase _closeButton;
        [SerializeField]
        private PPButtonBase _exitButton;
        [SerializeField]
        private PPButtonBase _creditsPopup;
        [SerializeField]
        private PPButtonBase _profileButton;
        [SerializeField]
        private PPButtonBase _volumeButton;
        [SerializeField]
        private PPButtonBase _supportButton;
        [SerializeField]
        private PPButtonBase _socialButton;
        [SerializeField]
        private PPButtonBase _restoreButton;
        [SerializeField]
        private PPTextMesh _profileText;
        [SerializeField]
        private PPTextMesh _registerText;
        [SerializeField]
        private PPSprite _icon;
        [SerializeField]
        private SettingsVolumePopup _volumePopupPrototype;
        [SerializeField]
        private SocialPopup _socialPopupPrototype;
        private IEnumerator _saveProgressCoroutine;

        protected override void OnConfigure()
        {
            this._creditsPopup.Tap = b => CreditsPopupBase.Create();
            this._closeButton.Tap = new System.Action<PPButtonBase>(this.CloseHandler);
            // The cached registerType picks the provider, which sets up the profile button, its
            // texts and icon.
            RegisterProvider registerProvider = RegisterProvider.GetRegisterProvider(GlobalSingleton<Player>.current.cache.registerType);
            registerProvider.ConfigureButton(this._profileButton, this._registerText, this._profileText, this._icon, this);
            this._volumeButton.Tap = b => Popup.Spawn((Popup)this._volumePopupPrototype);
            this._exitButton.Tap = b =>
            {
                PromptPopup.Create(Localization.GetMessage("SettingsPopup.SaveAndCloseApp"), 1f, 1f).onResult = (System.Action<PromptPopup>)(popup =>
                {
                    // A save already in progress makes further Yes answers do nothing; the field
                    // is cleared when SaveProgress ends or the popup closes.
                    if (popup.result != PromptPopupResult.Yes || this._saveProgressCoroutine != null)
                        return;
                    this.StartCoroutine(this._saveProgressCoroutine = this.SaveProgress());
                });
            };
            this._socialButton.Tap = b =>
            {
                // This popup closes first, then the social popup is spawned.
                this.Close();
                Popup.Spawn((Popup)this._socialPopupPrototype);
            };
            this._supportButton.Tap = b =>
            {
                if (SettingsPopup.OpenSupport())
                    return;
                AlertPopup.Create(Localization.GetMessage("Common.CantSendMessage"));
            };
            this._restoreButton.Tap = b => GlobalSingleton<IapManager>.current.RestorePurchases();
        }

        public static bool OpenSupport()
        {
            string status;
            // The id comes from the player's userId when it is non-zero, otherwise from the cached
            // userId, and "0" when that is null too.
            if (GlobalSingleton<Player>.current.userId != 0)
                status = GlobalSingleton<Player>.current.userId.ToString();
            else
                status = GlobalSingleton<Player>.current.cache.userId ?? "0";
            string str1 = "support@game-support.example";
            string url = SettingsPopup.MyEscapeURL("Support Request");
            // Placeholders are indexed, so the body's order differs from the argument order. {5},
            // the do-not-modify note, comes first and {6}, the prompt to write a message, comes
            // last; the name falls back to "-".
            string str2 = SettingsPopup.MyEscapeURL(string.Format("{5}\n________\nApp: {0}\nOS: {2}\nName: {18}\nUser ID: {3}\nInstallation ID: {4}\nVersion: {7}\nServer: {14}\nGame Language: {15}\nLanguage: {16}\nCountry: {17}\n________\nModel: {1}\nCPUs: {8}, {9}\nMemory: {13} MB\nVideo: {12} MB, {10}, {11}\n________\n\n{6}", (object)GameConfig.appId, (object)SystemInfo.deviceModel, (object)SystemInfo.operatingSystem, (object)status, (object)GameConfig.installationId, (object)Localization.GetMessage("Common.DontModify"), (object)Localization.GetMessage("Common.EnterMessage"), (object)GameConfig.GetVersionString(), (object)SystemInfo.processorCount, (object)SystemInfo.processorType, (object)SystemInfo.graphicsDeviceName, (object)SystemInfo.graphicsDeviceVendor, (object)SystemInfo.graphicsMemorySize, (object)SystemInfo.systemMemorySize, (object)GameConfig.serverId, (object)Localization.currentLocale, (object)GlobalSingleton<PlatformExtrasManager>.current.data.systemLanguage, (object)GlobalSingleton<PlatformExtrasManager>.current.data.systemCountry, (object)((string)(GlobalSingleton<Player>.current.cache.name ?? "-"))));
            // Returns whatever OpenUrl reports, and the support button shows an alert when that is
            // false.
            return PlatformUtilities.OpenUrl("mailto:" + str1 + "?subject=" + url + "&body=" + str2);
        }

        private static string MyEscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        protected override void OnClose()
        {
            base.OnClose();
            // Stopping the save on close and clearing the field lets a reopened popup start a new
            // save.
            if (this._saveProgressCoroutine == null)
                return;
            this.StopCoroutine(this._saveProgressCoroutine);
            this._saveProgressCoroutine = null;
        }

        private IEnumerator SaveProgress()
        {
            // The player is saved first; the screen save that follows is what decides between
            // quitting and retrying.
            GlobalSingleton<Player>.current.Save(false);
            MetagameScreen current = MetagameScreen.current;
            if (current != null)
            {
                ISaveManagerSaveResult saveResult;
                current.Save(out saveResult, true);
                // A null result, or no current MetagameScreen, falls through to the "save not
                // available" alert.
                if (saveResult != null)
                {
                    while (!saveResult.IsCompleted)
                        yield return null;
                    if (!saveResult.IsSuccessful)
                    {
                        PromptPopup popup = PromptPopup.Create(Localization.GetMessage("SettingsPopup.NetworkNotReachable"), 1f, 1f);
                        yield return popup.WaitForResult();
                        // After a failed save, Yes quits anyway; any other answer clears the field
                        // so exit can be tried again.
                        if (popup.result == PromptPopupResult.Yes)
                            Application.Quit();
                        this._saveProgressCoroutine = null;
                    }
                    else
                    {
                        Application.Quit();
                        this._saveProgressCoroutine = null;
                    }
                    yield break;
                }
            }
            this._saveProgressCoroutine = null;
            AlertPopup.Create(Localization.GetMessage("SettingsPopup.SaveNotAvailable"));
        }
    }
}
