/*
 * Runs a horizontally swiped set of user pages for a layout handler and leaves paging state and
 * pooling to a PageHandler. Init must run first. It adds a UserPageLoader, gives the PageHandler
 * callbacks for populating, blanking and creating pages, and subscribes to user presses on every
 * pooled page. Reload reads the user total for the current list, recomputes the page count and
 * announces it, then lets the PageHandler rebuild. User IDs come from the plain user list for
 * Username lists and from followed users otherwise, and presses are forwarded through
 * EventUserSelected.
 */
using UnityEngine;
using KamiLayout;

namespace LandeTor
{
    /// Used by layout handler to control pages
    public class UserPagesLayout : MonoBehaviour, IPagesLayout
    {
        public delegate void PagesEvent(int numPages);
        public event PagesEvent EventPageCountUpdated;

        public delegate void UserEvent(OnlineUserCache user);
        public event UserEvent EventUserSelected;

        /// <summary>
        /// Set by SetLoadType. Reload uses it to get the total, and its Type decides which source
        /// GetUserIDs reads.
        /// </summary>
        private LevelListID _levelListID;
        private UserPageLoader _pageLoader;
        private PageHandler _pageHandler;
        private UserPageView _pageViewPrefab;
        private int _userCount;
        private bool _pageScrolling;

        // LayoutManager Callback
        public void OnViewChanged()
        {
        }

        public void Init(Transform layoutParent, GameObject layoutPrefab)
        {
            UserPageLoader pageLoader = gameObject.AddComponent<UserPageLoader>();

            // Assign layout & page
            _pageViewPrefab = layoutPrefab.GetComponent<UserPageView>();
            pageLoader.Init(layoutParent, layoutPrefab);

            // Set up paging handler
            _pageHandler = new PageHandler();
            _pageHandler.Init(pageLoader, PopulatePage, CreateBlankPage, CreatePage);

            // Has to come after the PageHandler is created and initialised above, because the pool
            // is taken from it.
            InitialisePagePool();
        }

        public PageType GetPageType()
        {
            return PageType.User;
        }

        public void SetPageCount(int count)
        {
            _pageHandler.SetPageCount(count);
        }

        public void SetLoadType(LevelListID levelListID)
        {
            _levelListID = levelListID;
            _pageHandler.SetLoadType(levelListID);
        }

        public void Reload(int startPage, bool blank = false)
        {
            _userCount = SaveLoadManager.Instance.GetTotal(_levelListID);
            // With 23 users at 10 per page this gives 3 pages, which listeners hear about before
            // the handler reloads from startPage.
            _pageHandler.PageCount = _pageViewPrefab.CalculateNumPages(_userCount);

            if (EventPageCountUpdated != null) {
                EventPageCountUpdated(_pageHandler.PageCount);
            }

            // Load starting position and layout for swiping
            _pageHandler.Reload(startPage, blank);
        }

        public void PopulateBlankPages()
        {
            _pageHandler.PopulateBlankPages();
        }

        protected void PopulatePage(int pageIndex)
        {
            // Pages not held in the pool are skipped. Page n covers users from n times the
            // per-page count onward, so page 2 at 10 per page asks for IDs 20-29.
            if (!_pageHandler.PoolContainsPage(pageIndex)) {
                return;
            }
            int numUsers = UserPageView.GetUsersPerPage();
            int start = pageIndex * numUsers;

            UserPageView pageView = (UserPageView)_pageHandler.GetPageFromPool(pageIndex);
            pageView.gameObject.SetActive(true);
            pageView.LayoutUsers(GetUserIDs(start, numUsers));
        }

        public void ClearAllPages()
        {
            _pageHandler.ClearAllPages();
			_userCount = 0;
        }

        public int GetCurrentPage()
        {
            return _pageHandler.CurrentPage;
        }

        public void SetPageScrolling(bool scrolling)
        {
            _pageScrolling = scrolling;
        }

        public bool GetPageScrolling()
        {
            return _pageScrolling;
        }

        public void HideExtraPages()
        {
            _pageHandler.HideExtraPages();
        }

        public void SwipeComplete(int currentPage)
        {
            _pageHandler.SwipeComplete(currentPage);
        }

        public void FocusChanged(int currentPage)
        {
            _pageHandler.FocusChanged(currentPage);
        }

        private void CreateBlankPage(int pageIndex)
        {
            UserPageView pageView = (UserPageView)_pageHandler.GetPage(pageIndex);
            pageView.gameObject.SetActive(true);

            // Move the position
            Vector3 pos = pageView.transform.localPosition;
            // Each page sits one screen width to the right of the one before, so page 3 is at 3 *
            // SCREEN_WIDTH.
            pageView.transform.localPosition = new Vector3(AbstractScreen.SCREEN_WIDTH * pageIndex,
                                                           pos.y, pos.z);
            pageView.LayoutBlankUsers();
        }

        protected void CreatePage(int pageIndex)
        {
            int numUsers = UserPageView.GetUsersPerPage();
            int start = pageIndex * numUsers;

            // Unlike PopulatePage, this fetches through GetPage without a pool check and moves the
            // page into place before filling it.
            UserPageView pageView = (UserPageView)_pageHandler.GetPage(pageIndex);
            Vector3 pos = pageView.transform.localPosition;
            pageView.transform.localPosition = new Vector3(AbstractScreen.SCREEN_WIDTH * pageIndex,
                                                           pos.y, pos.z);
            pageView.gameObject.SetActive(true);
            pageView.LayoutUsers(GetUserIDs(start, numUsers));
        }

        /// Get & Set Page Data

        string[] GetUserIDs(int start, int count)
        {
            string[] users = new string[0];
            // Username lists read from all users; any other list type reads followed users. Both
            // branches replace the empty array.
            if (_levelListID.Type == LevelType.Username) {
                users = SaveLoadManager.Instance.GetUsers(start, count);
            } else {
                users = SaveLoadManager.Instance.GetFollowedUsers(start, count);
            }
            return users;
        }

        private void ClearPage(int index)
        {
            _pageHandler.ClearPage(index);
        }

        /// Page 'Pool' Handling

        private void InitialisePagePool()
        {
            AbstractPageView[] pages = _pageHandler.InitialisePagePool();
            for (int i = 0; i < pages.Length; i++) {
                // Each pooled page's presses are wired to HandleUserPressed here, once per page.
                UserPageView page = pages[i] as UserPageView;
                RegisterPageEvents(page);
            }
        }

        private void HandleUserPressed(OnlineUserCache user)
        {
            // Passes the pressed bar's user on to listeners of this layout.
            if (EventUserSelected != null) {
                EventUserSelected(user);
            }
        }

        private UserPageView GetPageAtIndex(int index)
        {
            return (UserPageView)_pageHandler.GetPageAtIndex(index);
        }

        private void RegisterPageEvents(UserPageView page)
        {
			page.EventUserPressed += HandleUserPressed;
        }

        private void UnregisterPageEvents(UserPageView page)
        {
			page.EventUserPressed -= HandleUserPressed;
        }
    }
}
