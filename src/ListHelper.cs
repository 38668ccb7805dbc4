using System.Collections.Generic;

/// <summary>
/// Small list utilities.
/// </summary>
public static class ListHelper
{
	/// <summary>
	/// Shuffles the list in place (Fisher-Yates), drawing from UnityEngine.Random.
	/// </summary>
	public static void Shuffle<T>(List<T> list)
	{
		if (list == null)
			return;

		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// Adds every given item, in order.
	/// </summary>
	public static void AddMany<T>(this List<T> list, params T[] items)
	{
		if (items == null)
			return;

		list.AddRange(items);
	}
}
