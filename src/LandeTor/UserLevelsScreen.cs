/*
 * Runs the screen for browsing online player levels, switching between lists such as newest,
 * popular, favourites, followed players and a username search, plus extra admin-only lists. Mode
 * changes come in through HandleModeChanged. Some modes first prompt through an overlay (username,
 * move count, palette), and the popup callback finishes the switch by calling the base handler.
 * GetLevelListID then maps the current mode to a lazily created list ID and picks which of the two
 * page layouts to use. Update polls the newest list for changes in broadcast mode and applies the
 * result of a username search that was deferred through a flag.
 */
namespace LandeTor {
    using System.Collections;
    using System.Collections.Generic;
    using DG.Tweening;
    using DG.Tweening.Plugins;
    using DG.Tweening.Plugins.Options;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;

    /// <summary>
    /// Both the "no results" message panel and the admin palette picker are shared across modes;
    /// each Set*Message call resets the panel through ToggleMessage before changing it.
    /// </summary>
    public class UserLevelsScreen : AbstractLevelSelectScreen {
        [SerializeField] private GameObject    _noFavouritesMessage;
        [SerializeField] private TextMeshProUGUI _messageTitle;
        [SerializeField] private Text          _messageBody;
        [SerializeField] private GameObject    _followIcon;
        [SerializeField] private Sprite        _homeSprite;
        [SerializeField] private Sprite        _backSprite;
        [SerializeField] private Image         _backButtonImage;
        [SerializeField] private ColliderButton _rankButton;
        [SerializeField] private CanvasGroup   _fadeOut;
        [SerializeField] private LevelSelectModeButton _hideEndlessToggle;

        /// <summary>
        /// One cached LevelListID per mode, created on first use in GetLevelListID so repeated
        /// lookups return the same instance.
        /// </summary>
        private LevelListID _levelListNewestID;
        private LevelListID _levelListPopularID;
        private LevelListID _levelListFavsID;
        private LevelListID _levelListAdminPaletteID;
        private LevelListID _levelListUsernameID;
        private LevelListID _levelListAdminMovesID;
        private LevelListID _levelListAdminAllTimeID;
        private LevelListID _levelListAdminQualityID;
        private LevelListID _levelListAdminReportsID;
        private LevelListID _levelListEndlessID;
        private LevelListID _levelListFollowingID;

        private LevelInfoShared _levelInfoShared;
        private OverlayInfo _connectingPopup;
        private LockedLevelsOverlay _lockedOverlay;
        /// <summary>
        /// Seconds between change checks on the newest list; the large default is replaced with 10
        /// whenever broadcast mode is active.
        /// </summary>
        private float _changeRefreshTime = 9999.0f;
        private bool  _changeRefreshEnabled = false;
        private float _changeRefreshTaken;
        private ExtraColorSelection _extraPalettes;
        private string _activeAdminPalette;
        private string _searchedName;

        /// <summary>
        /// Set by the username search callback and consumed by Update, so the mode switch and
        /// message update run inside the frame loop rather than inside the callback.
        /// </summary>
        private bool _updateUsernameModeOnMainThread;
        /// <summary>
        /// Set when the connecting popup is dismissed with its right-side button; checked in Update
        /// so a cancelled search does not switch to Username mode.
        /// </summary>
        private bool _cancelledSearch;

        protected override void Awake() {
            base.Awake();

            AnalyticsManager.Instance.ModeChanged(AnalyticsManager.ModeOption.User);

            // The locked overlay only exists when the full game is not unlocked and the demo flag
            // is off; UnregisterEvents checks it for null for this reason.
            if (!SaveLoadManager.Instance.IsFullGameUnlocked() && !DemoConfig.PUBLIC_INCLUDED) {
                _lockedOverlay = new LockedLevelsOverlay();
                _lockedOverlay.Init(_layoutParent.parent);

                _lockedOverlay.ToggleOverlay(LockedOverlayType.DemoGame, true);
                _lockedOverlay.EventFullGameUnlocked += HandleFullGameUnlocked;

                Transform overlayForm = _lockedOverlay.GetOverlay().transform;
                overlayForm.localPosition = new Vector3(0.0f,-101f,-5f);
            }

            _transitioner.InitBackButton(_homeSprite, _backSprite, _backButtonImage);

            // Admin-only: makes the hide-endless toggle show the saved setting when the screen
            // opens; clicks are handled later by HandleHideEndlessToggled.
            if (AdminSettings.GetIsAdmin() && SaveLoadManager.Instance.GetHideEndless() && _hideEndlessToggle != null) {
                _hideEndlessToggle.ToggleSelected(true);
            }
        }

