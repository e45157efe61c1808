/*
 * Fills a string selector with every key of the creature immunities table, using each key as both
 * the stored value and the shown label.
 */
using System.Collections.Generic;

namespace BravelandOnline
{
    public class ImmunitiesListAttribute : StringSelectAttribute
    {
        public ImmunitiesListAttribute()
        {
        }

        public override void FillItems(List<KeyValuePair<string, string>> items)
        {
            foreach (string immunity in Core.Tables.CreatureImmunities.Keys)
            {
                items.Add(new KeyValuePair<string, string>(immunity, immunity));
            }
        }
    }
}
