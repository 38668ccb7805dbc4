using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using KamiScripting;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// Base of the screens that list levels on side-by-side pages (story, builder, explore, a
	/// player's profile, the admin lists). It loads the list for the current mode into its page
	/// layouts, scrolls the pages, focuses a level with the level info overlay, and opens it on the
	/// level screen and brings it back. Levels with no overlay mode (story) open at once; the
	/// others are focused first and opened from the overlay.
	/// </summary>
	public abstract class AbstractLevelSelectScreen : AbstractScreen
	{
		private class StoredPosition
		{
			public LevelSelectMode Mode;
			public int Page;
		}

		/// <summary>
		/// Where each screen type was left, so returning to it (back from the rank screen or a
		/// profile) shows the same list at the same page.
		/// </summary>
		private static readonly Dictionary<System.Type, StoredPosition> _storedPositions = new Dictionary<System.Type, StoredPosition>();

		// A workshop puzzle flies back to a fixed height, as the transitioner does.
		private const float WORKSHOP_ANIM_Y = 34.8f;

		[Header("Level Select")]
		[SerializeField] protected LevelScreen _levelScreen;
		[SerializeField] protected Transform _layoutParent;
		[SerializeField] protected GameObject _menuContent;
		[SerializeField] protected PageScrollbar _pageScrollbar;
		[SerializeField] protected GenericMultiScroller _levelScroller;
		[SerializeField] protected ColliderButton _homeButton;
		[SerializeField] protected LevelInfoOverlay _levelInfoOverlay;
		[SerializeField] protected LevelSelectModeButton[] _modeButtons;
		[SerializeField] private CanvasGroup _fadeableUIContent;
		[SerializeField] private CanvasGroup _fadeableLevelsContent;
		[SerializeField] private Material _sharedLevelMaterial;
		[SerializeField] private EditablePageView _pageViewPrefab;
		[SerializeField] private UserPageView _userPageViewPrefab;

		protected AllRendering _puzzleCamera;
		protected LevelSelectTransitioner _transitioner;

		protected IPagesLayout[] _pagesLayouts;
		protected IPagesLayout _activeLayout;
		protected int _activePagesLayout;

		// The scene sets the list the screen opens at when it is given none.
		[SerializeField] protected LevelSelectMode _mode;
		protected LevelSelectMode _duePageRefresh;
		protected bool _shouldRefresh;

		protected bool _inputsBlocked;
		protected bool _levelsLocked;
		protected bool _goingBack;
		protected bool _focusMode;
		protected bool _deleteFocusLevel;

		protected LevelSelectButton _buttonInFocus;
		protected Vector3 _lastPosition;
		protected Vector3 _lastScale;

		private Transform _scrollContent;
		private Transform[] _layoutContainers;
		private Vector3 _focusStartPosition;
		private int _startPage;
		private int _numLevels;

		private bool _isLevelUp;
		private bool _closingLevel;
		private bool _closeDeleted;
		private bool _wasBlankLevel;
		private LevelPlayMode _openPlayMode;

		private string _shareCode;
		private LevelInfoShared _sharedLevel;
		private LevelSelectButton _sharedButton;
		private OnlineUserCache _userCache;

		public bool IsLevelUp
		{
			get { return _isLevelUp; }
		}

		public LevelInfo LevelInFocus
		{
			get { return _focusMode && _buttonInFocus != null ? _buttonInFocus.LevelInfo : null; }
		}

		/// <summary>
		/// The list the screen shows in its current mode; null while it has none to show.
		/// </summary>
		public abstract LevelListID GetLevelListID();

		protected abstract LevelType GetLevelType();

		protected override void Awake()
		{
			_puzzleCamera = FindObjectOfType<AllRendering>();
			if (_puzzleCamera == null)
			{
				GameObject rendering = Instantiate(Resources.Load<GameObject>("AllRendering"));
				DontDestroyOnLoad(rendering);
				_puzzleCamera = rendering.GetComponent<AllRendering>();
			}

			CreateLayouts();

			_transitioner = new LevelSelectTransitioner();
			_transitioner.Init(_fadeableUIContent, _fadeableLevelsContent, _sharedLevelMaterial, _levelInfoOverlay, _pagesLayouts, _pageScrollbar);

			_levelInfoOverlay.gameObject.SetActive(false);

			ScrollbarType scrollbarType = GetLevelType() == LevelType.Story ? ScrollbarType.Stories : ScrollbarType.LevelSelect;
			_levelScroller.Init(_scrollContent, SCREEN_WIDTH, _pageScrollbar, scrollbarType);
			_levelScroller.LayoutScrollbar(0, scrollbarType, true, true, false);

			// The content is loaded once the screen has its data, in OnScreenLoaded.
			OnScreenCreated();
		}

		/// <summary>
		/// Reads "Mode" (the list to show), "Page" (the page to open at), "shareCode" (a shared
		/// puzzle to bring up once the screen is in) and "storyCode" (a shipped puzzle to open).
		/// Without them the screen returns to where it was last left, or starts at its scene's list
		/// and the first page.
		/// </summary>
		public override void OnScreenLoaded(SObject data = null)
		{
			base.OnScreenLoaded(data);

			StoredPosition stored = TakeStoredPosition();

			if (data != null && data.HasKey<LevelSelectMode>("Mode"))
			{
				_mode = data.Get<LevelSelectMode>("Mode");
			}
			else if (stored != null)
			{
				_mode = stored.Mode;
			}

			if (data != null && data.HasKeyInt("Page"))
			{
				_startPage = Mathf.Max(0, data.GetInt("Page"));
			}
			else if (stored != null && stored.Mode == _mode)
			{
				_startPage = stored.Page;
			}

			if (data != null && data.HasKeyString("shareCode"))
			{
				_shareCode = data.GetString("shareCode");
			}

			// A local puzzle code names a shipped puzzle: the screen opens at its page and opens it.
			LevelInfo named = data != null && data.HasKeyString("storyCode") ? AbstractSingleton<SaveLoadManager>.Instance.GetNamedLevelFromApp(data.GetString("storyCode")) : null;
			if (named != null)
			{
				_startPage = named.StoryPage - 1;
				StartCoroutine(OpenNamedLevel(named.GUID));
			}

			StartCoroutine(LoadContent());
		}

		public override void OnTransitionComplete()
		{
			base.OnTransitionComplete();

			_goingBack = false;

			if (!string.IsNullOrEmpty(_shareCode))
			{
				LevelType type = GetLevelType();
				if (type == LevelType.Story || type == LevelType.LocalWorkshop || type == LevelType.AdminEdit)
				{
					type = LevelType.OnlineUser;
				}

				_sharedLevel = new LevelInfoShared(_shareCode, type);
				_shareCode = null;
				_sharedLevel.Load(this, HandleSharedLevelLoaded);
			}
		}

		/// <summary>
		/// Once the screen is in, the named puzzle is pressed on its page, as a tap would; a locked
		/// page keeps it shut.
		/// </summary>
		private IEnumerator OpenNamedLevel(string guid)
		{
			while (AbstractSingleton<MenuManager>.Instance.Transitioning())
			{
				yield return null;
			}

			PagesLayout layout = _activeLayout as PagesLayout;
			PageView page = layout != null ? layout.GetCurrentPageView() : null;
			if (page != null && !page.Locked)
			{
				HandleLevelButtonPressed(page.GetLastButton(guid));
			}
		}

		protected virtual IEnumerator LoadContent()
		{
			// A list that fails to lay out still lets the screen come in, rather than holding the
			// transition.
			try
			{
				LoadPages(false, true);
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
			}

			yield return new WaitForEndOfFrame();

			OnScreenContentLoaded();
		}

		/// <summary>
		/// Loads the current mode's list into its layout. Blank pages show placeholders until
		/// PopulateBlankPages fills them; without restorePosition the list opens at its first page.
		/// </summary>
		protected void LoadPages(bool blank = false, bool restorePosition = true)
		{
			LevelListID listID = GetLevelListID();
			SetActiveLayout(_activePagesLayout);

			int startPage = restorePosition ? _startPage : 0;
			_startPage = 0;

			if (listID == null)
			{
				_activeLayout.ClearAllPages();
				_levelScroller.SetPageCount(0);
				ToggleCorrectModeButton(_mode);
				NumLevelsSet(0);
				return;
			}

			int total = AbstractSingleton<SaveLoadManager>.Instance.GetTotal(listID);
			AbstractPageView pagePrefab = _activeLayout is UserPagesLayout ? (AbstractPageView)_userPageViewPrefab : _pageViewPrefab;
			int pageCount = pagePrefab.CalculateNumPages(total);
			startPage = Mathf.Clamp(startPage, 0, Mathf.Max(0, pageCount - 1));

			_activeLayout.SetLoadType(listID);
			_activeLayout.Reload(startPage, blank);
			_levelScroller.SetPageCount(pageCount);
			_levelScroller.SetStartPage(startPage);

			ToggleCorrectModeButton(_mode);
			NumLevelsSet(total);
		}

		protected void PopulateBlankPages()
		{
			_activeLayout.PopulateBlankPages();
		}

		/// <summary>
		/// Remembers the list and page, so the screen comes back to them next time it opens.
		/// </summary>
		protected void StoreCurrentPosition()
		{
			StoredPosition position = new StoredPosition();
			position.Mode = _mode;
			position.Page = _activeLayout.GetCurrentPage();
			_storedPositions[GetType()] = position;
		}

		protected virtual void Update()
		{
			// Set from online callbacks, which may come from another thread.
			if (_deleteFocusLevel)
			{
				_deleteFocusLevel = false;
				DeleteFocusLevel();
			}

			if (_shouldRefresh && !_isLevelUp && !_focusMode && !_inputsBlocked)
			{
				_shouldRefresh = false;
				if (_mode == _duePageRefresh)
				{
					_startPage = _activeLayout.GetCurrentPage();
					LoadPages(false, true);
				}
			}

			if (Input.GetKeyDown(KeyCode.Escape) && AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				if (_isLevelUp)
				{
					CloseLevel(false);
				}
				else
				{
					HandleHomeButtonPressed();
				}
			}
		}

		#region Modes

		protected virtual void HandleModeChanged(LevelSelectMode mode)
		{
			HandleModeChanged(mode, false);
		}

		/// <summary>
		/// Switches the list; overrideInputs lets a switch through while inputs are blocked.
		/// </summary>
		protected virtual void HandleModeChanged(LevelSelectMode mode, bool overrideInputs)
		{
			if ((_inputsBlocked || _isLevelUp) && !overrideInputs)
			{
				return;
			}

			if (_focusMode)
			{
				Unfocus();
			}

			_mode = mode;
			LoadPages(false, false);
		}

		protected virtual void ToggleCorrectModeButton(LevelSelectMode mode)
		{
			for (int i = 0; i < _modeButtons.Length; i++)
			{
				_modeButtons[i].ToggleSelected(_modeButtons[i].Mode == mode);
			}
		}

		/// <summary>
		/// Told how many levels the list holds each time it is loaded.
		/// </summary>
		protected virtual void NumLevelsSet(int numLevels)
		{
			_numLevels = numLevels;
		}

		protected virtual void AddPagesLayoutComponent(GameObject levelLayout)
		{
			_pagesLayouts = new IPagesLayout[] { levelLayout.AddComponent<FixedPagesLayout>() };
		}

		#endregion

		#region Levels

		protected virtual void HandleLevelButtonPressed(LevelSelectButton button)
		{
			if (button == null || button.LevelInfo == null || button.Disabled)
			{
				return;
			}

			if (_inputsBlocked || _isLevelUp || _levelsLocked || !AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				return;
			}

			// A press that ends a swipe, or lands on the overlay, is not a level press.
			if (_levelScroller.Dragging || _levelScroller.Cycling || _levelScroller.OffCentre() || _levelInfoOverlay.ButtonPressed)
			{
				return;
			}

			PagesLayout layout = _activeLayout as PagesLayout;
			if (!_focusMode && layout != null && !layout.CurrentPageContainsButton(button))
			{
				return;
			}

			LevelInfo level = button.LevelInfo;

			if (_focusMode)
			{
				if (button == _buttonInFocus)
				{
					OpenLevel(level, PlayModeFor(level));
				}
				return;
			}

			if (!button.NewLevelButton && level.IsLoaded != LevelInfo.LoadState.Loaded)
			{
				return;
			}

			if (button.NewLevelButton || LevelInfoOverlay.GetOverlayModeForType(level.Type) == LevelInfoOverlayMode.None)
			{
				_buttonInFocus = button;
				OpenLevel(level, PlayModeFor(level));
			}
			else
			{
				FocusOnLevel(button, true);
			}
		}

		protected virtual void HandleLevelInfoButtonPressed(LevelInfoButton button)
		{
			if (!_focusMode || LevelInFocus == null || _isLevelUp)
			{
				return;
			}

			switch (button)
			{
				case LevelInfoButton.Level:
					OpenLevel(LevelInFocus, PlayModeFor(LevelInFocus));
					break;

				case LevelInfoButton.Share:
					ShareLinkManager shareLink = SingletonPrefab<OnlineManager>.Instance.GetComponentInChildren<ShareLinkManager>();
					if (shareLink != null)
					{
						shareLink.ShareLink(LevelInFocus, false, (bool success) => { });
					}
					break;

				case LevelInfoButton.AdminDelete:
					if (AdminSettings.GetIsAdmin())
					{
						LevelInfo level = LevelInFocus;
						SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("ADMIN DELETE", "Do you want to delete this level?",
							new string[] { "DELETE", "CANCEL" },
							(y) =>
							{
								if (y == 0)
								{
									SingletonPrefab<OnlineManager>.Instance.DeletePublishedLevel(level.GUID, s => { if (s) _deleteFocusLevel = true; });
								}
							}));
					}
					break;
			}
		}

		/// <summary>
		/// Builder levels open in the builder; every other level is played.
		/// </summary>
		private static LevelPlayMode PlayModeFor(LevelInfo level)
		{
			if (level.Type == LevelType.LocalWorkshop || level.Type == LevelType.AdminEdit)
			{
				return LevelPlayMode.EditOptions;
			}
			return LevelPlayMode.Play;
		}

		/// <summary>
		/// Opens the level held by the button in focus on the level screen; the puzzle flies up
		/// from the button.
		/// </summary>
		protected virtual void OpenLevel(LevelInfo levelInfo, LevelPlayMode playMode = LevelPlayMode.Play)
		{
			LevelSelectButton button = _buttonInFocus;
			if (levelInfo == null || _isLevelUp || button == null || button.LevelInfo != levelInfo)
			{
				return;
			}

			Vector3 position = button.GetLevelAnimCenter();
			Vector3 scale = button.GetLevelAnimScale();
			if (levelInfo.Type == LevelType.LocalWorkshop)
			{
				position.y = WORKSHOP_ANIM_Y;
			}

			_lastPosition = position;
			_lastScale = scale;
			_wasBlankLevel = levelInfo.BlankLevel;
			_openPlayMode = playMode;
			_closeDeleted = false;

			// Story levels are numbered from 1 for the level screen's tutorials.
			int index = -1;
			if (levelInfo.Type == LevelType.Story)
			{
				index = AbstractSingleton<SaveLoadManager>.Instance.GetLevelIndex(GetLevelListID(), levelInfo) + 1;
			}

			_isLevelUp = true;
			_inputsBlocked = true;
			_levelScroller.ToggleInputsBlocked(true);

			if (!_levelScreen.LoadLevel(levelInfo, position, scale, button, button.ScoreIcon, index, playMode, LevelLoadComplete, LevelTransitionUpComplete, CloseTransitionComplete))
			{
				_isLevelUp = false;
				_inputsBlocked = false;
				_levelScroller.ToggleInputsBlocked(_focusMode);
				return;
			}

			AbstractSingleton<SoundProxy>.Instance.PlaySFX("paper_pickup", 0.2f, 0, false, false);
			if (AbstractSingleton<SaveLoadManager>.Instance.GetDisableMusicInLevel())
			{
				AbstractSingleton<SoundProxy>.Instance.MuteMusic();
			}
			else
			{
				AbstractSingleton<SoundProxy>.Instance.ToggleInGame(true);
			}
		}

		/// <summary>
		/// The button hides once the puzzle has taken its place on screen, at the end of the frame.
		/// </summary>
		private void LevelLoadComplete()
		{
			DelayedCall.AtEndOfFrame(this, () =>
			{
				if (_buttonInFocus != null)
				{
					_buttonInFocus.ToggleHideWhenUsed(true);
					_transitioner.OpenLevel(_buttonInFocus, _puzzleCamera, _wasBlankLevel, _openPlayMode);
				}
			});
		}

		private void LevelTransitionUpComplete()
		{
			// The menu gives way to the puzzle, so it takes no input meant for the puzzle.
			_menuContent.SetActive(false);
			_puzzleCamera.SetMenuActive(false);
		}

		/// <summary>
		/// Brings the open level back down to its button. Called when the level screen goes back,
		/// and by anything that needs the level closed; deleted drops the level instead.
		/// </summary>
		public void CloseLevel(bool deleted)
		{
			if (!_isLevelUp || _closingLevel || _levelScreen.DirectorAnimatingIn())
			{
				return;
			}

			_closingLevel = true;
			_closeDeleted = deleted;

			AbstractSingleton<SoundProxy>.Instance.UnmuteMusic();
			AbstractSingleton<SoundProxy>.Instance.ToggleInGame(false);

			_transitioner.CloseLevelUnload(_menuContent, _puzzleCamera, _buttonInFocus, _levelScreen, deleted, ref _lastPosition, ref _lastScale);
		}

		/// <summary>
		/// didLand is true when the puzzle came down completed (or was dropped); otherwise it flew
		/// back to its button.
		/// </summary>
		protected virtual void CloseTransitionComplete(bool didLand)
		{
			_isLevelUp = false;
			_closingLevel = false;

			if (didLand && _openPlayMode == LevelPlayMode.Play)
			{
				AbstractSingleton<AdvertManager>.Instance.ShowInterstitial();
			}

			_menuContent.SetActive(true);
			_puzzleCamera.SetMenuActive(true);

			// A completed puzzle has already landed on its button and gone; one that flew back is
			// put away here. Either way the button shows its picture again.
			if (!didLand)
			{
				_levelScreen.TogglePuzzle(false);
			}
			if (_buttonInFocus != null)
			{
				_buttonInFocus.ToggleHideWhenUsed(false);
			}

			_transitioner.ToggleLevelOverlayInputsBlocked(false);
			_inputsBlocked = false;
			_levelScroller.ToggleInputsBlocked(_focusMode);

			bool edited = _openPlayMode == LevelPlayMode.EditOptions || _openPlayMode == LevelPlayMode.EditPainting || _openPlayMode == LevelPlayMode.EditTest;
			if (_closeDeleted || edited)
			{
				// The list changed under the page, so the page is loaded again.
				Unfocus();
				LevelListID listID = GetLevelListID();
				if (listID != null)
				{
					AbstractSingleton<SaveLoadManager>.Instance.InvalidateLevelList(listID);
				}
				_startPage = _activeLayout.GetCurrentPage();
				LoadPages(false, true);
			}
			else if (!_focusMode)
			{
				_buttonInFocus = null;
			}

			_closeDeleted = false;
		}

		#endregion

		#region Focus

		/// <summary>
		/// Zooms the button up and shows the level info overlay for its level.
		/// </summary>
		protected void FocusOnLevel(LevelSelectButton button, bool animate)
		{
			_buttonInFocus = button;
			_focusMode = true;
			_focusStartPosition = button.transform.position;
			_levelScroller.ToggleInputsBlocked(true);

			_transitioner.FocusOnLevel(button.LevelInfo, button, animate, HandleFocusZoom);

			Sprite image = button.GetImage();
			if (image != null)
			{
				_levelInfoOverlay.SetImage(image);
			}
		}

		private void HandleFocusZoom(bool zooming)
		{
			_inputsBlocked = zooming;
		}

		/// <summary>
		/// Leaves focus at once, with no animation.
		/// </summary>
		protected void Unfocus()
		{
			if (!_focusMode)
			{
				return;
			}

			_transitioner.Unfocus(_buttonInFocus, _focusStartPosition);
			_transitioner.UnfocusComplete(_buttonInFocus, _levelScroller);
			EndFocus();
		}

		private void EndFocus()
		{
			_focusMode = false;

			if (_sharedButton != null && _sharedButton == _buttonInFocus)
			{
				Destroy(_sharedButton.gameObject);
				_sharedButton = null;
			}

			_buttonInFocus = null;
		}

		/// <summary>
		/// Leaves focus, or the screen when nothing is in focus. overrideOverlays lets it through
		/// while an overlay holds the UI.
		/// </summary>
		protected virtual void HandleHomeButtonPressed(bool overrideOverlays = false)
		{
			if (_inputsBlocked || (!AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI) && !overrideOverlays))
			{
				return;
			}

			if (_isLevelUp)
			{
				return;
			}

			if (_focusMode)
			{
				// The button stays in focus until it has flown back, so callers can still use it.
				_inputsBlocked = true;
				LevelSelectButton button = _buttonInFocus;
				_transitioner.UnfocusFromHomeButton(button, _focusStartPosition, () =>
				{
					_transitioner.UnfocusComplete(button, _levelScroller);
					_inputsBlocked = false;
					if (_buttonInFocus == button)
					{
						EndFocus();
					}
				});
				return;
			}

			_goingBack = true;
			DoGoBack();
		}

		private void HandleHomeButton()
		{
			HandleHomeButtonPressed();
		}

		protected virtual void DoGoBack()
		{
			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen), TransitionType.SlideFromTop);
		}

		/// <summary>
		/// Drops the level in focus from the list: a builder level is deleted from the device,
		/// and the page is loaded again without it.
		/// </summary>
		protected void DeleteFocusLevel()
		{
			LevelInfo level = LevelInFocus;
			if (level == null)
			{
				return;
			}

			Unfocus();

			if (level.Type == LevelType.LocalWorkshop || level.Type == LevelType.AdminEdit)
			{
				AbstractSingleton<SaveLoadManager>.Instance.DeleteUserLevel(level.GUID);
			}

			LevelListID listID = GetLevelListID();
			if (listID != null)
			{
				AbstractSingleton<SaveLoadManager>.Instance.InvalidateLevelList(listID);
			}

			_startPage = _activeLayout.GetCurrentPage();
			LoadPages(false, true);
		}

		#endregion

		#region Players

		/// <summary>
		/// Opens the profile of a puzzle's creator, keeping this screen's place for the way back.
		/// </summary>
		public void GotoUserFromHere(OnlineUserCache user)
		{
			if (user == null || _isLevelUp)
			{
				return;
			}

			StoreCurrentPosition();
			_goingBack = true;
			_inputsBlocked = true;

			SObject data = new SObject();
			data.Add<OnlineUserCache>("userCache", user);
			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(UserProfileScreen), TransitionType.SlideFromBottom, data);
		}

		/// <summary>
		/// The player whose puzzles the screen lists, as a shared link names them.
		/// </summary>
		protected virtual void SetUserCache(OnlineUserCache cache)
		{
			_userCache = cache;
		}

		/// <summary>
		/// A shared puzzle is shown in focus on a button of its own; on a profile, its creator's
		/// puzzles are listed instead.
		/// </summary>
		private void HandleSharedLevelLoaded(LevelInfo level)
		{
			if (this == null)
			{
				return;
			}

			if (level == null || level.IsLoaded != LevelInfo.LoadState.Loaded || level.Deleted)
			{
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPT_ERRORLEVELDOWN"),
					ScriptLocalization.Get("_POPM_ERRORLEVELDOWN"), new string[] { ScriptLocalization.Get("_POPB_OKAY") }));
				return;
			}

			if (GetLevelType() == LevelType.OnlineUser)
			{
				if (!string.IsNullOrEmpty(level.UserGUID))
				{
					SetUserCache(SingletonPrefab<OnlineManager>.Instance.GetOnlineUser(level.UserGUID, false));
					LoadPages(false, false);
				}
				return;
			}

			PagesLayout layout = _activeLayout as PagesLayout;
			PageView page = layout != null ? layout.GetCurrentPageView() : null;
			LevelSelectButton template = page != null ? page.GetButtonAtIndex(0) : null;
			if (template == null || _isLevelUp || _inputsBlocked)
			{
				Debug.LogWarning("No place to show the shared puzzle " + level.GUID);
				return;
			}

			if (_focusMode)
			{
				Unfocus();
			}

			GameObject copy = Instantiate(template.gameObject);
			copy.transform.SetParent(template.transform.parent, false);
			copy.transform.localPosition = template.transform.localPosition;
			copy.transform.localScale = template.transform.localScale;
			copy.SetActive(true);

			_sharedButton = copy.GetComponent<LevelSelectButton>();
			_sharedButton.SetLevel(level, true);
			FocusOnLevel(_sharedButton, true);
		}

		#endregion

		#region Events

		protected virtual void RegisterEvents()
		{
			for (int i = 0; i < _pagesLayouts.Length; i++)
			{
				PagesLayout pages = _pagesLayouts[i] as PagesLayout;
				if (pages != null)
				{
					pages.EventButtonPressed += HandleLevelButtonPressed;
					pages.EventButtonImageLoaded += HandleButtonImageLoaded;
					pages.EventPageCountUpdated += HandlePageCountUpdated;
					pages.EventPageCleared += HandlePageCleared;
					pages.EventMovedOffLeft += HandleMovedOffLeft;
					pages.EventMovedOffRight += HandleMovedOffRight;
					pages.EventFavouriteToggled += HandleFavouriteUpdated;
					pages.EventEndlessChanged += HandleEndlessChanged;
				}

				UserPagesLayout users = _pagesLayouts[i] as UserPagesLayout;
				if (users != null)
				{
					users.EventPageCountUpdated += HandlePageCountUpdated;
					users.EventUserSelected += GotoUserFromHere;
				}
			}

			_levelScroller.PageFocusChanged += HandlePageFocusChanged;
			_levelScroller.EventSwipeComplete += HandleSwipeComplete;
			_levelScreen.EventBackButtonPressed += CloseLevel;
			_levelInfoOverlay.EventButtonPressed += HandleLevelInfoButtonPressed;
			_levelInfoOverlay.EventFavouriteUpdated += HandleFavouriteUpdated;
			_homeButton.EventButtonPressed += HandleHomeButton;

			for (int i = 0; i < _modeButtons.Length; i++)
			{
				_modeButtons[i].EventModeChanged += HandleModeChanged;
			}
		}

		protected virtual void UnregisterEvents()
		{
			for (int i = 0; i < _pagesLayouts.Length; i++)
			{
				PagesLayout pages = _pagesLayouts[i] as PagesLayout;
				if (pages != null)
				{
					pages.EventButtonPressed -= HandleLevelButtonPressed;
					pages.EventButtonImageLoaded -= HandleButtonImageLoaded;
					pages.EventPageCountUpdated -= HandlePageCountUpdated;
					pages.EventPageCleared -= HandlePageCleared;
					pages.EventMovedOffLeft -= HandleMovedOffLeft;
					pages.EventMovedOffRight -= HandleMovedOffRight;
					pages.EventFavouriteToggled -= HandleFavouriteUpdated;
					pages.EventEndlessChanged -= HandleEndlessChanged;
				}

				UserPagesLayout users = _pagesLayouts[i] as UserPagesLayout;
				if (users != null)
				{
					users.EventPageCountUpdated -= HandlePageCountUpdated;
					users.EventUserSelected -= GotoUserFromHere;
				}
			}

			_levelScroller.PageFocusChanged -= HandlePageFocusChanged;
			_levelScroller.EventSwipeComplete -= HandleSwipeComplete;
			_levelScreen.EventBackButtonPressed -= CloseLevel;
			_levelInfoOverlay.EventButtonPressed -= HandleLevelInfoButtonPressed;
			_levelInfoOverlay.EventFavouriteUpdated -= HandleFavouriteUpdated;
			_homeButton.EventButtonPressed -= HandleHomeButton;

			for (int i = 0; i < _modeButtons.Length; i++)
			{
				_modeButtons[i].EventModeChanged -= HandleModeChanged;
			}
		}

		private void OnEnable()
		{
			RegisterEvents();
		}

		private void OnDisable()
		{
			UnregisterEvents();
		}

		private void HandlePageFocusChanged(int page)
		{
			_activeLayout.SetPageScrolling(true);
			_activeLayout.FocusChanged(page);
		}

		private void HandleSwipeComplete(int page)
		{
			_activeLayout.SetPageScrolling(false);
			_activeLayout.SwipeComplete(page);
		}

		private void HandlePageCountUpdated(int pageCount)
		{
			_levelScroller.SetPageCount(pageCount);
		}

		/// <summary>
		/// The current page emptied (its last level was deleted), so there is one page fewer.
		/// </summary>
		private void HandlePageCleared()
		{
			_levelScroller.SetPageCount(Mathf.Max(0, _levelScroller.PageCount - 1));
		}

		/// <summary>
		/// A level moved onto the next page over; the pages follow it.
		/// </summary>
		private void HandleMovedOffLeft()
		{
			_levelScroller.PreviousPage();
		}

		private void HandleMovedOffRight()
		{
			_levelScroller.NextPage();
		}

		private void HandleButtonImageLoaded(LevelSelectButton button)
		{
			if (_focusMode && button == _buttonInFocus && button.GetImage() != null)
			{
				_levelInfoOverlay.SetImage(button.GetImage());
			}
		}

		private void HandleFavouriteUpdated(LevelInfo level, bool favourite)
		{
			if (level == null || _isLevelUp)
			{
				return;
			}

			level.NumStars += favourite ? 1 : -1;
			AbstractSingleton<SaveLoadManager>.Instance.SetIsFavourite(level, favourite, true);
			AbstractSingleton<SoundProxy>.Instance.PlaySFX(favourite ? "favourite" : "unfavourite", 0.5f, 0, false, false);

			_levelInfoOverlay.UpdateFavourite(level.NumStars, favourite);

			PagesLayout layout = _activeLayout as PagesLayout;
			if (layout != null)
			{
				layout.UpdateFavourite(level, favourite);
			}
		}

		/// <summary>
		/// An admin marking a puzzle for the endless stream: the level keeps the chosen state and
		/// its button shows it.
		/// </summary>
		private void HandleEndlessChanged(LevelInfo level, int state)
		{
			if (level == null || !AdminSettings.GetIsAdmin())
			{
				return;
			}

			level.EndlessDifficulty = state;

			PagesLayout layout = _activeLayout as PagesLayout;
			if (layout != null)
			{
				layout.UpdateEndless(level, state);
			}
		}

		#endregion

		#region Layouts

		/// <summary>
		/// The layouts share one scrolled holder; each keeps its pages in a container of its own,
		/// and only the active one's container shows.
		/// </summary>
		private void CreateLayouts()
		{
			GameObject levelLayout = new GameObject("LevelLayout");
			levelLayout.transform.SetParent(_layoutParent, false);
			_scrollContent = levelLayout.transform;

			AddPagesLayoutComponent(levelLayout);

			// A page template that stands in the scene is kept out of sight.
			HideTemplate(_pageViewPrefab.gameObject);
			HideTemplate(_userPageViewPrefab.gameObject);

			_layoutContainers = new Transform[_pagesLayouts.Length];
			for (int i = 0; i < _pagesLayouts.Length; i++)
			{
				GameObject container = new GameObject("Pages" + i);
				container.transform.SetParent(_scrollContent, false);
				_layoutContainers[i] = container.transform;

				GameObject prefab = _pagesLayouts[i] is UserPagesLayout ? _userPageViewPrefab.gameObject : _pageViewPrefab.gameObject;
				_pagesLayouts[i].Init(container.transform, prefab);
				container.SetActive(i == 0);
			}

			_activePagesLayout = 0;
			_activeLayout = _pagesLayouts[0];
		}

		private static void HideTemplate(GameObject template)
		{
			if (template.scene.IsValid())
			{
				template.SetActive(false);
			}
		}

		private void SetActiveLayout(int index)
		{
			if (index < 0 || index >= _pagesLayouts.Length)
			{
				index = 0;
			}

			IPagesLayout layout = _pagesLayouts[index];
			if (layout != _activeLayout)
			{
				_activeLayout.ClearAllPages();
			}

			for (int i = 0; i < _layoutContainers.Length; i++)
			{
				_layoutContainers[i].gameObject.SetActive(i == index);
			}

			_activePagesLayout = index;
			_activeLayout = layout;
		}

		private StoredPosition TakeStoredPosition()
		{
			StoredPosition stored;
			if (_storedPositions.TryGetValue(GetType(), out stored))
			{
				_storedPositions.Remove(GetType());
				return stored;
			}
			return null;
		}

		#endregion
	}
}