        public override void OnScreenLoaded(SObject data = null) {
            base.OnScreenLoaded(data);

            if (AdminSettings.GetIsAdmin()) {
                StartCoroutine(WaitToLoadPalettes());
            }
        }

        /// <summary>
        /// Subscribes to the palette picker first, then waits until the end of the frame before
        /// creating the admin palettes, and starts with the "1WDefault" palette name active.
        /// </summary>
        private IEnumerator WaitToLoadPalettes() {
            _extraPalettes = _levelScreen.GetExtraPalettes();
            _extraPalettes.EventPaletteSelected += HandlePaletteSelected;
            yield return new WaitForEndOfFrame();
            _levelScreen.AdminCreateExtraPalettes();
            _activeAdminPalette = "1WDefault";
        }

        /// <summary>
        /// Admin shortcut on the up arrow: if every level on the current page is already endless,
        /// all are turned off; otherwise all are turned on. It does nothing unless the active
        /// layout is a PagesLayout with a current page view.
        /// </summary>
        private void adminSetAllEndless() {
            if (_activeLayout is PagesLayout) {
                PagesLayout pagesLayouts = _activeLayout as PagesLayout;
                PageView pageView = pagesLayouts.GetCurrentPageView();

                if (pageView != null) {
                    if (pageView.AdminEndlessAllOn()) {
                        pageView.AdminEndlessSetAll(false);
                    } else {
                        pageView.AdminEndlessSetAll(true);
                    }

                }
            }
        }

        protected override void Update() {

            base.Update();

            // This runs every frame, so in broadcast mode the interval is forced back to 10
            // seconds even if the block below zeroed it on an earlier frame.
            if (CodeManager.Instance.IsBroadcastMode()) {
                _changeRefreshTime = 10.0f;
                _changeRefreshEnabled = true;
            }

            if (AdminSettings.IsAdmin == true && Input.GetKeyDown(KeyCode.UpArrow)) {
                adminSetAllEndless();
            }

            // In Newest mode the timer only advances while nothing is focused or levelled up and
            // the first page is shown. For example, at 60 fps with a 10 second interval,
            // _changeRefreshTaken passes 10 after about 601 frames, resets to 0 and triggers one
            // CheckChanged. A change invalidates the list and queues a page refresh through
            // _duePageRefresh and _shouldRefresh.
            if (_mode == LevelSelectMode.OnlineNewest) {
                if (IsLevelUp || _focusMode == true || _activeLayout.GetCurrentPage() > 0) {
                    _changeRefreshTime = 0.0f;
                } else if (_changeRefreshEnabled) {
                    _changeRefreshTaken += Time.deltaTime;
                    if (_changeRefreshTaken > _changeRefreshTime) {
                        _changeRefreshTaken = 0.0f;
                        LevelListOnline levelList = SaveLoadManager.Instance.GetLevelList(new LevelListID(LevelType.OnlineLatest)) as LevelListOnline;
                        if (levelList != null) {
                            levelList.CheckChanged();
                            if (levelList.IsChanged()) {
                                levelList.Invalidate();
                                _duePageRefresh = LevelSelectMode.OnlineNewest;
                                _shouldRefresh = true;
                            }
                        }
                    }
                }
            }

            // Completes a username search: clears the flag so it runs once, dismisses the current
            // overlay and withdraws the connecting popup if it is still queued. The switch to
            // Username mode happens only when the search was not cancelled.
            if (_updateUsernameModeOnMainThread) {
                _updateUsernameModeOnMainThread = false;

                SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true);

                if (SingletonPrefab<OverlayManager>.Instance.QueueContainsOverlay("KamiPopupConnecting") && _connectingPopup != null) {
                    SingletonPrefab<OverlayManager>.Instance.CancelOverlay(_connectingPopup);
                }

                if (!_cancelledSearch) {
                    // Calls the base handler directly because this class's HandleModeChanged would
                    // reopen the search prompt for Username mode.
                    base.HandleModeChanged(LevelSelectMode.Username);
                    SetUsersFoundMessage();
                    _cancelledSearch = false;
                }
            }
        }

