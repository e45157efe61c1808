/*
 * Adjusts the battle HUD layout once the scene is known. Configure marks the UI as configured and,
 * when the UI camera's aspect is 1.8 or more, moves buttons into a vertical right-hand column.
 * ConfigureDuelUI may be called before or after Configure; an early call is stored and applied at
 * the end of Configure. The duel panel setup reads the player's cached settings to show or hide
 * enemy rune and rating widgets, and mirrors the panel into the top-left corner when the enemy is
 * on the left.
 */
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
    public class BattleSceneUI : MonoBehaviour
    {
        public PPOpacityController duelController;
        public PPButtonBase heroEnemyButton;
        public PPSprite heroEnemy;
        public PPSprite duelOnlineStatus;
        public PPTextMesh duelEnemyName;
        public PPTextMesh duelEnemyRating;
        public PPTextMesh survivalCounterText;
        public PPSprite leftBorder;
        public PPSprite duelEnemyBarName;
        public PPSprite duelEnemyBarRating;
        public PPSprite duelEnemyIconRating;
        public PPAnchor topLeftButtons;
        public PPAnchor topRightButtons;
        public PPAnchor middleRightButtons;
        public PPSprite duelEnemyIconMana;
        public PPSprite duelEnemyBarMana;
        public PPTextMesh duelEnemyTextMana;

        public ActionButton[] specialButton;

        public Transform doubleFrameTransform;
        public PPButtonBase waitButton;
        public PPButtonBase defenseButton;
        public SpellsButton rageButton;
        public HelpButton helpButton;
        public HelpButton eyeButton;
        public HelpButton speedButton;
        [UnityEngine.Serialization.FormerlySerializedAs("autoBattleButton")]
        public HelpButton aiBattleButton;
        public PPButtonBase exitButton;
        public PPButtonBase settingsButton;

        public PPButtonBase[] helpIconButtons;

        public Transform clip1;
        public Transform clip2;
        public Transform clip3;
        public PPSprite clipHide;

        /// <summary>
        /// Holds a duel location requested before Configure. Configure applies it and clears it,
        /// and only the latest early request is kept.
        /// </summary>
        private PlayerLocation? _enemyLocation;
        private bool _configured;
        /// <summary>
        /// Set by Configure. It also chooses which button the left duel layout measures from.
        /// </summary>
        private bool _isWide;

        public void Configure(BattleScene scene)
        {
            _configured = true;
            // Aspect is width over height. A 2160x1080 screen gives 2.0 and takes the wide layout;
            // 1920x1080 gives about 1.78 and does not.
            _isWide = scene.uiCamera.aspect >= 1.8f;

            if (_isWide)
            {
                ConfigureWide(scene);
            }

            // Runs after ConfigureWide so a deferred duel layout sees the wide button positions
            // and _isWide.
            if (_enemyLocation != null)
            {
                ConfigureDuelUIInternal(_enemyLocation.Value);
                _enemyLocation = null;
            }
        }

        public void ConfigureDuelUI(PlayerLocation location)
        {
            if (_configured)
            {
                ConfigureDuelUIInternal(location);
            }
            else
            {
                _enemyLocation = location;
            }
        }

        private void ConfigureWide(BattleScene scene)
        {
            // Moves the eye, exit, speed and AI battle buttons under the middle-right anchor,
            // spaced 78 apart at y 117, 39, -39 and -117. SetParent with false keeps local values,
            // and those values are then overwritten here.
            var middleRight = middleRightButtons.transform;

            {
                var eye = eyeButton.transform;
                eye.SetParent(middleRight, false);
                eye.localPosition = new Vector3(0f, 117f, -1f);
            }

            {
                var exit = exitButton.transform;
                exit.SetParent(middleRight, false);
                exit.localPosition = new Vector3(0f, 39f, -1f);
            }

            {
                var speed = speedButton.transform;
                speed.SetParent(middleRight, false);
                speed.localPosition = new Vector3(0f, -39f, -1f);
            }

            {
                var aiBattle = aiBattleButton.transform;
                aiBattle.SetParent(middleRight, false);
                aiBattle.localPosition = new Vector3(0f, -117f, -1f);
            }

            // The three clip transforms are turned 90 degrees about z and placed at y -40 and 40,
            // and clipHide is made fully transparent.
            var rotation = Quaternion.Euler(0f, 0f, 90f);

            clip1.localPosition = new Vector3(0f, -40f, 0.9f);
            clip1.localRotation = rotation;

            clip2.localPosition = new Vector3(0f, 40f, 0.9f);
            clip2.localRotation = rotation;

            clip3.localPosition = new Vector3(0f, 40f, 0.9f);
            clip3.localRotation = rotation;

            clipHide.opacity = 0f;

            {
                // Only the duel panel's x changes, to 76. The local variable named transform hides
                // the component property inside this block.
                var transform = duelController.transform;
                var localPosition = transform.localPosition;
                localPosition.x = 76f;
                transform.localPosition = localPosition;
            }
        }

        private void ConfigureDuelUIInternal(PlayerLocation location)
        {
            // showEnemyRunes switches the mana icon, bar and text on or off. showEnemyRating can
            // only hide the rating widgets here, so when it is true they keep their current active
            // state.
            var vars = Player.current.cache.vars;

            var barRatingTransform = duelEnemyBarRating.transform;
            var ratingTransform = duelEnemyRating.transform;
            var iconRatingTransform = duelEnemyIconRating.transform;
            var barManaTransform = duelEnemyBarMana.transform;
            var iconManaTransform = duelEnemyIconMana.transform;
            var manaTransform = duelEnemyTextMana.transform;

            barManaTransform.gameObject.SetActive(vars.showEnemyRunes);
            iconManaTransform.gameObject.SetActive(vars.showEnemyRunes);
            manaTransform.gameObject.SetActive(vars.showEnemyRunes);

            if (!vars.showEnemyRating)
            {
                iconRatingTransform.gameObject.SetActive(false);
                barRatingTransform.gameObject.SetActive(false);
                ratingTransform.gameObject.SetActive(false);
            }

            // With the enemy on the left, the panel moves under the top-left anchor at x 0, and
            // its parts are laid out to the right of the hero button.
            if (location == PlayerLocation.Left)
            {
                duelController.transform.SetParent(topLeftButtons.transform);
                duelController.transform.localPosition = new Vector3(0f, duelController.transform.localPosition.y, duelController.transform.localPosition.z);

                var heroButtonTransform = heroEnemyButton.transform;
                var heroTransform = heroEnemy.transform;
                var nameBarTransform = duelEnemyBarName.transform;
                var nameTransform = duelEnemyName.transform;

                // The hero button sits 85 right of a reference button. In the wide layout that is
                // the help button, because ConfigureWide gave the speed button another parent. For
                // example, a reference x of 100 puts the hero at 185, the name bar at 330 and the
                // name text at 235.
                heroButtonTransform.localPosition = new Vector3((_isWide ? helpButton : speedButton).transform.localPosition.x + 85f, heroButtonTransform.localPosition.y, heroButtonTransform.localPosition.z);
                // Negating startScale.x mirrors the hero sprite, and each call flips it again; the
                // touch area is refreshed after the button moves.
                heroEnemy.startScale = new Vector2(-heroEnemy.startScale.x, heroEnemy.startScale.y);
                heroEnemyButton.GetComponent<TouchLayerArea>().RefreshLayer();

                duelOnlineStatus.startOffset.x = 53f;

                nameBarTransform.localPosition = new Vector3(heroButtonTransform.localPosition.x + 145f, nameBarTransform.localPosition.y, nameBarTransform.localPosition.z);
                nameTransform.localPosition = new Vector3(heroButtonTransform.localPosition.x + 50f, nameTransform.localPosition.y, nameTransform.localPosition.z);

                // With runes shown, the mana widgets take the slot next to the hero: icon at +62,
                // bar and text at +21 and +43 from the icon. The rating moves out to +138 with its
                // bar narrowed to 0.8. Without runes, the rating takes the near slot at +65.
                if (vars.showEnemyRunes)
                {
                    iconManaTransform.localPosition = new Vector3(heroButtonTransform.localPosition.x + 62f, iconManaTransform.localPosition.y, iconManaTransform.localPosition.z);
                    barManaTransform.localPosition = new Vector3(iconManaTransform.localPosition.x + 21f, barManaTransform.localPosition.y, barManaTransform.localPosition.z);
                    manaTransform.localPosition = new Vector3(iconManaTransform.localPosition.x + 43f, manaTransform.localPosition.y, manaTransform.localPosition.z);

                    iconRatingTransform.localPosition = new Vector3(heroButtonTransform.localPosition.x + 138f, iconRatingTransform.localPosition.y, iconRatingTransform.localPosition.z);
                    barRatingTransform.localScale = new Vector3(0.8f, barRatingTransform.localScale.y, barRatingTransform.localScale.z);
                    barRatingTransform.localPosition = new Vector3(iconRatingTransform.localPosition.x + 42f, barRatingTransform.localPosition.y, barRatingTransform.localPosition.z);
                    ratingTransform.localPosition = new Vector3(iconRatingTransform.localPosition.x + 20f, ratingTransform.localPosition.y, ratingTransform.localPosition.z);
                }
                else
                {
                    iconRatingTransform.localPosition = new Vector3(heroButtonTransform.localPosition.x + 65f, iconRatingTransform.localPosition.y, iconRatingTransform.localPosition.z);
                    barRatingTransform.localPosition = new Vector3(iconRatingTransform.localPosition.x + 50f, barRatingTransform.localPosition.y, barRatingTransform.localPosition.z);
                    ratingTransform.localPosition = new Vector3(iconRatingTransform.localPosition.x + 18f, ratingTransform.localPosition.y, ratingTransform.localPosition.z);
                }

                {
                    // Right anchoring makes the name and rating text end at their positions and
                    // extend leftward.
                    var textMesh = nameTransform.GetComponent<TextMesh>();
                    textMesh.anchor = TextAnchor.MiddleRight;
                }

                {
                    var textMesh = ratingTransform.GetComponent<TextMesh>();
                    textMesh.anchor = TextAnchor.MiddleRight;
                }
            }
            else if (vars.showEnemyRunes)
            {
                // Enemy on the right with runes shown: the rating bar narrows to 0.8 and the
                // rating bar, icon and text move left by 63, 60 and 69 from wherever they
                // currently are. With runes hidden on the right, nothing moves.
                barRatingTransform.localScale = new Vector3(0.8f, barRatingTransform.localScale.y, barRatingTransform.localScale.z);
                barRatingTransform.localPosition = new Vector3(barRatingTransform.localPosition.x - 63f, barRatingTransform.localPosition.y, barRatingTransform.localPosition.z);
                iconRatingTransform.localPosition = new Vector3(iconRatingTransform.localPosition.x - 60f, iconRatingTransform.localPosition.y, iconRatingTransform.localPosition.z);
                ratingTransform.localPosition = new Vector3(ratingTransform.localPosition.x - 69f, ratingTransform.localPosition.y, ratingTransform.localPosition.z);
            }
        }
    }
}
