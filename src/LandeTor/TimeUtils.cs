/*
 * Whole-second constants for converting minutes, hours and days into seconds.
 */
namespace LandeTor
{
	public static class TimeUtils
	{
		public const int SECONDS_IN_A_MINUTE = 60;
		public const int SECONDS_IN_AN_HOUR = SECONDS_IN_A_MINUTE * 60;
		public const int SECONDS_IN_A_DAY = SECONDS_IN_AN_HOUR * 24;
	}
}
