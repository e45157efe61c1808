/*
 * Popup for acting on one clan member. It shows the member's name and role, and enables the
 * promote, demote and kick buttons from the viewer's permission flags. After a confirmation
 * prompt, it sends the chosen action to the server. The caller must set the non-serialized fields
 * before configuration, because OnConfigure and the permission checks read them. One _locking flag
 * keeps a single prompt or request pending at a time; it is cleared when a prompt is declined or
 * when ChangeRoleCoroutine ends, which also closes the popup.
 */
using System.Collections;
using UnityEngine;
using LitJson;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;

public class ClansPopupSetting : Popup {

	public PPSpriteButton closeButton;
	public PPSpriteButton promoteButton;
	public PPSpriteButton demoteButton;
	public PPSpriteButton kickButton;

	public PPTextMesh nameText;
	public PPTextMesh roleText;

	/// <summary>
	/// Clan list popup that is patched with the server's changes after a successful action; when it
	/// is null or destroyed, only the alert is shown.
	/// </summary>
	[System.NonSerialized] public ClansPopupClan popupClan;

	[System.NonSerialized] public string changedPlayerName;
	[System.NonSerialized] public ClanRole changedPlayerRole;
	[System.NonSerialized] public int changedPlayerId;
	[System.NonSerialized] public ClanRole playerCurrentRole;
	/// <summary>
	/// Permission flags of the viewing player, ANDed with the per-role tables in the isAllowed
	/// checks.
	/// </summary>
	[System.NonSerialized] public ClanPermissions law;

	IEnumerator _changeRoleCoroutine;
	/// <summary>
	/// Set when a confirmation prompt opens and held through the server request, so repeated taps
	/// cannot stack prompts or send the same action twice.
	/// </summary>
	bool _locking;

	protected override void OnConfigure() {
		closeButton.Tap = CloseHandler;

		nameText.text = Utilities.ScaleStringWidth( changedPlayerName, 18 );
		// The role's integer value indexes the colour table, so the table needs an entry for every
		// role value.
		roleText.color = Tables.ClansColorRole[(int)changedPlayerRole];
		roleText.text = Localization.GetMessage( "Common." + changedPlayerRole.ToString() );

		promoteButton.IsEnabled = isAllowedPromote();
		demoteButton.IsEnabled = isAllowedDemote();
		kickButton.IsEnabled = isAllowedKick();

		promoteButton.Tap = OnTapPromoteButton;
		demoteButton.Tap = OnTapDemoteButton;
		kickButton.Tap = OnTapKickButton;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		// Stops a request loop that is still running, so it neither touches this popup's fields
		// nor calls Close after destruction.
		if ( _changeRoleCoroutine != null ) {
			StopCoroutine( _changeRoleCoroutine );
		}
	}

	void OnTapPromoteButton( PPButtonBase b ) {
		if ( _locking ) {
			return;
		}
		_locking = true;

		var msg = string.Format( Localization.GetMessage( "ClansPopupSetting.WantToUp" ), changedPlayerName );
		var prompt = PromptPopup.Create( msg, 1f, 1f );
		prompt.onResult = ( p ) => {
			// Promoting a ViceLeader while the viewer is the Leader asks a second time with the
			// LostClanleaderRole message; declining either prompt releases the lock without
			// sending anything.
			if ( p.result == PromptPopupResult.Yes && playerCurrentRole == ClanRole.Leader && changedPlayerRole == ClanRole.ViceLeader ) {
				msg = string.Format( Localization.GetMessage( "ClansPopupSetting.LostClanleaderRole" ), changedPlayerName );
				var prompt2 = PromptPopup.Create( msg, 1f, 1f );
				prompt2.onResult = ( pop ) => {
					if ( pop.result == PromptPopupResult.Yes ) {
						StartCoroutine( _changeRoleCoroutine = ChangeRoleCoroutine( "promote", changedPlayerId, GlobalSingleton<Player>.current.cache.name ) );
					} else {
						_locking = false;
					}
				};
			} else if ( p.result == PromptPopupResult.Yes ) {
				StartCoroutine( _changeRoleCoroutine = ChangeRoleCoroutine( "promote", changedPlayerId, GlobalSingleton<Player>.current.cache.name ) );
			} else {
				_locking = false;
			}
		};
	}

	void OnTapDemoteButton( PPButtonBase b ) {
		if ( _locking || !isAllowedDemote() ) {
			return;
		}
		_locking = true;

		var msg = string.Format( Localization.GetMessage( "ClansPopupSetting.WantToDown" ), changedPlayerName );
		var prompt = PromptPopup.Create( msg, 1f, 1f );
		prompt.onResult = ( p ) => {
			if ( p.result == PromptPopupResult.Yes ) {
				StartCoroutine( _changeRoleCoroutine = ChangeRoleCoroutine( "demote", changedPlayerId, GlobalSingleton<Player>.current.cache.name ) );
			} else {
				_locking = false;
			}
		};
	}

