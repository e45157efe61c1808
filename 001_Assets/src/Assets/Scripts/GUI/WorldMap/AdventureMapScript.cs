/*
 * World map script whose coroutines each take a trigger name. One unlocks the map, one grants the
 * faction's starter spell once and shows it, and one shows a news message keyed by the trigger.
 */
using System.Collections;
using BravelandOnline.Core;
using RalteNex;

namespace BravelandOnline
{
    public class AdventureMapScript : WorldMapScript
    {
        public static string FactionSpell(CreatureFaction faction)
        {
            // Northern maps to the wizard spell and Pirates to the pirate spell. Every other
            // faction gets the knights spell.
            return faction == CreatureFaction.Northern ? SpellTutorial.SpellWizard
                : faction == CreatureFaction.Pirates ? SpellTutorial.SpellPirates : SpellTutorial.SpellKnights;
        }

        private IEnumerator OpenMap(string trigger)
        {
            map.UnlockMap();
            yield break;
        }

        private IEnumerator GrantSpell(string trigger)
        {
            Player player = Player.current;
            string spell = FactionSpell(player.faction);
            // If the player already owns the spell, the coroutine ends without saving or showing
            // anything.
            if (player.GetAvailableSpell(spell) != null)
            {
                yield break;
            }

            player.spells.Add(new PlayerSpellData(spell, 0));
            player.Save(false);
            yield return map.ShowSpellInfo(spell, 0);
        }

        private IEnumerator TellNews(string trigger)
        {
            // The trigger's variable is cleared and saved before the message is shown.
            Player.current.variables[trigger] = false;
            Player.current.Save(false);
            yield return map.ShowMessage(Localization.GetMessage("AdventureMapScript." + trigger));
        }
    }
}
