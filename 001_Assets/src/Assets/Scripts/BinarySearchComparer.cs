/*
 * Delegate shapes for binary search comparisons against a value, either by item or by list index.
 */
using System.Collections.Generic;

public delegate int BinarySearchComparer<T1, T2>(T1 item, T2 value);

public delegate int BinarySearchIndexComparer<T1, T2>(IList<T1> list, int index, T2 value);
