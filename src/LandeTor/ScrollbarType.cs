namespace LandeTor
{
	/// <summary>
	/// How a PageScrollbar draws its markers. MainMenu bars have no arrows; Stories markers carry
	/// the page's rank sticker and Ranks markers the page's highest rank.
	/// </summary>
	public enum ScrollbarType
	{
		LevelSelect,
		Stories,
		Ranks,
		MainMenu
	}
}
