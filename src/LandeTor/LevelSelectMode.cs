namespace LandeTor
{
	/// <summary>
	/// Which list a level select screen shows. Default is the story list; Private and Published
	/// are the player's workshop and published puzzles; the Admin modes are admin-only lists.
	/// </summary>
	public enum LevelSelectMode
	{
		Default,
		Private,
		Published,
		OnlineNewest,
		OnlinePopular,
		Favourites,
		Username,
		Following,
		AdminPalette,
		AdminMoves,
		AdminAllTime,
		AdminQuality,
		AdminReports,
		Endless
	}
}