        /// <summary>
        /// Resets the layout index to 0 (EditablePagesLayout); Username and Following set it to 1,
        /// which is UserPagesLayout in the array built by AddPagesLayoutComponent. Favourites
        /// refreshes the saved favourites before returning its ID.
        /// </summary>
        public override LevelListID GetLevelListID() {

            _activePagesLayout = 0;

            if (_mode == LevelSelectMode.OnlineNewest) {
                if( _levelListNewestID == null ){
                    _levelListNewestID = new LevelListID(LevelType.OnlineLatest);
                }
                return _levelListNewestID;
            }

            if (_mode == LevelSelectMode.OnlinePopular) {
                if( _levelListPopularID == null ){
                    _levelListPopularID = new LevelListID(LevelType.OnlinePopular);
                }
                return _levelListPopularID;
            }

            if (_mode == LevelSelectMode.Favourites) {
                SaveLoadManager.Instance.RefreshFavourites();
                if( _levelListFavsID == null ){
                    _levelListFavsID = new LevelListID(LevelType.Favourites);
                }
                return _levelListFavsID;
            }

            if (_mode == LevelSelectMode.Username) {
                _activePagesLayout = 1;

                if( _levelListUsernameID == null ){
                    _levelListUsernameID = new LevelListID(LevelType.Username);
                }
                return _levelListUsernameID;
            }

            if (_mode == LevelSelectMode.Following) {
                _activePagesLayout = 1;

                if( _levelListFollowingID == null ){
                    _levelListFollowingID = new LevelListID(LevelType.Following);
                }
                return _levelListFollowingID;
            }

            // Admin lists are only handed out when IsAdmin is set; any other mode falls through to
            // the newest list's cached field.
            if (AdminSettings.IsAdmin) {
                if (_mode == LevelSelectMode.AdminPalette) {
                    if( _levelListAdminPaletteID == null ){
                        _levelListAdminPaletteID = new LevelListID(LevelType.AdminPalette);
                    }
                    return _levelListAdminPaletteID;
                }
                if (_mode == LevelSelectMode.AdminMoves) {
                    if( _levelListAdminMovesID == null ){
                        _levelListAdminMovesID = new LevelListID(LevelType.AdminMoves);
                    }
                    return _levelListAdminMovesID;
                }
                if (_mode == LevelSelectMode.AdminAllTime) {
                    if( _levelListAdminAllTimeID == null ){
                        _levelListAdminAllTimeID = new LevelListID(LevelType.AdminAllTime);
                    }
                    return _levelListAdminAllTimeID;
                }
                if (_mode == LevelSelectMode.AdminQuality) {
                    if( _levelListAdminQualityID == null ){
                        _levelListAdminQualityID = new LevelListID(LevelType.AdminQuality);
                    }
                    return _levelListAdminQualityID;
                }
                if (_mode == LevelSelectMode.AdminReports) {
                    if( _levelListAdminReportsID == null ){
                        _levelListAdminReportsID = new LevelListID(LevelType.AdminReports);
                    }
                    return _levelListAdminReportsID;
                }
                if (_mode == LevelSelectMode.Endless) {
                    if( _levelListEndlessID == null ){
                        _levelListEndlessID = new LevelListID(LevelType.AdminEndless);
                    }
                    return _levelListEndlessID;
                }
            }
            return _levelListNewestID;
        }

        protected override LevelType GetLevelType() {
            return LevelType.OnlinePopular;
        }

        /// <summary>
        /// Loads the pages, then waits until the end of the frame before reporting the content as
        /// loaded.
        /// </summary>
        protected override IEnumerator LoadContent() {
            LoadPages(true, true);

            yield return new WaitForEndOfFrame();

            OnScreenContentLoaded();
        }

        public override void OnTransitionComplete() {
            base.OnTransitionComplete();

            Screenshot.UpdateOnlineScreenshotList();
            PopulateBlankPages();
        }

