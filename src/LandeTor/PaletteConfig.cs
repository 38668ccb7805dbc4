using System.Collections.Generic;

namespace LandeTor
{
	/// <summary>
	/// The builder palettes that completing story pages unlocks: completing the page count listed
	/// unlocks the palette beside it.
	/// </summary>
	public static class PaletteConfig
	{
		private static readonly Dictionary<int, string> PALETTES_BY_PAGES = new Dictionary<int, string>
		{
			{ 4, "Story4" },
			{ 8, "Story8" },
			{ 12, "Story12" },
			{ 16, "Story16" }
		};

		/// <summary>
		/// The palette unlocked on reaching exactly this many completed pages, or null.
		/// </summary>
		public static string GetPaletteForPagesUnlocked(int pagesComplete)
		{
			string palette;
			return PALETTES_BY_PAGES.TryGetValue(pagesComplete, out palette) ? palette : null;
		}
	}
}
