/*
 * Shows one language choice as a flag and title. Configure fills the slot, wires the tap handler
 * and marks it when it is the current locale. Tapping another language switches the locale and
 * loads "lobby".
 */
using RalteNex;
using UnityEngine;

public class LanguageSlot : MonoBehaviour
{
    public PPSprite languageIcon;
    public PPTextMesh languageTitle;
    public PPSpriteButton languageTag;
    public PPOpacityController opacityController;
    public PPSprite select;

    public void Configure( string flag, string tag, string title )
    {
        languageTitle.text = title;
        languageIcon.startSprite = flag;
        languageTag.Tag = tag;

        languageTag.Tap = OnTap;
        // Only the current locale's slot is disabled and gets the select sprite, placed at its
        // button with z raised by 0.5.
        if ( tag == Localization.GetLocaleCode( Localization.currentLocale ) )
        {
            languageTag.IsEnabled = false;
            var position = languageTag.transform.position;
            position.z = position.z + 0.5f;
            select.transform.position = position;
            select.opacity = 1;
        }
    }

    private void OnTap( PPButtonBase button )
    {
        // Tapping the current language does nothing.
        if ( Localization.GetLocaleCode( Localization.currentLocale ) != button.Tag )
        {
            Localization.currentLocale = Localization.ResolveCode( button.Tag );
            Loader.LoadLevel( "lobby" );
        }
    }
}
