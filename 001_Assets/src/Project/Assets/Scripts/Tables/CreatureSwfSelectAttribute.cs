/*
 * String selector whose FillItems adds no entries, so its list stays empty.
 */
using System.Collections.Generic;

public class CreatureSwfSelectAttribute : StringSelectAttribute
{
    public CreatureSwfSelectAttribute()
    {
    }

    public override void FillItems(List<KeyValuePair<string, string>> items)
    {
    }
}