	void OnTapKickButton( PPButtonBase b ) {
		if ( _locking ) {
			return;
		}
		_locking = true;

		var msg = string.Format( Localization.GetMessage( "ClansPopupSetting.WantToExpel" ), changedPlayerName );
		var prompt = PromptPopup.Create( msg, 1f, 1f );
		prompt.onResult = ( p ) => {
			if ( p.result == PromptPopupResult.Yes ) {
				StartCoroutine( _changeRoleCoroutine = ChangeRoleCoroutine( "kick", changedPlayerId, GlobalSingleton<Player>.current.cache.name ) );
			} else {
			_locking = false;
			}
		};
	}

	IEnumerator ChangeRoleCoroutine( string action, int id, string who ) {
		var loading = LoadingPopup.Create( Localization.GetMessage( "ClansPopupSetting.Processing" ), 0.5f, 1f );
		using ( var r = GlobalSingleton<Remote>.current.MemberClan( action, id ) ) {
			while ( r.status == RemoteRequestStatus.Working ) {
				yield return null;
			}
			loading.Close();

			// Waits until the loading popup is really destroyed (Unity's null check on the object)
			// so the result alert does not open underneath it.
			while ( loading ) {
				yield return null;
			}

			if ( r.status == RemoteRequestStatus.Complete ) {
				if ( action == "promote" ) {
					AlertPopup.Create( string.Format( Localization.GetMessage( "ClansPopupSetting.Promote" ), changedPlayerName ) );
				} else if ( action == "demote" ) {
					AlertPopup.Create( string.Format( Localization.GetMessage( "ClansPopupSetting.Demote" ), changedPlayerName ) );
				} else {
					AlertPopup.Create( string.Format( Localization.GetMessage( "ClansPopupSetting.Expel" ), changedPlayerName ) );
				}

				if ( popupClan ) {
					if ( action == "kick" ) {
						popupClan.KickParticipants( id );
					} else {
						// Promote and demote answers carry a "changes" array of id and role
						// entries, which may cover more than one member; each entry is applied to
						// the list in turn, and a missing or empty array leaves the list
						// unchanged.
						var results = r.result.Array( "changes" );
						if ( results != null && results.Count > 0 ) {
							for ( var i = 0; i < results.Count; ++i ) {
								var data = results[i];
								popupClan.UpdateParticipants( data.Int( "id" ), data.Int( "role" ) );
							}
						}
					}
				}
			} else if ( r.error.code == "unknown_action" ) {
				// Known server error codes map to specific messages; "not_allowed" and "bad_state"
				// share one, and any other code falls back to the network message.
				AlertPopup.Create( Localization.GetMessage( "ClansPopupSetting.UnknownOperation" ) );
			} else if ( r.error.code == "not_found" ) {
				AlertPopup.Create( Localization.GetMessage( "ClansPopupSetting.CantProcess" ) );
			} else if ( r.error.code == "not_allowed" || r.error.code == "bad_state" ) {
				AlertPopup.Create( Localization.GetMessage( "ClansPopupSetting.NotAllowed" ) );
			} else if ( r.error.code == "max_players" ) {
				AlertPopup.Create( Localization.GetMessage( "ClansPopupSetting.FullClan" ) );
			} else {
				AlertPopup.Create( Localization.GetMessage( "ClansPopupSetting.NetworkNotReachable" ) );
			}
		}
			// Runs after success and failure alike: the lock and the coroutine field are cleared
			// and the popup closes, so the member must be reopened for another action.
			_locking = false;
		_changeRoleCoroutine = null;

		Close();
	}

	/// <summary>
	/// All three checks follow the same rule. The table entry for the target's current role names
	/// the flag required, and NotAllowed means the action is never offered for that role. Otherwise
	/// the action is allowed when law contains that flag: with entry X and law including X, the AND
	/// is nonzero and the result is true.
	/// </summary>
	bool isAllowedDemote() {
		return ClansConfiguration.PermissionDemote[(int)changedPlayerRole] != ClanPermissions.NotAllowed
				&& ( law & ClansConfiguration.PermissionDemote[(int)changedPlayerRole] ) != 0;
	}

	bool isAllowedPromote() {
		return ClansConfiguration.PermissionPromote[(int)changedPlayerRole] != ClanPermissions.NotAllowed
				&& ( law & ClansConfiguration.PermissionPromote[(int)changedPlayerRole] ) != 0;
	}

	bool isAllowedKick() {
		return ClansConfiguration.PermissionKick[(int)changedPlayerRole] != ClanPermissions.NotAllowed
				&& ( law & ClansConfiguration.PermissionKick[(int)changedPlayerRole] ) != 0;
	}
}
