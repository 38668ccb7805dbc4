namespace LandeTor
{
	/// <summary>
	/// What a page layout's pages hold: puzzles (PagesLayout) or players (UserPagesLayout).
	/// </summary>
	public enum PageType
	{
		Puzzle,
		User
	}
}
