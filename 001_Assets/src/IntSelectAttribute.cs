/*
 * PropertyAttribute whose FillItems adds nothing here; being virtual, subclasses can override it
 * to supply int-label pairs.
 */
using System.Collections.Generic;
using UnityEngine;

public class IntSelectAttribute : PropertyAttribute
{
    public virtual void FillItems(List<KeyValuePair<int, string>> items){}
}
