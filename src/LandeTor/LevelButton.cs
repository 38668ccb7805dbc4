namespace LandeTor
{
	/// <summary>
	/// The buttons of the level screen, as LevelBuilderButton reports them.
	/// </summary>
	public enum LevelButton
	{
		Home,
		Tips,
		Moves,
		Mode,
		Restart,
		Tools,
		Save,
		Test,
		Done,
		Palette,
		Publish,
		Edit
	}
}
