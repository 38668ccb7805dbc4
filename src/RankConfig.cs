/// <summary>
/// Thresholds of the counted rank pages: entry i of a page's rank list is earned once the count
/// reaches tier i (daily puzzles perfected, explore puzzles perfected, best endless streak).
/// </summary>
public static class RankConfig
{
	public static readonly int[] DAILY_TIERS = { 1, 5, 10, 20, 35, 50, 75, 100, 150 };
	public static readonly int[] EXPLORE_TIERS = { 1, 5, 10, 25, 50, 100, 200, 350, 500 };
	public static readonly int[] ENDLESS_TIERS = { 1, 3, 5, 10, 15, 20, 30, 40, 50 };
}
