namespace LandeTor
{
	/// <summary>
	/// What the game offers before the full game is unlocked: the first story pages, the daily
	/// challenge and the public puzzles. The builder needs the full game.
	/// </summary>
	public static class DemoConfig
	{
		public const int STORY_PAGES_INCLUDED = 2;
		public const bool PUBLIC_INCLUDED = true;
		public const bool WORKSHOP_INCLUDED = false;
		public const bool DAILY_CHALLENGE_INCLUDED = true;
	}
}
