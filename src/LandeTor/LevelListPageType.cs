namespace LandeTor
{
	/// <summary>
	/// The kind of page a level select screen is showing, as IPagesLayout reports it: pages of
	/// puzzles or pages of users.
	/// </summary>
	public enum LevelListPageType
	{
		Pages,
		Users
	}
}
