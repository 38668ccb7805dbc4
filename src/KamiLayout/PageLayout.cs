namespace KamiLayout
{
	/// <summary>
	/// Where pages of content sit: side by side, one screen width apart.
	/// </summary>
	public static class PageLayout
	{
		public static float PageX(int pageIndex)
		{
			return AbstractScreen.SCREEN_WIDTH * pageIndex;
		}

		/// <summary>
		/// The x of a page relative to the page in view.
		/// </summary>
		public static float PageX(int pageIndex, int pageInView)
		{
			return PageX(pageIndex - pageInView);
		}
	}
}
