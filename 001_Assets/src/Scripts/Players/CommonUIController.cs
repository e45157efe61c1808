/*
 * Shared UI configuration reached through CommonUI.current, which loads a prefab from Resources
 * and caches its component. The component holds popup prototypes, a palette of named colours and a
 * sprite bundle. The Make methods spawn a popup from the matching prototype through Popup.Spawn
 * and copy their arguments into its fields. The info, item, amulet, conversion and unit builders
 * also activate the popup before returning it. MakeInvalidVersionPopup instead builds a yes/no
 * prompt that can start the update flow.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline {
public class CommonUI : MonoBehaviour
{
	static CommonUI _current;
	public static CommonUI current {
		get {
			// Unity's bool check treats a missing or destroyed object as false, so the load is
			// tried again on the next access.
			if ( _current ) {
				return _current;
			}
			// Resources.Load returns the prefab asset itself, not a scene instance, so its
			// serialized values are read directly; if nothing is found at the path, the result is
			// null and the next access tries again.
			_current = Resources.Load<CommonUI>("Prefabs/CommonUI");
			return _current;
		}
	}

	[SerializeField] PPSpriteBundle _commonUIBundle;
	public PPSpriteBundle commonUIBundle { get { return _commonUIBundle; } }

	/// <summary>
	/// FormerlySerializedAs lets values stored under the older field name load into this field.
	/// </summary>
	[SerializeField] [FormerlySerializedAs("unitInfoFullPopupPrototype")] UnitInfoFullPopup _unitInfoFullPopupPrototype;
	[SerializeField] [FormerlySerializedAs("infoPopupPrototype")] InfoPopup _infoPopupPrototype;
	[SerializeField] ItemInfoPopup _itemInfoPopupPrototype;
	[SerializeField] ItemAccessoryInfoPopup _itemAmuletInfoPopupPrototype;
	[SerializeField] CraftAmuletInfoPopup _craftAmuletInfoPopupPrototype;
	[SerializeField] ItemConversionPopup _itemConversionPopupPrototype;
	[SerializeField] LevelUpPopup _levelUpPopupPrototype;
	[SerializeField] Shop2ChestResultPopup _chestResultPopupPrototype;
	[SerializeField] Shop2Popup _shop2PopupPrototype;

	/// <summary>
	/// Palette exposed read-only through the properties below; the values come only from the
	/// serialized prefab.
	/// </summary>
	[SerializeField] [FormerlySerializedAs("positiveColor")] Color _positiveColor;
	[SerializeField] [FormerlySerializedAs("negativeColor")] Color _negativeColor;
	[SerializeField] Color _positiveLightColor;
	[SerializeField] Color _negativeLightColor;
	[SerializeField] [FormerlySerializedAs("uiLightColor")] Color _uiLightColor;
	[SerializeField] [FormerlySerializedAs("uiDarkColor")] Color _uiDarkColor;
	[SerializeField] Color _uiLightGrayColor;
	[SerializeField] Color _uiDarkGrayColor;
	[SerializeField] Color _goldColor;
	[SerializeField] Color _lightGoldColor;
	[SerializeField] Color _diamondsColor;
	[SerializeField] Color _rareColor;
	[SerializeField] Color _rareRefillColor;
	[SerializeField] Color _eliteColor;
	[SerializeField] Color _legendaryColor;
	[SerializeField] Color _orangeColor;
	[SerializeField] Color _playerFieldColor;
	[SerializeField] Color _whiteColor;

	public Color positiveColor { get { return _positiveColor; } }
	public Color negativeColor { get { return _negativeColor; } }
	public Color positiveLightColor { get { return _positiveLightColor; } }
	public Color negativeLightColor { get { return _negativeLightColor; } }

	public Color uiDarkColor { get { return _uiDarkColor; } }
	public Color uiLightColor { get { return _uiLightColor; } }
	public Color uiLightGrayColor { get { return _uiLightGrayColor; } }
	public Color uiDarkGrayColor { get { return _uiDarkGrayColor; } }

	public Color goldColor { get { return _goldColor; } }
	public Color lightGoldColor { get { return _lightGoldColor; } }
	public Color diamondsColor { get { return _diamondsColor; } }

	public Color rareColor { get { return _rareColor; } }
	public Color rareRefillColor { get { return _rareRefillColor; } }
	public Color eliteColor { get { return _eliteColor; } }
	public Color legendaryColor { get { return _legendaryColor; } }
	public Color orangeColor { get { return _orangeColor; } }
	public Color playerFieldColor { get { return _playerFieldColor; } }
	public Color whiteColor { get { return _whiteColor; } }

	/// <summary>
	/// Shared builder for both info popup layouts: the fields are copied onto the spawned instance
	/// before it is activated, so they are in place when the popup starts up.
	/// </summary>
	InfoPopup MakeInfoPopupInternal(
		string title,
		string description,
		PPSpriteBundle iconSpriteBundle,
		string iconSprite,
		string comment,
		string costMana,
		string iconMana,
		string swfAsset,
		string swfAssetClip
	) {
		InfoPopup result = (InfoPopup)Popup.Spawn( _infoPopupPrototype );
		result.title = title;
		result.comment = comment;
		result.description = description;
		result.iconSpriteBundle = iconSpriteBundle;
		result.iconSprite = iconSprite;
		result.costMana = costMana;
		result.iconMana = iconMana;
		result.creatureSwf = swfAsset;
		result.assetName = swfAssetClip;

		result.gameObject.SetActive( true );
		return result;
	}

	public InfoPopup MakeInfoPopup( string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite, string comment = "" ) {
		// Sprite-icon variant: a null comment becomes empty, and the mana and animation fields are
		// left null or empty.
		return MakeInfoPopupInternal( title, description, iconSpriteBundle, iconSprite, comment ?? string.Empty, null, null, string.Empty, string.Empty );
	}

	public InfoPopup MakeInfoPopup( string title, string description, string swfAsset, string swfAssetClip ) {
		// Animation variant: shows the named clip of an animation asset in place of a sprite icon,
		// with no comment or mana.
		return MakeInfoPopupInternal( title, description, null, string.Empty, string.Empty, null, null, swfAsset, swfAssetClip );
	}

	public InfoPopup MakeSpellInfoPopup( string title, string description, PPSpriteBundle iconSpriteBundle, string iconSprite, string comment, int manaCost, string manaIcon = null ) {
		// A mana cost of 0 shows no cost text; any other value is written as its number, so 3
		// becomes "3".
		return MakeInfoPopupInternal( title, description, iconSpriteBundle, iconSprite, comment ?? string.Empty, manaCost != 0 ? manaCost.ToString() : string.Empty, manaIcon, null, null );
	}

	public ItemInfoPopup MakeItemInfoPopup( IPlayerItemData itemData, Item item, int itemLevel, bool onlyBaseEffect = true ) {
		ItemInfoPopup result = (ItemInfoPopup)Popup.Spawn( _itemInfoPopupPrototype );
		result.itemData = itemData;
		result.item = item;
		result.itemLevel = itemLevel;
		// onlyBaseEffect defaults to true when the caller omits it.
		result.onlyBaseEffect = onlyBaseEffect;

		result.gameObject.SetActive( true );
		return result;
	}

	public ItemAccessoryInfoPopup MakeItemAccessoryInfoPopup( IPlayerItemData itemData, Item item, int itemLevel, bool showPartical = false, int minLevel = 0 ) {
		ItemAccessoryInfoPopup result = (ItemAccessoryInfoPopup)Popup.Spawn( _itemAmuletInfoPopupPrototype );
		result.itemData = itemData;
		result.item = item;
		result.itemLevel = itemLevel;
		// minLevel is stored as startLevelShow; the particle flag and the start level default to
		// off and 0.
		result.startLevelShow = minLevel;
		result.showParticle = showPartical;

		result.gameObject.SetActive( true );
		return result;
	}

	public CraftAmuletInfoPopup MakeCraftAmuletInfoPopup( Item item, int itemLevelCraft, int itemLevelResult ) {
		CraftAmuletInfoPopup result = (CraftAmuletInfoPopup)Popup.Spawn( _craftAmuletInfoPopupPrototype );
		result.item = item;
		result.itemLevelCraft = itemLevelCraft;
		result.itemLevelResult = itemLevelResult;

		result.gameObject.SetActive( true );
		return result;
	}

	public ItemConversionPopup MakeItemConversionPopup(Item item, int itemLevel, CraftingRecipe recipe) {
		var result = (ItemConversionPopup)Popup.Spawn(_itemConversionPopupPrototype);
		result.item = item;
		result.itemLevel = itemLevel;
		result.recipe = recipe;

		result.gameObject.SetActive(true);
		return result;
	}

	/// <summary>
	/// Returns null for any rarity other than Rare, Elite and Legend, so callers keep their own
	/// default colour. Rare picks the refill colour when darkOnLight is true and rareColor
	/// otherwise; Elite and Legend ignore the flag.
	/// </summary>
	public Color? GetRarenessColor( CreatureRareness rarity, bool darkOnLight = true ) {
		switch ( rarity ) {
			case CreatureRareness.Rare:
				return darkOnLight ? rareRefillColor : rareColor;
			case CreatureRareness.Elite:
				return eliteColor;
			case CreatureRareness.Legend:
				return legendaryColor;
			default:
				return null;
		}
	}

	/// <summary>
	/// The spawned UnitInfoFullPopup is returned through the UnitInfoShortPopup type.
	/// </summary>
	public UnitInfoShortPopup MakeUnitInfoPopup( CreatureMetadata creatureMetadata ) {
		var result = (UnitInfoFullPopup)Popup.Spawn( _unitInfoFullPopupPrototype );
		result.creature = creatureMetadata;
		result.gameObject.SetActive( true );
		return result;
	}

	public LevelUpPopup MakeLevelUpPopup() {
		var result = (LevelUpPopup)Popup.Spawn( _levelUpPopupPrototype );
		return result;
	}

	/// <summary>
	/// Only results and type are set on the spawned popup here.
	/// </summary>
	public Shop2ChestResultPopup MakeChestResultPopup(List<ChestResult> results, ChestResultType type) {
		var result = (Shop2ChestResultPopup)Popup.Spawn( _chestResultPopupPrototype );
		result.results = results;
		result.type = type;
		return result;
	}

	public Shop2Popup MakeShop2Popup() {
		var result = (Shop2Popup)Popup.Spawn( _shop2PopupPrototype );
		return result;
	}

	public Popup MakeInvalidVersionPopup( string message = null, System.Action onClose = null ) {
		// Null or whitespace-only messages, judged by PPText.IsNullOrWhiteSpace or by trimming to
		// empty, fall back to the localized update message; any other message is trimmed as it is
		// checked.
		if ( PPText.IsNullOrWhiteSpace( message ) || ( message = message.Trim() ) == string.Empty ) {
			message = Localization.GetMessage( "CommonUI.UpdateApp" );
		}
		// A period is added only when the text does not already end in punctuation: "Please
		// update" becomes "Please update.", while "Update now!" stays as it is. The DoItNow text
		// is then appended after a space.
		if ( !char.IsPunctuation( message, message.Length -1 ) ) {
			message += ".";
		}
		message += " " + Localization.GetMessage( "Common.DoItNow" );

		var popup = PromptPopup.Create( message, 1F, 1F );
		popup.onResult = (p) => {
			// Yes starts the update; onClose then runs for every answer, Yes or not.
			if ( p.result == PromptPopupResult.Yes ) {
				UpdateGameScreen.LaunchUpdate();
			}
			if ( onClose != null ) {
				onClose();
			}
		};
		return popup;
	}
}}
