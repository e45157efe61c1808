/*
 * Fills an int selector with amulet kinds, where each key is the position in Tables.allAmuletKind
 * and each label is that kind's ToString text.
 */
using System.Collections.Generic;

public class AmuletKindSelectAttribute : IntSelectAttribute
{
    public AmuletKindSelectAttribute()
    {
    }

    public override void FillItems(List<KeyValuePair<int, string>> items)
    {
        for (int k = 0; k < BravelandOnline.Core.Tables.allAmuletKind.Length; k++)
        {
            items.Add(new KeyValuePair<int, string>(k, BravelandOnline.Core.Tables.allAmuletKind[k].ToString()));
        }
    }
}
