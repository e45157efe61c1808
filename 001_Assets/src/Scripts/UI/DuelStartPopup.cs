/*
 * Pre-duel popup that lets the player page through ten army presets, shows the five picked units
 * of the current one, and starts the duel through onStart. Each page change writes the page back
 * to player.currentPreset and rebuilds the slots from the player's picked units, as does a
 * picked-units change reported by the player. Start and close are blocked on an empty preset, and
 * start also on a failed star check.
 */
using System;
using UnityEngine;
using RalteNex;
using BravelandOnline;
using BravelandOnline.Core;
using BravelandOnline.GUI;

namespace BravelandOnline
{
	public class DuelStartPopup : Popup
	{
		/// <summary>
		/// Both arrays are indexed [page][slot], 10 pages by 5 slots; PreparePresetPage fills only
		/// the current page's row.
		/// </summary>
		protected ArmySelectUnit[][]	_units;
		private CreatureMetadata[][]	_creatureSet;

		protected int	_currentPage;

		public ArmySelectUnit		unitPrototype;
		public Transform			unitContainer;
		public Shop2Popup			shopPopupPrototype;
		public PPTextMesh			presetPage;
		public PPButtonBase			closeButton;
		public PPSpriteButton		rightArrow;
		public PPSpriteButton		leftArrow;
		public PPSpriteButton		startButton;
		public PPSpriteButton		trimLeadership;
		public PPOpacityController	trimOpacity;
		public GameObject			trimLeadershipObject;
		public GameObject			trimLeadershipCommentObject;

		[NonSerialized]
		public Action				onStart;

		/// <summary>
		/// Read only in OnConfigure, so it takes effect only if set before that runs; true hides
		/// the trim toggle and moves the start button.
		/// </summary>
		[NonSerialized]
		public bool					hideTrim;

		protected override void OnConfigure()
		{
			base.transform.localPosition = new Vector3 (base.transform.localPosition.x, -37.0f, base.transform.localPosition.z);
			presetPage.opacity = 1.0f;

			_currentPage = player.currentPreset;
			presetPage.text = (_currentPage+1).ToString();

			_units = new ArmySelectUnit[10][];
			_creatureSet = new CreatureMetadata[10][];

			for (int i = 0; i < _creatureSet.Length; i++) 
			{
				_creatureSet [i] = new CreatureMetadata[5];
				_units[i] = new ArmySelectUnit[5];
			}
			leftArrow.Tap = (PPButtonBase b) =>
			{
				// At page 0 the label stays at 1 and the page is unchanged; otherwise the page is
				// decremented and shown one-based.
				presetPage.text = _currentPage == 0 ? "1" : (--_currentPage + 1).ToString();
				PreparePresetPage();
			};
			rightArrow.Tap = (PPButtonBase b) => 
			{
				presetPage.text = _currentPage == 9 ? 10.ToString() : (++_currentPage + 1).ToString();
				PreparePresetPage();
			};
			startButton.Tap = (PPButtonBase b) =>
			{
				// The duel starts only for a non-empty preset that passes CheckArmyStars, and
				// onStart runs after the popup is closed.
				if (EmptyPreset ())
				{
					AlertPopup.Create (Localization.GetMessage ("ArmySelectPopup.EmptyPreset"));
					return;
				}
				if (!CheckArmyStars ())
				{
					AlertPopup.Create (Localization.GetMessage ("DuelStartPopup.NineStars"));
					return;
				}
				Close ();
				onStart ();
			};
			PreparePresetPage();
			closeButton.Tap = OnCloseTap;

			if (trimLeadership)
			{
				trimLeadership.GetComponent <PPSprite>().opacity = player.duelSettings.pvpTrimLeadership ? 1.0f : 0.0f;

				if (hideTrim)
				{
					trimOpacity.opacity = 0.0f;
					startButton.transform.localPosition = new Vector3(0.0f, -107.0f, -1.0f);
				}
				else
				{
					trimLeadership.Tap = OnTrimLeadershipTap;
				}
			}

			// Paired with the RemoveListener in OnDestroy.
			player.onUnitsPickedChanged.AddListener(OnUnitsPickedChanged);
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			player.onUnitsPickedChanged.RemoveListener(OnUnitsPickedChanged);
		}

		private void OnTrimLeadershipTap (PPButtonBase obj)
		{
			PPSprite	sprite = obj.GetComponent <PPSprite>();

			player.duelSettings.pvpTrimLeadership = !player.duelSettings.pvpTrimLeadership;
			sprite.opacity = player.duelSettings.pvpTrimLeadership ? 1.0f : 0.0f;
		}

