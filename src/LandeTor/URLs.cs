namespace LandeTor
{
	/// <summary>
	/// Web addresses the game opens.
	/// </summary>
	public static class URLs
	{
		// The store page where players leave a review.
		public const string KAMI_2_WEB_LINK = "https://example.com/game/review";
	}
}
