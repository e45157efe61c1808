/*
 * Stepped volume selector with a row of indicator sprites. Left and right buttons add their Index
 * to value, which is clamped to 0 through the number of indicators. onChanged fires only on a real
 * change. Indicators are redrawn once Start has run, and only those whose on or off state changed
 * are replayed.
 */
using System;
using UnityEngine;

namespace BravelandOnline
{
    public class SettingsVolumeControl : MonoBehaviour
    {
        public Action onChanged;
        [SerializeField]
        private PPSpriteButton _leftButton;
        [SerializeField]
        private PPSpriteButton _rightButton;
        [SerializeField]
        private PPSprite[] _indicators;
        [SerializeField]
        private string _indicatorOnSprite;
        [SerializeField]
        [PPSoundAlias]
        private string _clickSoundName;
        private int _value;
        private int _indicatorValue;
        private bool _started;
        private PPSound _clickSound;

        public int maxValue
        {
            get
            {
                return this._indicators.Length;
            }
        }

        public int value
        {
            get
            {
                return this._value;
            }
            set
            {
                // Clamping and then comparing means a step past either end neither fires onChanged
                // nor redraws.
                value = Mathf.Clamp(value, 0, this.maxValue);
                if (this._value == value)
                    return;
                this._value = value;
                if (this.onChanged != null)
                    this.onChanged();
                this.UpdateIndicators();
            }
        }

        private void Awake()
        {
            this._clickSound = GlobalSingleton<PPSoundManager>.current.RequestSound(this._clickSoundName);
        }

        private void Start()
        {
            this._leftButton.Tap = new Action<PPButtonBase>(this.OnClick);
            this._rightButton.Tap = new Action<PPButtonBase>(this.OnClick);
            this._started = true;
            this.UpdateIndicators();
        }

        private void OnDestroy()
        {
            GlobalSingleton<PPSoundManager>.current.ReleaseSound(this._clickSound);
        }

        private void OnClick(PPButtonBase button)
        {
            // The button's Index is used as the step, so its sign sets the direction, for example
            // -1 on the left and +1 on the right.
            this.value += button.Index;
            GlobalSingleton<PPSoundManager>.current.PlaySound(this._clickSound);
        }

        private void UpdateIndicators()
        {
            // Before Start, value changes only store the number; Start draws them. Because
            // _indicatorValue starts at 0, the first draw turns on every indicator below value.
            if (!this._started)
                return;
            for (int index = 0; index < this._indicators.Length; ++index)
            {
                // Only indicators whose state differs between the new and last drawn value are
                // replayed. Going from 3 to 5 replays indices 3 and 4 with the on sprite, and the
                // others stay untouched.
                if (index < this._value != index < this._indicatorValue)
                    this._indicators[index].Play(index < this._value ? this._indicatorOnSprite : this._indicators[index].startSprite);
            }
            this._indicatorValue = this._value;
        }
    }
}
