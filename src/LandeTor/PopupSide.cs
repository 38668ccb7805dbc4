namespace LandeTor
{
	/// <summary>
	/// Button positions of a two-button popup, as the index its callback receives.
	/// </summary>
	public enum PopupSide
	{
		Left,
		Right
	}
}
