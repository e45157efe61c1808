/*
 * Popup listing the resources a player may request from the clan. It fetches the list from the
 * server and builds each entry from a prototype into one of four row containers. Each entry's
 * result is wired back here. The first successful request runs OnComplete and closes the popup;
 * any failure, whether loading the list or sending a request, shows an alert and closes it.
 */
using UnityEngine;
using System;
using System.Collections;
using LitJson;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline {
    public class ClansAskResourcesPopup : Popup {
        [SerializeField] private PPButtonBase _closeButton;
        [SerializeField] private GameObject _resourceItemPrototype;
        [SerializeField] private GameObject _horizontalContainer;
        [SerializeField] private Transform _content;

        /// <summary>
        /// One row container per row index 0 to 3, created lazily the first time an item targets
        /// that row.
        /// </summary>
        private GameObject[] _verticalContainers;

        public Action OnComplete;
        /// <summary>
        /// Message id handed unchanged to every entry and sent with its request.
        /// </summary>
        public long fromMessageId;

        private bool _isLoadingItems;

        protected override void OnConfigure() {
            _closeButton.Tap = CloseHandler;

            _isLoadingItems = true;
            _verticalContainers = new GameObject[4];
            StartCoroutine( LoadResourcesItems() );
        }

        /// <summary>
        /// Reports the popup as loading until the item list has been populated.
        /// </summary>
        protected override bool CheckLoading() {
            return _isLoadingItems;
        }

        private IEnumerator LoadResourcesItems() {
            var loader = LoadingPopup.Create( Localization.GetMessage( "ClansAskResourcesPopup.LoadResources" ), 0.1F, 1F );

            using ( var r = GlobalSingleton<Remote>.current.GetAvaiableRequestItems() ) {
                // Polls once per frame until the request leaves the Working state.
                while ( r.status == RemoteRequestStatus.Working ) {
                    yield return null;
                }

                if ( r.status == RemoteRequestStatus.Complete ) {
                    var data = r.result;
                    PopulateWithItems( data );
                    _isLoadingItems = false;
                    loader.Close();
                } else {
                    var error = r.error;
                    loader.Close();
                    RequestFailed( error );
                }
            }
        }

        private void PopulateWithItems( JObject input ) {
            var items = input.Array( "items" );
            if (items != null && items.Count > 0) {
                // Items are walked from last to first, so within a row the entries are added in
                // the reverse of the server's order.
                for (var i = items.Count - 1; i >= 0; --i) {
                    var data = items[i];
                    var id = data.String( "id" ) ?? string.Empty;
                    var resId = data.String( "resId" ) ?? string.Empty;
                    // A missing amount or rating becomes -1.
                    var amount = data.Int( "amount", -1 );
					var rating = data.Int( "rating", -1 );
                    var row = data.Int( "row" );

                    // Rows above 3 have no container slot and are skipped.
                    if ( row > 3 ) continue;

                    if ( _verticalContainers[row] == null ) {
                        _verticalContainers[row] = Instantiate( _horizontalContainer, _content );
                        _verticalContainers[row].SetActive( true );
                    }

                    var resourceItem = Instantiate<GameObject>( _resourceItemPrototype, _verticalContainers[row].transform );
                    resourceItem.SetActive( true );

                    // The resource id is resolved to an index into Tables.ItemResources, whose
                    // entry gives the item its icon and identity.
                    var itemInfo = Tables.FindItemResourceIndex( resId );
                    var itemResInfo = Tables.ItemResources[itemInfo];
                    var itemController = resourceItem.GetComponent<ClansAskResourcesItem>();
				    itemController.Configure( id, itemResInfo, amount, rating, fromMessageId );
                    itemController.OnComplete = RequestCompleted;
                    itemController.OnFailed = RequestFailed;
                }
            }
        }

        private void RequestCompleted() {
            if ( OnComplete != null) {
                OnComplete.Invoke();
            }
            Close();
        }

        private void RequestFailed( RemoteError error ) {
            var errPeopleNotComing = Localization.GetMessage( "ClansAskResourcesPopup.AskError" );
            var errTryLater = Localization.GetMessage( "ClansAskResourcesPopup.TryLater" );
            var errAfter = Localization.GetMessage( "ClansAskResourcesPopup.AskAfter" );

            if ( error.code.Equals( "too_often" ) ) {
                // Both times come from the error's extra data; DateTime.MinValue marks a missing
                // value, and either one missing falls back to the generic retry message.
                var currentTime = error.extra.DateTimeUtc( "currentTime", DateTime.MinValue );
				var availableTime = error.extra.DateTimeUtc( "availableTime", DateTime.MinValue );

                if ( currentTime == DateTime.MinValue || availableTime == DateTime.MinValue ) {
                    AlertPopup.Create( errTryLater );
                } else {
                    // The wait is the whole-second difference: an available time 90 seconds after
                    // the current time gives 90, which MakeTime formats into the AskAfter text.
                    var seconds = (int)(availableTime - currentTime).TotalSeconds;
                    var time = Utilities.MakeTime( seconds );
                    AlertPopup.Create( string.Format( errAfter, time ) );
                }
            } else {
                AlertPopup.Create( errPeopleNotComing );
            }
            Close();
        }

        protected override void OnClose() {
            base.OnClose();
        }
    }
}
