using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// A page scroller with a PageScrollbar under it: the bar's markers follow the focused page,
	/// and its arrows and markers turn the pages. Main menu bars have no arrows, so they are only
	/// ever moved, never set.
	/// </summary>
	public class GenericMultiScroller : GenericScroller
	{
		private PageScrollbar _scrollbar;
		private ScrollbarType _scrollbarType;

		public void Init(Transform scrollable, float gap, PageScrollbar scrollbar, ScrollbarType type, bool elastic = false)
		{
			Init(scrollable, gap, 0, elastic);

			if (_scrollbar != null)
			{
				_scrollbar.EventArrowPressed -= HandleArrowPressed;
				_scrollbar.EventMarkerPressed -= HandleMarkerPressed;
			}

			_scrollbar = scrollbar;
			_scrollbarType = type;

			if (_scrollbar != null)
			{
				_scrollbar.EventArrowPressed += HandleArrowPressed;
				_scrollbar.EventMarkerPressed += HandleMarkerPressed;
			}
		}

		public void LayoutScrollbar(int totalPages, ScrollbarType type, bool fade = true, bool addButtons = false, bool addNotifications = false)
		{
			_scrollbarType = type;

			if (_scrollbar != null)
			{
				_scrollbar.LayoutScrollbar(totalPages, type, fade, addButtons, addNotifications);
			}
		}

		public override void SetPageCount(int pageCount)
		{
			base.SetPageCount(pageCount);

			if (_scrollbar != null && HasArrows())
			{
				_scrollbar.SetPageCount(pageCount);
			}
		}

		public override void SetStartPage(int page)
		{
			base.SetStartPage(page);

			if (_scrollbar != null)
			{
				if (HasArrows())
				{
					_scrollbar.SetPage(CurrentPage);
				}
				else
				{
					_scrollbar.MoveToPage(CurrentPage);
				}
			}
		}

		/// <summary>
		/// Where the page's marker is in the world, or zero when that marker is not laid out.
		/// </summary>
		public Vector3 GetPositionOfMarker(int page)
		{
			if (_scrollbar == null)
			{
				return Vector3.zero;
			}
			return _scrollbar.GetPositionOfMarker(page);
		}

		protected override void OnPageFocusChanged(int page)
		{
			if (_scrollbar != null && _scrollbar.MarkerParent != null)
			{
				_scrollbar.MoveToPage(page);
			}

			base.OnPageFocusChanged(page);
		}

		protected override void OnSwipeComplete(int page)
		{
			if (_scrollbar != null && _scrollbar.MarkerParent != null)
			{
				if (HasArrows())
				{
					_scrollbar.SetPage(page);
				}
				else
				{
					// SetPage would fade arrows this bar does not have; the marker's notification
					// is cleared here instead.
					PageScrollbarMarker marker = _scrollbar.GetMarkerForPage(page);
					if (marker != null)
					{
						marker.HideNotification();
					}
				}
			}

			base.OnSwipeComplete(page);
		}

		private bool HasArrows()
		{
			return _scrollbarType != ScrollbarType.MainMenu;
		}

		private void HandleArrowPressed(bool left)
		{
			if (_inputsBlocked || Dragging)
			{
				return;
			}

			// The left arrow shows the page to the left, which is the previous one unless the
			// direction is inverted.
			bool previous = left == (_direction > 0f);
			if (previous)
			{
				PreviousPage();
			}
			else
			{
				NextPage();
			}
		}

		private void HandleMarkerPressed(int page)
		{
			if (_inputsBlocked || Dragging)
			{
				return;
			}

			MoveToPage(page);
		}

		protected override void OnDestroy()
		{
			if (_scrollbar != null)
			{
				_scrollbar.EventArrowPressed -= HandleArrowPressed;
				_scrollbar.EventMarkerPressed -= HandleMarkerPressed;
			}

			base.OnDestroy();
		}
	}
}
