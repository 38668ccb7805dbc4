/*
 * Shows one page of user bars stacked vertically and reuses them across refills. Bars are created
 * on demand up to the per-page count and hidden when their slot has no user. Admins get 9 slots
 * starting higher up, while others get 10. Each bar's press goes through HandleUserButtonPressed
 * to EventUserPressed.
 */
using System.Collections.Generic;
using UnityEngine;
using KamiLayout;

namespace LandeTor
{
    public class UserPageView : AbstractPageView
    {
        public delegate void UserButtonEvent(OnlineUserCache user);
        public event UserButtonEvent EventUserPressed;

        public static readonly int USERS_PER_PAGE = 10;
        public static readonly int ADMIN_USERS_PER_PAGE = 9;

        private const float SPACING = 147f;
        private const float START_HEIGHT = 174f;
        private const float START_HEIGHT_ADMIN = 225f;

        [SerializeField] private GameObject _userPrefab;

        private Transform _usersParent;
        private List<UserInfoBar> _userBars;
        private int _numUsers = 0;

        public bool Loaded { get; private set; }

        public static int GetUsersPerPage()
        {
            return AdminSettings.GetIsAdmin() ? ADMIN_USERS_PER_PAGE : USERS_PER_PAGE;
        }

        /// <summary>
        /// Can be called repeatedly. It creates the UsersParent container and the bar list only
        /// once, and raises the container by 32 units when LayoutHelper.IsIphoneX is true.
        /// </summary>
        public override void InitialiseGroups()
        {
            if (_usersParent == null)
            {
                _usersParent = new GameObject("UsersParent").transform;
                _usersParent.SetParent(transform, false);

                if (LayoutHelper.IsIphoneX())
                {
                    _usersParent.localPosition = new Vector3(0f, 32f, 0f);
                }
            }
            if (_userBars == null)
            {
                _userBars = new List<UserInfoBar>();
            }
        }

        /// Creates user elements into view
        public void LayoutUsers(string[] usersIDs)
        {
            InitialiseGroups();

			// A null array returns before any bar or Populated is touched, so the page keeps its
			// previous contents.
			if (usersIDs == null) {
				return;
			}
            
            _numUsers = 0;
            // IDs beyond the slot count are ignored. A slot past the end of the array, or one
            // holding a null ID, has any existing bar hidden. With 10 slots and 3 IDs, bars 0-2
            // are shown and filled and bars 3-9, if they exist, are hidden.
            for (int userIndex = 0; userIndex < GetUsersPerPage(); userIndex++) {
                if (usersIDs.Length > userIndex) {
					if (usersIDs[userIndex] != null) {
						// Check to see if it exists already (If not create it)
						if (_userBars.Count <= userIndex) {
		                    AddUserBar(userIndex);
		                }
						// If it does update it (Previous user might have been removed from the local cache)
						_userBars[userIndex].gameObject.SetActive(true);
						_userBars[userIndex].PullUserInfo(usersIDs[userIndex]);
		                _numUsers++;
                	// Buttion should be hidden AND removed from view (To display the list correctly)
                	} else if (_userBars.Count > userIndex) {
						_userBars[userIndex].gameObject.SetActive(false);
					}
                // Buttion should be hidden AND removed from view (To display the list correctly)
                } else if (_userBars.Count > userIndex) {
                	 _userBars[userIndex].gameObject.SetActive(false);
                }
            }

			Populated = true;
        }

        public void LayoutBlankUsers()
        {
            InitialiseGroups();

            // Shows a bar in every slot without pulling any user data, and marks the page as not
            // populated.
            for (int userIndex = 0; userIndex < GetUsersPerPage(); userIndex++)
            {
                if (_userBars.Count <= userIndex) {
                    AddUserBar(userIndex);
                }
                _userBars[userIndex].gameObject.SetActive(true);
            }
			Populated = false;
        }

        private UserInfoBar AddUserBar(int index)
        {
            Transform userBar = CreateUserBar(index);
			UserInfoBar userButton = userBar.GetComponent<UserInfoBar>();
            _userBars.Add(userButton);
            RegisterButtonEvents(userButton);
            return userButton;
        }

        private Transform CreateUserBar(int index)
        {
            GameObject barObj = Instantiate(_userPrefab);
            Transform selectBar = barObj.transform;

            return SetLevelButtonPosition(selectBar, index);
        }

        /// <summary>
        /// Parents the bar under UsersParent at its slot height, scaled to 0.86 in x and y when
        /// LayoutHelper.IsIphoneX is true.
        /// </summary>
        protected Transform SetLevelButtonPosition(Transform trans, int index)
        {
            Vector3 position = GetPositionForIndex(index);
            Vector3 scale = Vector3.one;

            if (LayoutHelper.IsIphoneX())
            {
                scale = new Vector3(0.86f, 0.86f, 1f);
            }

            trans.SetParent(_usersParent, false);
            trans.localPosition = position;
            trans.localScale = scale;

            return trans;
        }

        protected virtual Vector3 GetPositionForIndex(int index)
        {
            // Slot 0 sits at the start height and each later slot 147 units lower. Index 2 is at
            // 174 - 294 = -120 for a normal user and at 225 - 294 = -69 for an admin.
            float yPos = (AdminSettings.GetIsAdmin() ? START_HEIGHT_ADMIN : START_HEIGHT) - index * SPACING;
            return new Vector3(0f, yPos, 0f);
        }

        public override void Clear()
        {
            // Hides the whole page, then clears each bar, which blanks it and fades it out, and
            // marks the page as not populated.
            gameObject.SetActive(false);
            for (int index = 0; index < _userBars.Count; index++)
            {
                _userBars[index].Clear();
            }
			Populated = false;

            _numUsers = 0;
        }

        public override int GetItemsPerPage()
        {
            return UserPageView.GetUsersPerPage();
        }

        public override int CalculateNumPages(int numUsers)
        {
            // Rounds up: 25 users at 10 per page give 2 full pages plus a partial one, so 3; 0
            // users give 0.
            int pageCount = numUsers / UserPageView.GetUsersPerPage();
            if (numUsers % UserPageView.GetUsersPerPage() != 0)
            {
                pageCount++;
            }
            return pageCount;
        }

        protected virtual void RegisterButtonEvents(UserInfoBar userBar)
        {
            // The bar keeps this callback, because PullUserInfo with no callback leaves it in
            // place, so one registration per bar is enough.
            userBar.AssignButtonCallback(HandleUserButtonPressed);
        }

        private void HandleUserButtonPressed(OnlineUserCache user)
        {
            if (EventUserPressed != null)
            {
                EventUserPressed(user);
            }
        }
    }
}
