/// <summary>
/// Names of the game's sound clips, loaded from Resources/Sounds by SoundManager. Groups are
/// arrays so callers can pick one entry or a random one.
/// </summary>
public static class Sounds
{
	public const string PATH = "Sounds/";

	public static readonly string[] BUTTONS_B =
	{
		"Button_B_1", "Button_B_2", "Button_B_3", "Button_B_4",
		"Button_B_5", "Button_B_6", "Button_B_7", "Button_B_8"
	};

	public static readonly string[] CLICKS = { "Click_1", "Click_2", "Click_3", "Click_4" };

	public static readonly string[] PAPER_FOLDS = { "PaperFold_1", "PaperFold_2", "PaperFold_3", "PaperFold_4" };

	public static readonly string[] PAGE_TURNS = { "PageTurn_1", "PageTurn_2", "PageTurn_3" };

	public static readonly string[] WHOOSHES = { "Whoosh_1", "Whoosh_2", "Whoosh_3" };

	public static readonly string[] FOLD_STARTS = { "FoldStart_1", "FoldStart_2", "FoldStart_3", "FoldStart_4" };

	public const string MUSIC_MAIN = "Music_Main";
}
