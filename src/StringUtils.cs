using System.Text;

/// <summary>
/// String helpers for level codes and countdowns.
/// </summary>
public static class StringUtils
{
	/// <summary>
	/// 0 to 25 become 'a' to 'z', 26 to 51 become 'A' to 'Z'. A letter never counts as a digit, so
	/// it can close a run of digits in a level code.
	/// </summary>
	public static char IntToLetter(int value)
	{
		if (value >= 0 && value < 26)
			return (char)('a' + value);
		if (value >= 26 && value < 52)
			return (char)('A' + value - 26);
		return '?';
	}

	/// <summary>
	/// Inverse of IntToLetter; any other character gives -1.
	/// </summary>
	public static int LetterToInt(char letter)
	{
		if (letter >= 'a' && letter <= 'z')
			return letter - 'a';
		if (letter >= 'A' && letter <= 'Z')
			return letter - 'A' + 26;
		return -1;
	}

	/// <summary>
	/// Formats a number of seconds as a clock. Larger units that are not shown are folded into the
	/// largest one shown: 3725 seconds with minutes only gives "62:05", with hours "1:02:05".
	/// Without minutes the plain seconds are returned.
	/// </summary>
	public static string FormatTime(int totalSeconds, bool showMinutes, bool showHours, bool showDays)
	{
		if (totalSeconds < 0)
			totalSeconds = 0;

		int days = totalSeconds / 86400;
		int hours = (totalSeconds / 3600) % 24;
		int minutes = (totalSeconds / 60) % 60;
		int seconds = totalSeconds % 60;

		if (!showDays)
		{
			hours += days * 24;
			days = 0;
		}
		if (!showHours)
		{
			minutes += hours * 60;
			hours = 0;
		}
		if (!showMinutes)
		{
			return (seconds + minutes * 60).ToString();
		}

		StringBuilder builder = new StringBuilder();
		bool leading = false;
		if (showDays && days > 0)
		{
			builder.Append(days).Append(':');
			leading = true;
		}
		if (showHours && (hours > 0 || leading))
		{
			builder.Append(leading ? hours.ToString("00") : hours.ToString()).Append(':');
			leading = true;
		}
		builder.Append(leading ? minutes.ToString("00") : minutes.ToString()).Append(':');
		builder.Append(seconds.ToString("00"));
		return builder.ToString();
	}
}