		private void PreparePresetPage ()
		{
			leftArrow.IsEnabled = _currentPage > 0;
			rightArrow.IsEnabled = _currentPage < 8;
			player.currentPreset = _currentPage;

			// Old slot objects are destroyed before the five new ones are built.
			foreach (Transform t in unitContainer.transform)
				Destroy (t.gameObject);

			int u = 0;
			// Orders columns outward from the middle: with 5 entries s = 2 and the loop yields {2,
			// 1, 3, 0, 4}, so slot 0 takes the centre column, slot 1 the one left of it, slot 2
			// right, slot 3 far left and slot 4 far right.
			int[] ARRAY = new int[5];
			int s = ARRAY.Length / 2;
			int d = -1;

			ARRAY [0] = s;
			for (int h = 1; h < ARRAY.Length; h++)
			{
				ARRAY [h] = s + d;
				d *= -1;
				if ((h % 2) == 0 && h > 1)
					 d--;
			}
			
			for (int i = 0; i < 5; i++) 
			{
				ArmySelectUnit	unit = Instantiate (unitPrototype);
				GameObject		par = new GameObject (i.ToString ());

				unit.transform.parent = par.transform;
				par.transform.parent = unitContainer;
				// x steps by 99 per column from ARRAY, so slot 3, in column 0, lands at -233.
				par.transform.localPosition = new Vector3 (-233 + ARRAY [u++] * 99, -141, -1);

				Transform trasform = unit.transform;

				trasform.parent = par.transform;
				trasform.localPosition = Vector3.zero;
				trasform.localScale = Vector3.one;
				_units[_currentPage][i] = unit;
				unit.opacityController.opacityController = opacityController;
				unit.Set ();
				unit.selected = OnSelectUnit;
			}
			for (int i = 0; i < 5; i++) 
			{
				PlayerUnitData data = player.GetPickedUnit (i);
				_creatureSet [_currentPage] [i] = data != null ?  CreatureMetadata.Find (data.name) : null;
				_units[_currentPage][i].Set (_creatureSet[_currentPage][i]);
				_units[_currentPage][i].opacityController.opacity = 1f;
				_units[_currentPage][i].starSprite.opacity = 0f;
				_units[_currentPage][i].starLabel.opacity = 0f;

				CreatureMetadata	creature;

				// An empty or unknown unit hides the shade and opens the shop on tap instead of
				// showing a count.
				if (data == null || (creature = CreatureMetadata.Find (data.name)) == null)
				{
					_units[_currentPage][i].shadeSprite.opacity = 0;
					_units[_currentPage][i].button.Tap = (PPButtonBase b) => Popup.Spawn (shopPopupPrototype);
				} 
				else 
				{
					int		morale;
					PlayerUnitData	spice = player.GetPickedUnit (i, out morale, -1);
					int		used = CreatureMetadata.ApplyMoralePenalty (creature.GetMaxCreatures (), morale);
					string	ht = CommonUI.current.negativeLightColor.ToHex();

					_units[_currentPage][i].countLabel.transform.localPosition = new Vector3(0, 0, -1.0f);
					// When the MoraleAmountPenalty entry at morale + 4 is negative, the label
					// shows amount over the used limit, with the amount in the warning color if
					// below it; otherwise the creature builds its own label.
					if (spice != null && 
					    spice.name == creature.className && 
					    CreatureMetadata.MoraleAmountPenalty[morale+4] < 0.0f)
					{
						_units[_currentPage][i].countLabel.text = string.Format (
							"<color=#{0}>{1}</color><color=#{3}>/{2}</color>",
							new object [] { data.GetAmount (morale) < used ? "ff9955" : ht, data.GetAmount (morale), used, ht });
					}
					else
					{
						_units[_currentPage][i].countLabel.text = creature.GetAmountLabel (data.GetAmount (morale), "#55d400", "#ff9955");
					}
				}
			}
		}

		private void OnCloseTap (PPButtonBase b)
		{
			if (EmptyPreset ())
			{
				AlertPopup.Create (Localization.GetMessage ("ArmySelectPopup.EmptyPreset"));
				return;
			}
			if (!isReady) return;
			Close ();
		}

		private void OnSelectUnit (ArmySelectUnit unit)
		{
			Popup.Spawn (shopPopupPrototype);
		}

		private bool EmptyPreset ()
		{
			// A preset counts as empty when none of the five creature entries on the current page
			// is set.
			for (int i = 0; i < 5; i++)
				if (_creatureSet[_currentPage][i])
					return false;

			return true;
		}

		/// <summary>
		/// Follows the player's current preset rather than the page shown here, then rebuilds.
		/// </summary>
		protected virtual void OnUnitsPickedChanged (Player player)
		{
			presetPage.text = (GlobalSingleton <Player>.current.currentPreset+1).ToString();
			_currentPage = GlobalSingleton <Player>.current.currentPreset;
			PreparePresetPage();
		}

		/// <summary>
		/// The base check always passes; subclasses can override it to enforce a star rule.
		/// </summary>
		protected virtual bool CheckArmyStars ()
		{
			return true;
		}
	}
}
