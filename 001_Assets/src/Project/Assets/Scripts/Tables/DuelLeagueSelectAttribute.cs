/*
 * Fills an int selector with duel leagues, where each key is the index in Tables.Leagues and each
 * label is that league's localized title.
 */
using System.Collections.Generic;

public class DuelLeagueSelectAttribute : IntSelectAttribute
{
    public DuelLeagueSelectAttribute()
    {
    }

    public override void FillItems(List<KeyValuePair<int, string>> items)
    {
        for (int k = 0; k < BravelandOnline.Core.Tables.Leagues.Length; k++)
        {
            items.Add(new KeyValuePair<int, string>(k, BravelandOnline.Core.Tables.Leagues[k].GetLocalizedTitle()));
        }
    }
}
