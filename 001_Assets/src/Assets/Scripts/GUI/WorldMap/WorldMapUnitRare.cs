/*
 * Plays an occasional "rare" variant of a sprite's start animation. After a random wait between
 * the builder's min and max times, it plays startSprite + "_rare" at the builder's speed. When
 * that finishes, it returns to the start sprite and picks a new wait. The component disables
 * itself when the sprite, its start sprite or the rare variant is missing.
 */
using UnityEngine;

namespace BravelandOnline
{
    public class WorldMapUnitRare: MonoBehaviour, IPPOpacityControllable
    {
        #region Private data

        private PPSprite _sprite;
        private string _rareAnimation;
        private float _waitTime;
        private float _playSpeed = 1.0f;

        #endregion

        #region MonoBehaviour

        void Awake()
        {
            _sprite = GetComponent<PPSprite>();
            if(!_sprite || string.IsNullOrEmpty(_sprite.startSprite))
            {
                enabled = false; return;
            }

            // Example: a start sprite "wolf_idle" looks for "wolf_idle_rare".
            _rareAnimation = _sprite.startSprite + "_rare";
            if(!_sprite.HasSprite(_rareAnimation))
            {
                _rareAnimation = null;
                enabled = false;
            }
        }

        void Start()
        {
            // Registers for opacity changes so the countdown only runs while the sprite is
            // visible, through ControllerOpacityChanged.
            _sprite.opacityController.Register(this);

            var builder = WorldMap.current.builder;
            _waitTime = Random.Range(builder.minRareTime, builder.maxRareTime);
            _playSpeed = builder.rarePlaySpeed;
        }

        void Update()
        {
            if(_waitTime > 0.0f)
            {
                _waitTime -= Time.deltaTime;
                if(_waitTime <= 0.0f)
                {
                    // Setting the timer to exactly zero keeps Update idle until ResetRare gives it
                    // a new random wait.
                    _waitTime = 0.0f;
                    _sprite.Play(_rareAnimation);
                    _sprite.Speed(_playSpeed);
                    // ResetRare runs on the sprite's "@finished" event, which closes the
                    // play-wait-play cycle.
                    _sprite.Event("@finished", ResetRare);
                }
            }
        }

        void OnDestroy()
        {
            if(_sprite && _sprite.opacityController)
            {
                _sprite.opacityController.Unregister(this);
            }
        }

        #endregion


        #region Functions

        private void ResetRare(string name, PPSprite sprite)
        {
            _sprite.Play(_sprite.startSprite);
            var builder = WorldMap.current.builder;
            _waitTime = Random.Range(builder.minRareTime, builder.maxRareTime);
        }

        #endregion
        #region IPPOpacityControllable implementation

        public void ControllerOpacityChanged(float value)
        {
            // With opacity 0 the component is disabled, so Update stops and the remaining wait is
            // paused, not lost.
            enabled = value > 0;
        }

        #endregion
    }
}
