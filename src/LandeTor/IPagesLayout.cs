using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// A layout of side-by-side pages on a level select screen: pages of puzzles (PagesLayout) or
	/// pages of players (UserPagesLayout). The screen loads it with a level list, scrolls it and
	/// tells it which page is in focus; the layout keeps only the pages around the focused one.
	/// </summary>
	public interface IPagesLayout
	{
		void Init(Transform layoutParent, GameObject layoutPrefab);
		void SetLoadType(LevelListID levelListID);
		void Reload(int startPage, bool blank = false);
		void PopulateBlankPages();
		void ClearAllPages();
		void HideExtraPages();
		void SetPageCount(int count);
		int GetCurrentPage();
		void SetPageScrolling(bool scrolling);
		bool GetPageScrolling();
		void FocusChanged(int currentPage);
		void SwipeComplete(int currentPage);
		void OnViewChanged();

		/// <summary>
		/// What the layout's pages hold, by the layout's own page type.
		/// </summary>
		LevelListPageType GetPageType()
		{
			PageType pageType = PageType.Puzzle;
			if (this is UserPagesLayout)
			{
				pageType = ((UserPagesLayout)this).GetPageType();
			}
			else if (this is PagesLayout)
			{
				pageType = ((PagesLayout)this).GetPageType();
			}
			return pageType == PageType.User ? LevelListPageType.Users : LevelListPageType.Pages;
		}
	}
}