        /// <summary>
        /// Returns to the horizontal main menu, sliding from the top, with a "Page" value of 3 in
        /// the screen data.
        /// </summary>
        protected override void DoGoBack() {
            SObject data = new SObject();
            data.AddInt("Page", 3);
            AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen), TransitionType.SlideFromTop, data);
        }

        /// <summary>
        /// Shows the empty-favourites message only in Favourites mode when the saved favourites
        /// count is 0; in every other case ToggleMessage hides the panel.
        /// </summary>
        private void SetFavouritesMessage() {
            bool favouritesEmpty = _mode == LevelSelectMode.Favourites;
            favouritesEmpty = favouritesEmpty && SaveLoadManager.Instance.GetFavourites().Count == 0;

            ToggleMessage(favouritesEmpty, "_NO_FAV_HDR", "_NO_FAV_DESC");
        }

        /// <summary>
        /// After ToggleMessage has hidden the follow icon and reset the body text to y -196.6, an
        /// empty Following list shows the icon again and moves the body text down to y -363.
        /// </summary>
        private void SetFollowingMessage() {
            bool followingEmpty = _mode == LevelSelectMode.Following;
            followingEmpty = followingEmpty && SaveLoadManager.Instance.GetNumFollowed() == 0;
            ToggleMessage(followingEmpty, "_EXP_FOLLOWING_NONE_T", "_EXP_FOLLOWING_NONE_D");

            if (followingEmpty) {
                _followIcon.gameObject.SetActive(true);
                 _messageBody.transform.localPosition = new Vector3(0f, -363f, 0f);
            }
        }

        /// <summary>
        /// Reads the total from a fresh Username list ID and swaps the "[NAME]" placeholder in the
        /// localized body for the name that was searched.
        /// </summary>
        private void SetUsersFoundMessage() {
            bool usersEmpty = _mode == LevelSelectMode.Username;
            usersEmpty = usersEmpty && SaveLoadManager.Instance.GetTotal(new LevelListID(LevelType.Username)) == 0;

            ToggleMessage(usersEmpty, "_SEARCH_NO_T", "_SEARCH_NO_D");

            if (usersEmpty) {
                _messageBody.text = _messageBody.text.Replace("[NAME]", _searchedName);
            }
        }

        /// <summary>
        /// Always hides the follow icon and puts the body text back at its default position; the
        /// title and body are only localized when the panel is shown.
        /// </summary>
        private void ToggleMessage(bool active, string titleKey, string bodyKey) {
            _noFavouritesMessage.SetActive(active);
            _followIcon.gameObject.SetActive(false);
             _messageBody.transform.localPosition = new Vector3(0f, -196.6f, 0f);

            if (active) {
                _messageTitle.text = I2.Loc.ScriptLocalization.Get(titleKey);
                _messageBody.text = I2.Loc.ScriptLocalization.Get(bodyKey);
            }
        }

        /// <summary>
        /// Selecting the current mode again does nothing, except for AdminPalette, AdminMoves and
        /// Username, which prompt for new input each time.
        /// </summary>
        protected override void HandleModeChanged(LevelSelectMode mode) {

            if (mode == _mode &&
                mode != LevelSelectMode.AdminPalette &&
                mode != LevelSelectMode.AdminMoves &&
                mode != LevelSelectMode.Username) {
                return;
            }

            // Invalidating the latest list makes a switch to Newest load fresh data instead of
            // reusing the cached pages.
            if( mode == LevelSelectMode.OnlineNewest) {
                SaveLoadManager.Instance.InvalidateLevelList(new LevelListID(LevelType.OnlineLatest));
            }

            // Username mode does not switch here: the prompt's callback, UsernameEntered, starts
            // the search, and Update makes the actual switch once results arrive.
            if (mode == LevelSelectMode.Username) {
                SObject eventObj = new SObject();
                eventObj.AddString("Title", I2.Loc.ScriptLocalization.Get("_EXP_SEARCH_PLAYER_T"));
                eventObj.AddString("Message", I2.Loc.ScriptLocalization.Get("_EXP_SEARCH_PLAYER_D"));
                eventObj.Add<System.Action<string>>("Callback", UsernameEntered);
                SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupGift", eventObj));
                return;
            }

            if (AdminSettings.GetIsAdmin()) {
                if (mode == LevelSelectMode.AdminMoves) {
                    SObject eventObj = new SObject();
                    eventObj.AddString("Title", "ENTER MOVE COUNT");
                    eventObj.Add<System.Action<int>>("Callback", MoveCountEntered);
                    SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupGift", eventObj));
                    return;
                }

                // Blocks input and fades in the overlay over 0.3 s while the palette picker is
                // open; HandlePaletteSelected reverses both steps.
                if (mode == LevelSelectMode.AdminPalette) {
                    _inputsBlocked = true;
                    _fadeOut.gameObject.SetActive(true);
                    _fadeOut.DOFade(1f, 0.3f).SetEase(Ease.InOutQuad);
                     _extraPalettes.Show();
                    return;
                }
            }

            // Online modes switch only if the connection check reports success. Favourites
            // switches right away, without a connection check.
            if (mode != LevelSelectMode.Favourites) {
                SingletonPrefab<OnlineManager>.Instance.VerifyConnectionWithPopups(false, (bool c) => { if (c) { base.HandleModeChanged(mode); } return; }, false, true);
            } else {
                base.HandleModeChanged(mode);
            }

            // The message chosen depends on _mode at this point; if the switch has not happened
            // yet, the message reflects the previous mode.
            if (_mode == LevelSelectMode.Favourites) {
                SetFavouritesMessage();
            } else {
                SetFollowingMessage();
            }
        }

        /// <summary>
        /// The array order matters: index 0 and 1 match the _activePagesLayout values set in
        /// GetLevelListID.
        /// </summary>
        protected override void AddPagesLayoutComponent(GameObject levelLayout) {
            _pagesLayouts = new IPagesLayout[] {
                levelLayout.AddComponent<EditablePagesLayout>(),
                levelLayout.AddComponent<UserPagesLayout>()
            };
        }

        /// <summary>
        /// After a focused online user level closes, the favourite tutorial step is shown first if
        /// it is due, and the explore rank check runs as its completion callback; otherwise the
        /// rank check runs right away.
        /// </summary>
        protected override void CloseTransitionComplete(bool didLand) {
            base.CloseTransitionComplete(didLand);

            if (_focusMode && _buttonInFocus != null && _buttonInFocus.LevelInfo != null && IsOnlineUserLevel(_buttonInFocus.LevelInfo)) {
                if (SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.Favourite)) {
                    SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.Favourite, CheckForExploreRanks);
                } else {
                    CheckForExploreRanks();
                }
            }
        }

        private bool IsOnlineUserLevel(LevelInfo levelInfo) {
            return levelInfo.Type == LevelType.OnlineLatest || levelInfo.Type == LevelType.OnlinePopular || levelInfo.Type == LevelType.OnlineUser;
        }

        /// <summary>
        /// When a new explore rank is reported, input stays blocked while the rank popup is shown.
        /// </summary>
        private void CheckForExploreRanks() {
            RankEntry? rank = null;
            SaveLoadManager.Instance.CheckForExploreRanks(out rank);

            if (rank.HasValue) {
                _inputsBlocked = true;
                new RankAnywhere().Appear(rank.Value, RankPage.Explore);
            }
        }

        /// <summary>
        /// When the full game is unlocked from the locked overlay, the page overlays are updated,
        /// but only if the active layout is page-based.
        /// </summary>
        private void HandleFullGameUnlocked() {
            if (_activeLayout.GetPageType() == PagesEnum.Pages) {
                PagesLayout pagesLayout = (PagesLayout)_activeLayout;
                pagesLayout.UpdateOverlays(true);
            }
        }

        /// <summary>
        /// Toggles only the panel's visibility when the favourites page count changes; the title
        /// and body keep whatever text was last set.
        /// </summary>
        private void HandleNumPuzzlesUpdated(int numPuzzles) {
            bool favouritesEmpty = _mode == LevelSelectMode.Favourites;
            favouritesEmpty &= numPuzzles == 0;
            _noFavouritesMessage.SetActive(favouritesEmpty);
        }

        /// <summary>
        /// Ignored while input is blocked, while UI input is disallowed, or when the player has no
        /// explore rank. Otherwise it marks the screen as going back and stores the current
        /// position before opening the rank screen.
        /// </summary>
        public void OpenRankScreen() {
            if (_inputsBlocked == true || !AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI)) {
                return;
            }

            if (SaveLoadManager.Instance.GetHighestExploreRank() == null) {
                return;
            }

            _goingBack = true;

            StoreCurrentPosition();

            SObject data = new SObject();
            data.Add<RankPage>("StartPage", RankPage.Explore);
            AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(RankScreen), TransitionType.SlideFromTop, data);
        }

        /// <summary>
        /// The connecting popup is queued before the request starts; clearing _cancelledSearch
        /// means a cancel from an earlier search cannot suppress this one.
        /// </summary>
        private void UsernameEntered(string username) {
            ShowConnectingPopup();

            _searchedName = username;
            _cancelledSearch = false;
            SaveLoadManager.Instance.GetUsersByName(username,UsernamesFound);
        }

        /// <summary>
        /// The list of found users is not used here; the switch only sets the flag, and
        /// SetUsersFoundMessage later reads the total from the save manager.
        /// </summary>
        private void UsernamesFound(List<string> users) {
            _updateUsernameModeOnMainThread = true;
        }

        /// <summary>
        /// Stores the move count entered in the admin prompt, then switches mode through the base
        /// handler, skipping this class's prompt logic.
        /// </summary>
        private void MoveCountEntered(int moveCount) {
            SaveLoadManager.Instance.SetActiveAdminMoves(moveCount);
            base.HandleModeChanged(LevelSelectMode.AdminMoves);
        }

        private void ShowConnectingPopup() {
            SObject info = new SObject();
            info.AddBool("cancel", true);
            info.Add<System.Action<int>>("callback", ConnectingPopupCallback);
            _connectingPopup = new OverlayInfo("KamiPopupConnecting", info);
            SingletonPrefab<OverlayManager>.Instance.QueueOverlay(_connectingPopup, new PopupSettings(PopupAnim.VerticalMoveFade));
        }

        private void ConnectingPopupCallback(int index) {
            if (index == (int)PopupSide.Right) {
                _cancelledSearch = true;
            }
        }

        /// <summary>
        /// Fades the overlay out and deactivates it once the fade completes, hides the picker, and
        /// records the chosen palette name both locally and in the save manager before unblocking
        /// input and switching mode.
        /// </summary>
        private void HandlePaletteSelected(ExtraPalette palette) {

            _fadeOut.DOFade(0f, 0.3f).SetEase(Ease.InOutQuad).OnComplete(() => {
                _fadeOut.gameObject.SetActive(false);
            });

            _extraPalettes.Hide();
            _extraPalettes.DisableCurrentPalette();
            _activeAdminPalette = palette.Palette.Name;
            SaveLoadManager.Instance.SetActiveAdminPalette(_activeAdminPalette);

            _inputsBlocked = false;

            base.HandleModeChanged(LevelSelectMode.AdminPalette);
        }

        /// <summary>
        /// The toggle's visual state is set from the saved value after toggling it, so the button
        /// and the stored setting stay in agreement.
        /// </summary>
        private void HandleHideEndlessToggled(LevelSelectMode mode) {
            SaveLoadManager.Instance.ToggleHideEndless();
            _hideEndlessToggle.ToggleSelected(SaveLoadManager.Instance.GetHideEndless());
        }

        protected override void RegisterEvents() {
            base.RegisterEvents();

            if (_activeLayout.GetPageType() == PagesEnum.Pages) {
                PagesLayout pagesLayout = (PagesLayout)_activeLayout;
                pagesLayout.EventNumPuzzlesUpdated += HandleNumPuzzlesUpdated;
            }

            // Removing the handler before adding it keeps a single subscription, even though
            // WaitToLoadPalettes may already have added one.
            if (AdminSettings.GetIsAdmin() && _extraPalettes != null) {
                _extraPalettes.EventPaletteSelected -= HandlePaletteSelected;
                _extraPalettes.EventPaletteSelected += HandlePaletteSelected;
            }

            _rankButton.EventButtonPressed += OpenRankScreen;

            if (_hideEndlessToggle != null) {
                _hideEndlessToggle.EventModeChanged += HandleHideEndlessToggled;
            }
        }

        /// <summary>
        /// Mirrors RegisterEvents, and also unsubscribes from the locked overlay's unlock event
        /// that was added in Awake.
        /// </summary>
        protected override void UnregisterEvents() {
            base.UnregisterEvents();

            if (_activeLayout.GetPageType() == PagesEnum.Pages) {
                PagesLayout pagesLayout = (PagesLayout)_activeLayout;
                pagesLayout.EventNumPuzzlesUpdated -= HandleNumPuzzlesUpdated;
            }

            _rankButton.EventButtonPressed -= OpenRankScreen;

            if (_lockedOverlay != null){
                _lockedOverlay.EventFullGameUnlocked -= HandleFullGameUnlocked;
            }

            if (AdminSettings.GetIsAdmin() && _extraPalettes != null) {
                _extraPalettes.EventPaletteSelected -= HandlePaletteSelected;
            }

            if (_hideEndlessToggle != null) {
                _hideEndlessToggle.EventModeChanged -= HandleHideEndlessToggled;
            }
        }
    }
}
