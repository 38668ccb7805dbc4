namespace LandeTor
{
	/// <summary>
	/// The menu entries. The first seven are also the main menu's button indices: 0 is the intro
	/// icon, 1 to 6 the mode buttons in the order they are laid out.
	/// </summary>
	public enum MenuState
	{
		MainMenu,
		Story,
		Endless,
		DailyChallenge,
		UserLevels,
		Workshop,
		Competition,
		Settings,
		StoryAdmin,
		DailyAdmin,
		Kami
	}
}
