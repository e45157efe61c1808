using System.Collections.Generic;

/// <summary>
/// Compares a list item with a searched value: negative while the item comes before it.
/// </summary>
public delegate int BinarySearchComparer<T1, T2>(T1 item, T2 value);

/// <summary>
/// Compares the list item at an index with a searched value: negative while the item comes before it.
/// </summary>
public delegate int BinarySearchIndexComparer<T1, T2>(IList<T1> list, int index, T2 value);
