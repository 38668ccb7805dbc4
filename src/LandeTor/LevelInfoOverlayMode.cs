namespace LandeTor
{
	/// <summary>
	/// Which controls the level info overlay shows for the focused level; None shows no overlay
	/// buttons, and a level of that kind opens without being focused first.
	/// </summary>
	public enum LevelInfoOverlayMode
	{
		None,
		LocalWorkshop,
		AdminEdit,
		OnlineSelf,
		OnlineOther,
		OnlineProfile
	}
}
