/// <summary>
/// Story pages unlock by the number of story puzzles solved perfectly: each page after the first
/// asks for four perfect puzzles more than the one before it.
/// </summary>
public static class ScoreConfig
{
	public const int PERFECTS_PER_PAGE = 4;

	public static int GetRequiredScoreForPageIndex(int pageIndex)
	{
		if (pageIndex <= 0)
		{
			return 0;
		}
		return pageIndex * PERFECTS_PER_PAGE;
	}
}
