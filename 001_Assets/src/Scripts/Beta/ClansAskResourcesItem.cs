/*
 * One requestable resource entry. Configure fills its icon and amount text and picks what a tap
 * does from the player's rating. A tap sends a single request to the server and reports the
 * outcome through OnComplete or OnFailed for the owning popup to handle.
 */
using UnityEngine;
using System;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;

public class ClansAskResourcesItem : MonoBehaviour
{
    [SerializeField] private PPSprite _icon;
    [SerializeField] private PPTextMesh _text;
    [SerializeField] private GameObject _rating;
    [SerializeField] private PPTextMesh _ratingText;
    [SerializeField] private PPButtonBase _button;

    public Action OnComplete;
    public Action<RemoteError> OnFailed;

    private string _id;
    private Tables.ItemResourceInfo _resourceInfo;	
	private int _itemRating;
	private long _fromMessageId;

    public void Configure(string id, Tables.ItemResourceInfo resourceInfo, int amount, int rating, long fromMessageId) {
        _id = id;
        _resourceInfo = resourceInfo;
        _itemRating = rating;
        _fromMessageId = fromMessageId;

        _icon.startSprite = _resourceInfo.Icon;
        // The icon is drawn at 1.2 times the table's scale on both axes.
        _icon.startScale = new Vector2( _resourceInfo.iconScale * 1.2f, _resourceInfo.iconScale * 1.2f );

        _text.text = Localization.GetMessage( "ClansAskResourcesItem.Ask" ) + amount;

        // A player whose rating is below the item's requirement sees the required rating instead
        // of the amount, and a tap only shows a low-rating alert; a rating of -1 from missing data
        // is passed by any player rating of -1 or more.
        if ( GlobalSingleton<Player>.current.cache.rating < _itemRating ) {
            _text.gameObject.SetActive( false );
            _rating.SetActive( true );
            _ratingText.text = _itemRating.ToString();
            _button.Tap = ButtonPressedNoRating;
        } else {
            _text.gameObject.SetActive( true );
            _rating.SetActive( false );
            _button.Tap = ButtonPressed;
        }
    }

    private void ButtonPressedNoRating( PPButtonBase obj ) {
        AlertPopup.Create( Localization.GetMessage( "ClansAskResourcesItem.LowRating" ) );
    }

    private void ButtonPressed( PPButtonBase obj ) {
        StartCoroutine( SendResourcesRequest() );
    }

    private IEnumerator SendResourcesRequest() {		
        var loader = LoadingPopup.Create( Localization.GetMessage( "ClansAskResourcesItem.AskResource" ), 0.1F, 1F );

        // Sends this entry's id together with the originating message id.
        using ( var r = GlobalSingleton<Remote>.current.ClanSendResourceRequest( _id, _fromMessageId ) ) {
            while ( r.status == RemoteRequestStatus.Working ) {
                yield return null;
            }

            if ( r.status == RemoteRequestStatus.Complete ) {
                // The success alert appends the resource's localized title, looked up as
                // "ItemResources.<Id>.Title".
                AlertPopup.Create( Localization.GetMessage( "ClansAskResourcesItem.YouAsk" ) + Localization.GetMessage( "ItemResources." + _resourceInfo.Id + ".Title" ) );
                if ( OnComplete != null ) {
                    OnComplete();
                }
            } else {
                var error = r.error;
                if ( OnFailed != null ) {
                    OnFailed( error );
                }
            }
        }
        // The loader is closed after the request is disposed, on both outcomes.
        loader.Close();
    }
}
