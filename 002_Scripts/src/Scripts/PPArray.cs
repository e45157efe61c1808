/*
 * Resizes arrays by replacing them with new copies through ref parameters, so other references
 * keep the old array and its contents, and fills ranges by doubling copies.
 */
using System;

public static class PPArray
{
	public static void Append<T>(ref T[] array, T item)
	{
		if (array == null)
		{
			array = new T[] { item };
		}
		else
		{
			T[] newArray = new T[array.Length + 1];
			Array.Copy(array, newArray, array.Length);
			newArray[array.Length] = item;
			array = newArray;
		}
	}

	/// <summary>
	/// Example: length 4 with i = 1 copies element 0, then elements 2 and 3 into slots 1 and 2.
	/// </summary>
	public static void RemoveAt<T>(ref T[] array, int i, bool makeNullOnEmpty = false)
	{
		if (array == null) throw new ArgumentNullException("array");
		if (i < 0 || i >= array.Length) throw new ArgumentOutOfRangeException("i");
		if (array.Length == 1)
		{
			array = makeNullOnEmpty ? null : new T[0];
			return;
		}

		T[] newArray = new T[array.Length - 1];
		if (i > 0)
		{
			Array.Copy(array, newArray, i);
		}
		if (i < newArray.Length)
		{
			Array.Copy(array, i + 1, newArray, i, newArray.Length - i);
		}
		array = newArray;
	}

	public static void Fill<T>(T[] array, T value)
	{
		Fill(array, value, 0, array.Length);
	}

	public static void Fill<T>(T[] array, T value, int startIndex, int length)
	{
		if (length <= 0)
		{
			return;
		}
		array[startIndex] = value;

		int blit;
		int half = length / 2;
		// Each pass copies the filled prefix right after itself; for length 5, blit runs 1 then 2
		// to fill four slots, and the last copy fills the slot at index 4.
		for (blit = 1; blit <= half; blit *= 2)
		{
			Array.Copy(array, startIndex, array, startIndex + blit, blit);
		}
		Array.Copy(array, startIndex, array, startIndex + blit, length - blit);
	}
}
