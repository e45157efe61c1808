/*
 * Small cost display that writes a number and, for a GameCost, also picks the currency icon, then
 * re-runs the horizontal layout so icon and label stay packed after the text width changes.
 */
using BravelandOnline;
using BravelandOnline.Core;
using UnityEngine;

namespace BravelandOnline {
	[RequireComponent(typeof(PPAutoHorizontalLayout))]
	public class CostGroup : MonoBehaviour {
		public PPSprite icon;
		public PPTextMesh label;

		PPAutoHorizontalLayout _layout;

		void Awake() {
			_layout = GetComponent<PPAutoHorizontalLayout>();
		}

		public void Set(int value) {
			label.text = value.ToString();
			if ( _layout ) {
				_layout.Layout();
			}
		}

		public void Set(GameCost cost) {
			if ( icon ) {
				// Diamonds play the "diamond" sprite; every other currency falls to the default
				// and shows "coin".
				switch ( cost.currency ) {
					default:
						icon.Play( "coin" );
						break;
					case GameCurrency.Diamonds:
						icon.Play( "diamond" );
						break;
				}
			}
			label.text = cost.value.ToString();
			if ( _layout ) {
				_layout.Layout();
			}
		}
	}
}
