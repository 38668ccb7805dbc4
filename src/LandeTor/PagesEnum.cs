namespace LandeTor
{
	/// <summary>
	/// Short names for the layout page types a screen compares against.
	/// </summary>
	public static class PagesEnum
	{
		public const LevelListPageType Pages = LevelListPageType.Pages;
		public const LevelListPageType Users = LevelListPageType.Users;
	}
}
