/*
 * Popup holding two volume controls, one for music and one for sound effects. OnConfigure loads
 * the stored volumes into the controls before OnOpen subscribes to their changes, so the initial
 * load does not write back. Each later change converts the step back to a volume between 0 and 1.
 * OnClose clears the handlers.
 */
using RalteNex;
using UnityEngine;

namespace BravelandOnline
{
    public class SettingsVolumePopup : Popup
    {
        [SerializeField]
        private PPSpriteButton _closeButton;
        [SerializeField]
        private SettingsVolumeControl _musicControl;
        [SerializeField]
        private SettingsVolumeControl _soundControl;

        protected override void OnConfigure()
        {
            // The stored volume is turned into a step between 0 and maxValue, and the control
            // clamps it again on assignment.
            this._musicControl.value = PPUtilities.LerpIntStrict(0, this._musicControl.maxValue, GlobalSingleton<PPSoundManager>.current.musicVolumePersistent);
            this._soundControl.value = PPUtilities.LerpIntStrict(0, this._soundControl.maxValue, GlobalSingleton<PPSoundManager>.current.soundVolume);
        }

        protected override void OnOpen()
        {
            this._closeButton.Tap += new System.Action<PPButtonBase>(this.CloseHandler);
            // += keeps any handler already on the control; OnClose clears them all with = null.
            this._musicControl.onChanged += new System.Action(this.MusicChanged);
            this._soundControl.onChanged += new System.Action(this.SoundChanged);
        }

        protected override void OnClose()
        {
            this._closeButton.Tap = null;
            this._musicControl.onChanged = null;
            this._soundControl.onChanged = null;
        }

        /// <summary>
        /// The end steps give exactly 0 and 1, and steps in between give value / maxValue; with 5
        /// indicators, step 3 gives 0.6.
        /// </summary>
        private void MusicChanged()
        {
            if (this._musicControl.value == 0)
                GlobalSingleton<PPSoundManager>.current.musicVolumePersistent = 0.0f;
            else if (this._musicControl.value == this._musicControl.maxValue)
                GlobalSingleton<PPSoundManager>.current.musicVolumePersistent = 1f;
            else
                GlobalSingleton<PPSoundManager>.current.musicVolumePersistent = (float)this._musicControl.value / (float)this._musicControl.maxValue;
        }

        /// <summary>
        /// Same mapping as MusicChanged, written to soundVolume.
        /// </summary>
        private void SoundChanged()
        {
            if (this._soundControl.value == 0)
                GlobalSingleton<PPSoundManager>.current.soundVolume = 0.0f;
            else if (this._soundControl.value == this._soundControl.maxValue)
                GlobalSingleton<PPSoundManager>.current.soundVolume = 1f;
            else
                GlobalSingleton<PPSoundManager>.current.soundVolume = (float)this._soundControl.value / (float)this._soundControl.maxValue;
        }
    }
}
