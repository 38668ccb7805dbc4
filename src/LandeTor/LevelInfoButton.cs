namespace LandeTor
{
	/// <summary>
	/// The buttons of the level info overlay, as LevelInfoOverlay reports them.
	/// </summary>
	public enum LevelInfoButton
	{
		Level,
		Share,
		Duplicate,
		Favourite,
		Report,
		User,
		Delete,
		Publish,
		DeletePublished,
		AdminDelete,
		AdminPlusStar,
		AdminSubStar,
		AdminDailyQueue,
		AdminResetReports
	}
}
