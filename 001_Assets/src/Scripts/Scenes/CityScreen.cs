/*
 * City hub screen. After the base start waits for the player to load, it picks random city music,
 * binds each button to a popup or a scene change, hides the loading screen and shows received
 * parcels. Button handlers check controlsLocked. Its lock overrides also toggle the top bars, so
 * popup locking from GameScreen disables them too.
 */
using System.Collections;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline
{
    public class CityScreen : MetagameScreen
    {
        public static bool isStartGame;

        /// <summary>
        /// Null when the active screen is not a CityScreen.
        /// </summary>
        public static new CityScreen current
        {
            get { return GameScreen.current as CityScreen; }
        }

        public TopBars topBars;
        public PPButtonBase mapButton;
        public PPButtonBase duelButton;
        public PPButtonBase raidbossButton;
        public PPButtonBase chestsButton;
        public PPButtonBase diamondShopButton;
        public PPButtonBase goldShopButton;
        public PPButtonBase clansButton;
        public PPButtonBase offersButton;

        protected override IEnumerator Start()
        {
            // Running the base enumerator inline keeps its wait for player loading inside this
            // coroutine, so nothing below runs before the player is loaded.
            IEnumerator baseStart = base.Start();
            while (baseStart.MoveNext())
                yield return baseStart.Current;

            // Random.Range with ints excludes the upper bound, so the index stays within
            // CityMusic.
            PPSoundManager.current.PlayMusic(Tables.CityMusic[Random.Range(0, Tables.CityMusic.Length)], true);
            mapButton.Tap = b => Leave("adventure");
            duelButton.Tap = b => Open(() => DuelBattleConfiguration.OpenDuelStartPopup());
            raidbossButton.Tap = b => Open(() => DuelBattleConfiguration.OpenRaidbossStartPopup());
            chestsButton.Tap = b => Open(() => CommonUI.current.MakeShop2Popup());
            diamondShopButton.Tap = b => Open(() => DiamondShopPopup.SpawnDiamondShop());
            goldShopButton.Tap = b => Open(() => CurrencyShopPopup.SpawnGoldShop());
            clansButton.Tap = b => Open(() => ClansPopupClan.Spawn());
            offersButton.Tap = b => Open(() => CreatureOfferAnimationPopup.SpawnOffers());

            yield return Loader.FinishLoading().Hide();
            // Cleared only once the loading screen has faded out.
            isStartGame = false;
            StartCoroutine(ParcelConsumedResult.ReceiveAndShow(true));
        }

        private void Open(System.Action open)
        {
            if (!controlsLocked)
                open();
        }

        private void Leave(string scene)
        {
            if (controlsLocked)
                return;
            // Locking first makes repeated taps during the load delay do nothing.
            LockControls();
            Loader.LoadLevel(scene);
        }

        protected override void LockControls()
        {
            base.LockControls();
            topBars.SetControlsEnabled(false);
        }

        protected override void UnlockControls()
        {
            base.UnlockControls();
            topBars.SetControlsEnabled(true);
        }
    }
}
