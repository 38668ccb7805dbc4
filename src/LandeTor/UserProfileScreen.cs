/*
 * Shows the level list of one online player, whose cache arrives as "userCache" in the screen
 * data, together with a follow toggle. OnScreenLoaded stores the cache and follow state before
 * running the base load, and GetLevelListID then takes the list ID from that cache. The back and
 * home handlers fall back to a connection check that routes either to the user levels screen or to
 * the main menu.
 */
using I2.Loc;
using LandeTor;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;

namespace LandeTor {
	public class UserProfileScreen : AbstractLevelSelectScreen {
        [SerializeField] private UserInfoBar    _userInfoBar;
        [SerializeField] private ColliderButton _followButton;
        [SerializeField] private GameObject     _followIcon;

        private OnlineUserCache _userCache;
        private LevelListID _levelListID;

        private bool _following;

        /// <summary>
        /// The cache and follow state are applied before base.OnScreenLoaded, so any list lookup
        /// made during the base load can see the user.
        /// </summary>
        public override void OnScreenLoaded(SObject data = null) {
            if (data != null && data.HasKey<OnlineUserCache>("userCache"))
                SetUserCache(data.Get<OnlineUserCache>("userCache"));

            if (_userCache != null)
                ToggleFollowing(SaveLoadManager.Instance.GetIsFollowingUser(_userCache.GUID));

            base.OnScreenLoaded(data);
        }

        /// <summary>
        /// Remembers the first list ID available from the user cache and returns null while no
        /// cache has been set.
        /// </summary>
        public override LevelListID GetLevelListID() {
            if (_levelListID == null && _userCache != null) {
                _levelListID = _userCache.LevelID;
            }
            return _levelListID;
        }

        protected override LevelType GetLevelType() {
            return LevelType.OnlineUser;
        }

        public override void OnTransitionComplete() {
            base.OnTransitionComplete();

            Screenshot.UpdateOnlineScreenshotList();
            PopulateBlankPages();
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.FollowPlayer, SingletonPrefab<Tutorial>.Instance.PuzzleWorldToTutorialWorld(_homeButton.transform.position).x);
        }

        protected override void AddPagesLayoutComponent(GameObject levelLayout) {
            _pagesLayouts = new IPagesLayout[] { levelLayout.AddComponent<EditablePagesLayout>() };
        }

        private void HandleNumPuzzlesUpdated(int numPuzzles) {
        }

        /// <summary>
        /// Flips the local state and icon, saves the new follow state for this user's GUID, and
        /// plays the matching sound at half volume.
        /// </summary>
        private void HandleFollowPressed() {
            ToggleFollowing(!_following);
            SaveLoadManager.Instance.SetIsFollowingUser(_userCache.GUID, _following);
            SoundProxy.Instance.PlaySFX(_following ? "favourite" : "unfavourite", 0.5f);
        }

        private void ToggleFollowing(bool following) {
            _following = following;
            _followIcon.SetActive(following);
        }

        protected override void RegisterEvents() {
            base.RegisterEvents();

            PagesLayout pagesLayout = (PagesLayout)_activeLayout;
            pagesLayout.EventNumPuzzlesUpdated += HandleNumPuzzlesUpdated;
            
            _followButton.EventButtonPressed += HandleFollowPressed;
        }

        protected override void UnregisterEvents() {
            base.UnregisterEvents();

            PagesLayout pagesLayout = (PagesLayout)_activeLayout;
            pagesLayout.EventNumPuzzlesUpdated -= HandleNumPuzzlesUpdated;
            _followButton.EventButtonPressed -= HandleFollowPressed;
        }

        /// <summary>
        /// A null cache clears the info bar to blank instead of filling it.
        /// </summary>
        protected override void SetUserCache(OnlineUserCache cache) {
            _userCache = cache;
            if(cache != null){
                _userInfoBar.SetInfoFromCache(cache);
            } else {
                _userInfoBar.SetBlankInfo();
            }
        }

        private void ToggleInputsBlocked(bool value) {
            _inputsBlocked = value;
        }

        /// <summary>
        /// Goes back to the main menu when the previous screen exists and is not the main menu.
        /// Otherwise input stays blocked during the connection check: success opens the user levels
        /// screen in Popular mode, failure opens the main menu.
        /// </summary>
        protected override void DoGoBack() {

            if (_inputsBlocked) {
                return;
            }

            Type prevScene = AbstractSingleton<MenuManager>.Instance.PreviousSceneType();

            if (prevScene != null && prevScene != typeof(MainMenuHorizontalScreen)) {
                AbstractSingleton<MenuManager>.Instance.RequestBack(null, typeof(MainMenuHorizontalScreen));
            } else {
                ToggleInputsBlocked(true);
                SingletonPrefab<OnlineManager>.Instance.VerifyConnectionWithPopups(false, (bool success) => {
                    ToggleInputsBlocked(false);

                    if (success) {
                        SObject sObject = new SObject();
                        sObject.Add<LevelSelectMode>("Mode", LevelSelectMode.OnlinePopular);
                        AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(UserLevelsScreen), TransitionType.SlideFromTop, sObject);
                    } else {
                        AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen), TransitionType.SlideFromTop);
                    }
                
                }, true, false);
            }

        }

        /// <summary>
        /// overrideOverlays skips only the UI input check; _inputsBlocked still stops the press.
        /// Without a cached user or level ID, the press is treated as a back action.
        /// </summary>
        protected override void HandleHomeButtonPressed(bool overrideOverlays = false) {
            
            if (_inputsBlocked || (!AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI) && !overrideOverlays)) {
                return;
            }

            if (_userCache == null || _userCache.LevelID == null) {
                DoGoBack();
            } else {
                base.HandleHomeButtonPressed(overrideOverlays);
            }
        }
    }
}
