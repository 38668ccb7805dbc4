/*
 * Shortens ints to at most one decimal with a K, M or B suffix. Values under 1000, including
 * negatives, print unchanged.
 */
using UnityEngine;

public static class NumberFormat
{
	public static string Format(int value)
	{
		if (value >= 1000 && value < 1000000)
		{
			return Format(value, 1000, "K");
		}
		else if (value >= 1000000 && value < 1000000000)
		{
			return Format(value, 1000000, "M");
		}
		else if (value >= 1000000000)
		{
			return Format(value, 1000000000, "B");
		}
		else
		{
			return value.ToString();
		}
	}

	private static string Format(int value, int max, string suffix)
	{
		// Integer division gives the whole part, and the remainder divided by a tenth of max gives
		// one truncated digit. Example: 1550 gives 1 and 550/100 = 5, so "1.5K"; 2000 gives "2K";
		// 1999 gives "1.9K".
		string a = Mathf.Floor((value / max)).ToString();
		int b = (int)Mathf.Floor((value % max) / (max / 10f));
		if (b == 0)
		{
			a = a + suffix;
		}
		else
		{
			a = a + "." + b + suffix;
		}
		return a;
	}
}
