/*
 * Popup telling the player whether the task can be changed now or only after a cooldown. While the
 * player's remaining cooldown is positive, a coroutine rewrites the time every frame and switches
 * the popup to the ready state when the cooldown reaches zero.
 */
using System;
using System.Collections;
using BravelandOnline;
using BravelandOnline.Core;
using RalteNex;
using UnityEngine;

public class CooldownTaskUpdatePopup : Popup {
	
	public PPTextMesh text;
	public PPTextMesh time;
	public PPOpacityController opacityTimer;
	public PPButtonBase okButton;

	[NonSerialized] public int numTask;

	IEnumerator _timeCorountine;

	protected override void OnConfigure() {
		base.OnConfigure();
		if ( GlobalSingleton<Player>.current.tasks.secondsToChange > 0F ) {
			text.text = Localization.GetMessage( "CooldownTaskUpdatePopup.ChangeTask" );
			// The null check keeps a repeated configuration from starting a second timer loop.
			if ( _timeCorountine == null ) {
				opacityTimer.opacity = 1F;
				StartCoroutine( _timeCorountine = TimeCoroutine() );
			}
		} else {
			text.text = Localization.GetMessage( "CooldownTaskUpdatePopup.UpdateTask" );
			opacityTimer.opacity = 0F;
		}
		okButton.Tap = CloseHandler;
	}

	IEnumerator TimeCoroutine() {
		while ( true ) {
			// Seconds are rounded: 0.4 becomes 0 and ends the wait, while 12.6 shows as 13.
			int time = Mathf.RoundToInt( GlobalSingleton<Player>.current.tasks.secondsToChange );
			if ( time <= 0 ) {
				// Clearing the field lets a later OnConfigure start a new timer.
				_timeCorountine = null;
				text.text = Localization.GetMessage( "CooldownTaskUpdatePopup.UpdateTask" );
				opacityTimer.opacity = 0F;
				yield break;
			}
			this.time.text = Utilities.MakeTime( time );
			yield return null;
		}
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if ( _timeCorountine != null ) {
			StopCoroutine( _timeCorountine );
		}
	}
}
