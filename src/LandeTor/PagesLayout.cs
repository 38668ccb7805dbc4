/*
 * Runs a paged level-select grid. Init builds a PageLoader and a PageHandler, gives the handler
 * three page callbacks (PopulatePage, CreateBlankPage, CreatePage) and subscribes to the events of
 * every pooled page. The handler owns the pooled page views and the current page. This class fills
 * each page with a slice of levels fetched from SaveLoadManager for the active list ID, applies
 * edit mode and lock overlays, and re-raises page events to its own listeners. The puzzle count
 * drives the page count through the prefab's CalculateNumPages, recomputed on Reload, on clears
 * and when SaveLoadManager reports a new count for the same list. SetLoadType has to run before
 * Reload or any page fill, since those read _levelListID.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using I2.Loc;

namespace LandeTor
{
	/// <summary>
	/// Subclasses supply GetFullLevelIndex and may override OnViewChanged, DuplicateLevel and
	/// AddLevel, which do nothing here, and also the page event registration pair.
	/// </summary>
	public abstract class PagesLayout : MonoBehaviour, IPagesLayout
	{
		public delegate void LevelSelectEvent( LevelSelectButton button );
		public event LevelSelectEvent EventButtonPressed;
		public event LevelSelectEvent EventButtonImageLoaded;

		public delegate void PagesEvent( int numPages );
		public event PagesEvent EventNumPuzzlesUpdated;
		public event PagesEvent EventPageCountUpdated;

		public delegate void PageEvent();
		public event PageEvent EventPageCleared;
		public event PageEvent EventMovedOffLeft;
		public event PageEvent EventMovedOffRight;

		public delegate void FavouriteEvent( LevelInfo levelInfo, bool favourited );
		public event FavouriteEvent EventFavouriteToggled;

		public delegate void EndlessChangeEvent( LevelInfo levelInfo, int state );
		public event EndlessChangeEvent EventEndlessChanged;

		/// <summary>
		/// Chooses which level list the pages draw from. It is matched against count updates with
		/// LevelListIDComparer, and its Type picks the lock rules and the screenshot kind.
		/// </summary>
		protected LevelListID _levelListID;
		protected Photobooth _photobooth;

		protected bool _pageScrolling { get; private set; }

		/// <summary>
		/// The value -1 means no locking. Any other value is the index from which page 0 of a Story
		/// list disables its buttons, as passed to LayoutLevels.
		/// </summary>
		private int _firstPageDisabledFrom = -1;
		protected int _puzzleCount;
		/// <summary>
		/// Reapplied to each page as it is laid out. While it is set, button presses are swallowed.
		/// </summary>
		private bool _editMode;
		/// <summary>
		/// The prefab's PageView is used only for its sizing math (puzzles per page, page count),
		/// never as a live page.
		/// </summary>
		private PageView _pageViewPrefab;
		protected PageHandler _pageHandler;

		public abstract int GetFullLevelIndex( LevelSelectButton button );
		public virtual void OnViewChanged() {}
		public virtual void DuplicateLevel( LevelSelectButton button ) {}
		public virtual void AddLevel( LevelInfo level ) {}

		// ----------------------------------------------------------------------------------

		public void Init( Transform layoutParent, GameObject layoutPrefab )
		{
			// Order matters here. The loader is initialised before the handler receives it, and
			// the pool must exist before page events are registered on it. The count subscription
			// comes last and is removed in OnDestroy.
			_photobooth = AbstractSingleton<Photobooth>.Instance;

			PageLoader loader = gameObject.AddComponent<PageLoader>();

			_pageHandler = new PageHandler();
			_pageViewPrefab = layoutPrefab.GetComponent<PageView>();

			loader.Init( layoutParent, layoutPrefab );
			_pageHandler.Init( loader, PopulatePage, CreateBlankPage, CreatePage );

			InitialisePagePool();

			AbstractSingleton<SaveLoadManager>.Instance.EventLevelCountUpdated += HandleLevelCountUpdated;
		}

		public void OnDestroy()
		{
			// The singleton may already be gone during teardown, so the handler is only
			// unsubscribed if it still exists.
			if( AbstractSingleton<SaveLoadManager>.Instance != null )
			{
				AbstractSingleton<SaveLoadManager>.Instance.EventLevelCountUpdated -= HandleLevelCountUpdated;
			}
		}

		public void SetLoadType( LevelListID levelListID )
		{
			_levelListID = levelListID;
			_pageHandler.SetLoadType( levelListID );
		}

		public PageType GetPageType()
		{
			return PageType.Puzzle;
		}

		public void SetPageScrolling( bool scrolling )
		{
			_pageScrolling = scrolling;
		}

		public bool GetPageScrolling() { return _pageScrolling; }

		public void EnableFirstPageLevelsTo( int index )
		{
			// Only page 0 is affected. If the handler holds no view for it, nothing happens.
			PageView pageView = GetPageAtIndex( 0 );
			if( pageView != null )
			{
				pageView.EnableAllLevelsTo( index, true );
			}
		}

		public void ToggleEditMode( bool enabled )
		{
			_editMode = enabled;

			// Applies to every pooled view, visible or not, so a view reused later already
			// matches. Pages laid out afterwards also pick up the mode through SetupPage.
			AbstractPageView[] pagePool = _pageHandler.GetPagePool();
			for( int i = 0; i < pagePool.Length; ++i )
			{
				PageView pageView = ( PageView )pagePool[ i ];
				pageView.ToggleEditMode( enabled );
			}
		}

		public void SetPageCount( int count )
		{
			_pageHandler.SetPageCount( count );
		}

		public int GetCurrentPage()
		{
			return _pageHandler.CurrentPage;
		}

		public PageView GetCurrentPageView()
		{
			PageView view = ( PageView )_pageHandler.GetPageAtIndex( _pageHandler.CurrentPage );
			return view;
		}

		public bool CurrentPageContainsButton( LevelSelectButton button )
		{
			PageView view = ( PageView )_pageHandler.GetPageAtIndex( _pageHandler.CurrentPage );
			return view.ContainsButton( button );
		}

		public void UpdateFavourite( LevelInfo levelInfo, bool favourited )
		{
			CurrentPageView().UpdateFavourite( levelInfo, favourited );
		}

		public void UpdateEndless( LevelInfo levelInfo, int state )
		{
			CurrentPageView().UpdateEndless( levelInfo, state );
		}

		public void DeleteButton( LevelInfo levelInfo )
		{
			CurrentPageView().DeleteLevel( levelInfo );
		}

		public void SetFirstPageLockLevels( int lockedFrom )
		{
			// Only stored here. It takes effect the next time page 0 is laid out, and only for a
			// Story list.
			_firstPageDisabledFrom = lockedFrom;
		}

		public void Reload( int startPage = 0, bool blank = false )
		{
			// The page count is set and announced before the handler reloads, so listeners and the
			// handler see the new total before pages are built. OnPuzzleCountUpdated then sets the
			// same page count again and announces the puzzle count.
			_puzzleCount = AbstractSingleton<SaveLoadManager>.Instance.GetTotal( _levelListID );
			_pageHandler.PageCount = _pageViewPrefab.CalculateNumPages( _puzzleCount );

			if( EventPageCountUpdated != null )
			{
				EventPageCountUpdated( _pageHandler.PageCount );
			}

			_pageHandler.Reload( startPage, blank );

			OnPuzzleCountUpdated();
		}

		public void PopulateBlankPages()
		{
			_pageHandler.PopulateBlankPages();
		}

		public void HideExtraPages()
		{
			_pageHandler.HideExtraPages();
		}

		public void FocusChanged( int currentPage )
		{
			_pageHandler.FocusChanged( currentPage );
		}

		public void SwipeComplete( int currentPage )
		{
			_pageHandler.SwipeComplete( currentPage );
		}

		public void ToggleCurrentPageSharedMaterial( bool shared )
		{
			// Only acts when the pool holds the current page.
			if( _pageHandler.PoolContainsCurrentPage()  )
			{
				CurrentPageView().ToggleAllSharedMaterial( shared );
			}
		}

		public Transform GetPage( int index )
		{
			return _pageHandler.GetPageTransform( index );
		}

		public virtual void ClearAllPages()
		{
			// Pending screenshots for this layout are cancelled before the pages are cleared. The
			// count then drops to zero, so the page count is recomputed from zero and listeners
			// receive 0.
			_photobooth.CancelScreenshots( this );
			_pageHandler.ClearAllPages();
			_puzzleCount = 0;
			OnPuzzleCountUpdated();
		}

		public void ClearAllOtherPages()
		{
			_pageHandler.ClearAllOtherPages();
		}

		public LevelSelectButton GetLastButton( string guid )
		{
			return CurrentPageView().GetLastButton( guid );
		}

		public LevelSelectButton GetButton( int page, int button )
		{
			return GetPageAtIndex( page ).GetButtonAtIndex( button );
		}

		protected void ClearPage( int index )
		{
			_pageHandler.ClearPage( index );
		}

		protected void OnPageCleared()
		{
			if( EventPageCleared != null )
			{
				EventPageCleared();
			}
		}

		protected void OnMovedOffLeft()
		{
			if( EventMovedOffLeft != null )
			{
				EventMovedOffLeft();
			}
		}

		protected void OnMovedOffRight()
		{
			if( EventMovedOffRight != null )
			{
				EventMovedOffRight();
			}
		}

		protected void OnPuzzleCountUpdated()
		{
			// Recomputes the page count from _puzzleCount every time. Callers that have just set
			// it, such as Reload and ForceLevelCountUpdated, therefore end with the same value.
			_pageHandler.PageCount = _pageViewPrefab.CalculateNumPages( _puzzleCount );

			if( EventNumPuzzlesUpdated != null )
			{
				EventNumPuzzlesUpdated( _puzzleCount );
			}
		}

		protected PageView GetPageAtIndex( int index )
		{
			return ( PageView )_pageHandler.GetPageAtIndex( index );
		}

		protected virtual void RegisterPageEvents( PageView page )
		{
			// Virtual so that subclasses can add handlers. It must stay paired with
			// UnregisterPageEvents, which removes the same six handlers.
			page.EventButtonPressed += HandleLevelButtonPressed;
			page.EventLevelDataLoaded += HandleLevelDataLoaded;
			page.EventLevelImageLoaded += HandleLevelImageLoaded;
			page.EventFullGameUnlocked += HandleFullGameUnlocked;
			page.EventFavouriteToggled += HandleFavouriteToggled;
			page.EventEndlessChanged += HandleEndlessChanged;
		}

		protected virtual void UnregisterPageEvents( PageView page )
		{
			page.EventButtonPressed -= HandleLevelButtonPressed;
			page.EventLevelDataLoaded -= HandleLevelDataLoaded;
			page.EventLevelImageLoaded -= HandleLevelImageLoaded;
			page.EventFullGameUnlocked -= HandleFullGameUnlocked;
			page.EventFavouriteToggled -= HandleFavouriteToggled;
			page.EventEndlessChanged -= HandleEndlessChanged;
		}

		// ----------------------------------------------------------------------------------

		protected PageView CurrentPageView()
		{
			PageView view = ( PageView )_pageHandler.CurrentPageView();
			return view;
		}

		private void HandleFullGameUnlocked()
		{
			// Unlocking the full game changes the demo limits that AddOverlays checks, so every
			// pooled page is re-evaluated.
			UpdateOverlays();
		}

		private void HandleFavouriteToggled( LevelSelectButton button, bool favourited )
		{
			if( EventFavouriteToggled != null )
			{
				EventFavouriteToggled( button.LevelInfo, favourited );
			}
		}

		private void HandleEndlessChanged( LevelSelectButton button, int state )
		{
			if( EventEndlessChanged != null )
			{
				EventEndlessChanged( button.LevelInfo, state );
			}
		}

		private void HandleLevelImageLoaded( LevelSelectButton button )
		{
			if( EventButtonImageLoaded != null )
			{
				EventButtonImageLoaded( button );
			}
		}

		protected void HandleLevelCountUpdated( LevelListID listID, int count )
		{
			// Counts for other lists are ignored, as is any update that arrives before a list is
			// set. The comparer decides equality rather than reference identity.
			if( listID == null || _levelListID == null )
			{
				return;
			}

			LevelListIDComparer comparer = new LevelListIDComparer();
			if( comparer.Equals( listID, _levelListID ) )
			{
				ForceLevelCountUpdated( count );
			}
		}

		protected void ForceLevelCountUpdated( int count )
		{
			// An equal count is dropped, so a repeated notification raises no events.
			if( count != _puzzleCount )
			{
				_puzzleCount = count;
				_pageHandler.PageCount = _pageViewPrefab.CalculateNumPages( _puzzleCount );

				if( EventPageCountUpdated != null )
				{
					EventPageCountUpdated( _pageHandler.PageCount );
				}

				OnPuzzleCountUpdated();
			}
		}

		private void InitialisePagePool()
		{
			AbstractPageView[] pagePool = _pageHandler.InitialisePagePool();

			for( int i = 0; i < pagePool.Length; ++i )
			{
				PageView pageView = pagePool[ i ] as PageView;
				RegisterPageEvents( pageView );
			}
		}

		private void CreateBlankPage( int pageIndex )
		{
			// Places the page one screen width per index along x (page 2 sits at 2 ×
			// SCREEN_WIDTH), keeping y and z. It then lays out empty slots, and no level data is
			// fetched.
			PageView pageView = ( PageView )_pageHandler.GetPage( pageIndex );
			pageView.gameObject.SetActive( true );

			Vector3 localPos = pageView.transform.localPosition;
			pageView.transform.localPosition = new Vector3( AbstractScreen.SCREEN_WIDTH * pageIndex, localPos.y, localPos.z );

			pageView.LayoutBlankLevels();

			SetupPage( pageView );
		}

		// ----------------------------------------------------------------------------------

		protected void PopulatePage( int pageIndex )
		{
			// Unlike CreatePage, this returns early when the pool holds no view for the page, and
			// it fills the view in place without moving it.
			if( !_pageHandler.PoolContainsPage( pageIndex ) )
			{
				return;
			}

			int puzzlesPerPage = _pageViewPrefab.GET_PUZZLES_PER_PAGE();
			// Page index times page size gives the first level. With 9 per page, page 2 starts at
			// level 18 and requests up to 9 levels.
			int startIndex = ( pageIndex * puzzlesPerPage );
			PageView pageView = ( PageView )_pageHandler.GetPageFromPool( pageIndex );
			pageView.gameObject.SetActive( true );

			// If the fetch fails, SaveLoadManager is handed LevelLoadFailedCallback.
			LevelInfo[] levels = AbstractSingleton<SaveLoadManager>.Instance.GetLevels( _levelListID, startIndex, puzzlesPerPage, LevelLoadFailedCallback );
			// Button locking applies only to page 0 of a Story list. Every other case passes -1.
			int disableFrom = pageIndex == 0 ? _firstPageDisabledFrom : -1;

			if( _levelListID.Type != LevelType.Story )
			{
				disableFrom = -1;
			}

			pageView.LayoutLevels( levels, disableFrom );

			SetupPage( pageView );
			AddOverlays( pageView, pageIndex );
		}

		protected void CreatePage( int pageIndex )
		{
			int puzzlesPerPage = _pageViewPrefab.GET_PUZZLES_PER_PAGE();
			int startIndex = ( pageIndex * puzzlesPerPage );
			// Same fill as PopulatePage, but without the pool check and with the page first moved
			// to its x slot of index × SCREEN_WIDTH.
			PageView pageView = ( PageView )_pageHandler.GetPage( pageIndex );

			Vector3 localPos = pageView.transform.localPosition;
			pageView.transform.localPosition = new Vector3( AbstractScreen.SCREEN_WIDTH * pageIndex, localPos.y, localPos.z );
			pageView.gameObject.SetActive( true );

			LevelInfo[] levels = AbstractSingleton<SaveLoadManager>.Instance.GetLevels( _levelListID, startIndex, puzzlesPerPage, LevelLoadFailedCallback );
			int disableFrom = pageIndex == 0 ? _firstPageDisabledFrom : -1;
			
			if( _levelListID.Type != LevelType.Story )
			{
				disableFrom = -1;
			}
	
			pageView.LayoutLevels( levels, disableFrom );

			SetupPage( pageView );
			AddOverlays( pageView, pageIndex );
		}

		// ----------------------------------------------------------------------------------

		private void AddOverlays( PageView page, int pageIndex, bool hideIfComplete = true )
		{
			// For Story lists without the full game, pages at or past
			// DemoConfig.STORY_PAGES_INCLUDED stay locked with the overlay hidden; all other Story
			// pages go to the score overlay. Online lists without the full game are locked and
			// hidden unless PUBLIC_INCLUDED is set, and are unlocked once the full game is owned.
			// Other list types get no overlay change.
			if( _levelListID.Type == LevelType.Story )
			{
				if( !AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked() &&
					pageIndex >= DemoConfig.STORY_PAGES_INCLUDED )
				{
					page.HideOverlayButStillLock();
				}
				else
				{
					UpdateScoreOverlay( page, pageIndex, hideIfComplete );
				}
			}
			else if( _levelListID.Type == LevelType.OnlineUser ||
					 _levelListID.Type == LevelType.OnlineLatest ||
					 _levelListID.Type == LevelType.OnlinePopular )
			{
				if( !AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked() )
				{
					if( !DemoConfig.PUBLIC_INCLUDED )
					{
						page.HideOverlayButStillLock();
					}
				}
				else
				{
					page.UnlockOverlay();
				}
			}
		}

		private void UpdateScoreOverlay( PageView page, int pageIndex, bool hideIfComplete = true )
		{
			// The score requirement is set on every page, even one past the last. Pages at or
			// beyond the computed page count only hide the overlay.
			int numPuzzles = AbstractSingleton<SaveLoadManager>.Instance.GetTotal( _levelListID );
			int numPages = _pageViewPrefab.CalculateNumPages( numPuzzles );
			page.SetScoreRequirement( ScoreConfig.GetRequiredScoreForPageIndex( pageIndex ) );

			if( pageIndex >= numPages )
			{
				page.ToggleOverlay( LockedOverlayType.ScoreCount, false );
				return;
			}

			// The unlock check uses pageIndex + 1, so page 0 asks about story page 1. The overlay
			// shows only when that page is locked and not all levels are unlocked. Otherwise it is
			// hidden, unless hideIfComplete is false, in which case its state is left as it was.
			bool unlocked = AbstractSingleton<SaveLoadManager>.Instance.GetStoryPageUnlocked( pageIndex + 1 );
			if( !unlocked && !AbstractSingleton<SaveLoadManager>.Instance.AllLevelsUnlocked() )
			{
				page.ToggleOverlay( LockedOverlayType.ScoreCount, true );
			}
			else if( hideIfComplete )
			{
				page.ToggleOverlay( LockedOverlayType.ScoreCount, false );
			}
		}

		public void UpdateOverlays( bool hideIfComplete = true )
		{
			AbstractPageView[] pagePool = _pageHandler.GetPagePool();
			// The handler's lookup maps page index (key) to pool slot (value), so only pages
			// currently held in the pool are refreshed, each with its own index.
			foreach( KeyValuePair<int, int> entry in _pageHandler.GetLookup() )
			{
				AddOverlays( ( PageView )pagePool[ entry.Value ], entry.Key, hideIfComplete );
			}
		}

		public void UnlockScoreOverlay()
		{
			CurrentPageView().UnlockScoreOverlay();
		}

		public int GetIndexOfButton( LevelSelectButton button )
		{
			// Returns -1 when the button is not on the current page.
			if( CurrentPageView().ContainsButton( button ) )
			{
				return CurrentPageView().GetIndexOfButton( button );
			}

			return -1;
		}

		// ----------------------------------------------------------------------------------

		private void LevelLoadFailedCallback()
		{
			// Logs the failure, queues a localized error overlay with one button, and asks
			// OnlineManager to refresh the current connection.
			Debug.Log( "WAP WAP WAAAAAAP...  FAILURE" );
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay( new OverlayInfo( ScriptLocalization.Get( "_POPT_ERRORLEVELDOWN" ),
			                                                                        ScriptLocalization.Get( "_POPM_ERRORLEVELDOWN" ),
			                                                                               new string[]{ ScriptLocalization.Get( "_POPB_OKAY" ) } ) );
			SingletonPrefab<OnlineManager>.Instance.RefreshCurrentConnection();
		}

		// ----------------------------------------------------------------------------------

		private void SetupPage( PageView page )
		{
			// Keeps newly laid-out pages in step with the mode last set by ToggleEditMode.
			page.ToggleEditMode( _editMode );
		}
			
		private void HandleLevelButtonPressed( LevelSelectButton button )
		{
			// In edit mode, presses stop here and never reach EventButtonPressed.
			if( _editMode )
			{
				return;
			}

			if( EventButtonPressed != null )
			{
				EventButtonPressed( button );
			}
		}

		private void HandleLevelDataLoaded( LevelSelectButton button )
		{
			// A screenshot is requested for each button whose level data finishes loading.
			MakeScreenshot( button );
		}

		private void MakeScreenshot( LevelSelectButton button, bool remaking = false )
		{
			// List types not named in the switch fall back to LocalPrivate. A null list ID
			// requests nothing at all.
			ScreenshotType type = ScreenshotType.LocalPrivate;
			if( _levelListID == null )
			{
				return;
			}

			switch( _levelListID.Type )
			{
				case LevelType.Story:
				case LevelType.ARHuntA:
					type = ScreenshotType.Story;
					break;
				case LevelType.LocalWorkshop:
					type = ScreenshotType.LocalPrivate;
					break;
				case LevelType.AdminEdit:
					type = ScreenshotType.AdminEdit;
					break;
				case LevelType.OnlineSelf:
					type = ScreenshotType.LocalPublished;
					break;
				case LevelType.OnlineLatest:
				case LevelType.OnlinePopular:
				case LevelType.OnlineUser:
				case LevelType.DailyChallenge:
					type = ScreenshotType.Online;
					break;
			}

			// The layout passes itself as owner, which is what lets ClearAllPages cancel its
			// outstanding requests.
			_photobooth.GenerateScreenshot( this, button, type );
		}

		public void GenerateNewScreenshot( LevelSelectButton button )
		{
			// Takes the same path as a data load, with the remaking flag set.
			MakeScreenshot( button, true );
		}
	}
}
