/*
 * Drives the daily challenge menu: a horizontal strip of day tiles built from an
 * AbstractLevelList, with a time-left and percent-perfected readout for the focused day, plus
 * open, close, share, favourite, rank and user-profile actions. OnScreenLoaded stores the list and
 * starts LoadContent, which builds five tiles and wires their events. From then on the scroller's
 * PageFocusChanged sets the static CURRENT_INDEX, which every action uses to pick its tile.
 * Opening a level blocks input until LevelScreen calls CloseTransitionComplete. The sticker-landed
 * callback then feeds the progress bar and may play the rank-unlock sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Ins = I2.Loc.ScriptLocalization;

namespace LandeTor
{
	public class DailyChallengeScreen : AbstractScreen
	{
		/// <summary>
		/// Not referenced in the code below; the zoomed-out puzzle scales are set inline in
		/// OpenLevel and CloseLevel.
		/// </summary>
		private const float PUZZLE_SCALE = 0.5987f;

		[SerializeField]
		private GameObject _allContent;
		[SerializeField]
		private ColliderButton _backButton;
		[SerializeField]
		private ColliderButton _rankButton;
		[SerializeField]
		private UIButton _shareButton;		 
		[SerializeField]
		private LevelScreen _levelScreen;
		[SerializeField]
		private CanvasGroup _uiFadeable;
		[SerializeField]
		private CanvasGroup _levelsFadeable;
		[SerializeField]
		private Material _levelsMaterial;
		[SerializeField]
		private GameObject _dailyLevelPrefab;
		[SerializeField]
		private Transform _levelsParent;
		[SerializeField]
		private CanvasGroup _leftArrow;
		[SerializeField]
		private CanvasGroup _rightArrow;
		[SerializeField]
		private TMPro.TextMeshProUGUI _timeLeftCountText;
		[SerializeField]
		private TMPro.TextMeshProUGUI _timeLeftText;
		[SerializeField]
		private TMPro.TextMeshProUGUI _percentCompleteText;
		[SerializeField]
		private TMPro.TextMeshProUGUI _altTimeLeftText;
		[SerializeField]
		private TMPro.TextMeshProUGUI _altPerfectedText;
		[SerializeField]
		private CanvasGroup _perfectedCanvas;
		[SerializeField]
		private GameObject _defaultTimeLeftText;
		[SerializeField]
		private UnityEngine.UI.Text _createdByText;
		[SerializeField]
		private GameObject _daysLeftIcon;
		[SerializeField]
		private GameObject _perfectedIcon;
		[SerializeField]
		private DailyChallenge.DailyProgressBar _progressBar;
		[SerializeField]
        private KamiPopupGenericButton _userButton;
		[SerializeField]
		private UnityEngine.UI.CanvasScaler _canvasScaler;

		/// <summary>
		/// Looked up in Awake; faded in once a level has loaded and faded out when it closes.
		/// </summary>
		protected AllRendering _puzzleCamera;
		private List<DailyLevel> _levels;
		private AbstractLevelList _levelList;
		private Photobooth _photobooth;

		/// <summary>
		/// Set when the arrows fade out for an off-centre drag, and cleared by SwipeComplete so the
		/// next drag can fade them again.
		/// </summary>
		private bool _fading;
		/// <summary>
		/// Mirrored into the scroller by ToggleInputsBlocked. It is set while a level is up and
		/// before leaving for the rank or profile screen.
		/// </summary>
		private bool _inputsBlocked;

		private Vector3 _puzzlePosition;
		private Coroutine _userRoutine;
		private UnityEngine.UI.Image _userButtonImage;
		private RectTransform _userButtonTransform;		
		private LockedLevelsOverlay _lockedOverlay;
		private DailyLevelsLayout _levelLayout;
		private GenericScroller _scroller;
		private UserHelper _userHelper;
		private RankWinSticker _stickerPrefab;
		private Coroutine _textSetRoutine;
		
		/// <summary>
		/// Static, so it outlives this screen instance; LoadContent reopens the strip on page
		/// CURRENT_INDEX + 1, the day last focused. It is -1 while page 0 is focused.
		/// </summary>
		private static int CURRENT_INDEX; 
		/// <summary>
		/// How many level infos have been requested from _levelList so far. TimeTravelSelected uses
		/// it as the offset for the next batch of five.
		/// </summary>
		private int _currentTotal;
		/// <summary>
		/// Whether the opened day already had a badge of 3 before this play. When it had,
		/// CheckForDailyRanks does not advance the progress bar again.
		/// </summary>
		private bool _wasComplete;
		private bool _isLevelUp;

		public bool IsLevelUp{get { return _isLevelUp; }}

		protected override void Awake()
		{
			_puzzleCamera = GameObject.FindObjectOfType<AllRendering>();
			AbstractSingleton<AnalyticsManager>.Instance.ModeChanged(AnalyticsManager.ModeOption.Daily);
			GetUserHelper();

			_allContent.SetActive(false);

			// Covers Contents[1], a screen content root inherited from AbstractScreen, and is
			// shown over the levels when daily challenges are outside the demo.
			if (_lockedOverlay == null)
			{
				_lockedOverlay = new LockedLevelsOverlay();
				_lockedOverlay.Init(Contents[1], 0);
			}

			if (!AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked() && !DemoConfig.DAILY_CHALLENGE_INCLUDED)
				_lockedOverlay.ToggleOverlay(LockedOverlayType.DemoGame, true, 1);

			_scroller = GetComponent<GenericScroller>();
			_scroller.FlipSwipe = true;
			
			_levelLayout = new DailyLevelsLayout();

			// Hidden up front here; PageFocusChanged also hides it on pages that carry no day and
			// shows it on the others.
			if (CodeManager.Instance.CodeDemoNoShare())
			{
				_shareButton.gameObject.SetActive(false);
			}
			
			// Called last, so the base screen sees a screen whose overlay, scroller and layout
			// already exist.
			OnScreenCreated(); 
		}

		public override void OnScreenLoaded(SObject data = null)
		{
			base.OnScreenLoaded(data);
			
			// The caller must pass an SObject that holds the level list under the key "List";
			// LoadContent and TimeTravelSelected read all levels from it.
			_levelList = data.Get<AbstractLevelList>("List");
			_photobooth = AbstractSingleton<Photobooth>.Instance;
			_userButtonImage = _userButton.GetComponent<UnityEngine.UI.Image>();
			_userButtonTransform = _userButton.GetComponent<RectTransform>();
			
			_userButton.Init(0, GameObject.FindObjectOfType<AllRendering>().MenuCamera);

			_levelLayout.Init(_levelList, _dailyLevelPrefab, _levelsParent, _photobooth);

			// Resets the shared tile material to opaque and unfaded in case an earlier visit left
			// it faded.
			_levelsMaterial.SetColor("_Color", new Color(1,1,1,1));
			_levelsMaterial.SetFloat("_Fade", 1);

			StartCoroutine(LoadContent());
		}

		private IEnumerator LoadContent()
		{
			// Deferred to the end of the frame so the scroller and layout set up in Awake and
			// OnScreenLoaded are in place before tiles are created.
			yield return new WaitForEndOfFrame();

			//max level count is 5
			_currentTotal = 5;

			LevelInfo[] levelInfos = _levelList.GetLevels(0, _currentTotal, this, LevelType.DailyChallenge);
			_levels = _levelLayout.CreateLevels(this, levelInfos, true);
			
			// Only real, playable days get the open and favourite handlers. The tomorrow tile gets
			// no handlers, and the time-travel tile only gets the handler that loads more days.
			for (int i = 0; i < _levels.Count; i++)
			{
				if (!_levels[i].Tomorrow && !_levels[i].TimeTravel)
				{
					_levels[i].EventButtonPressed += DaySelected;
					_levels[i].EventFavouriteToggled += FavouriteToggled;
				}

				if (_levels[i].TimeTravel)
				{
					_levels[i].EventButtonPressed += TimeTravelSelected;
				}
			}
			
			_scroller.Init(_levelsParent, DailyLevelsLayout.DAILY_WIDTH, _levels.Count, true);
			_scroller.InvertDirection();
			_allContent.SetActive(true);
		
			OnScreenContentLoaded();
			
			// Page indices run one ahead of _levels indices because page 0 holds no level. On the
			// first visit CURRENT_INDEX is 0, so the strip starts on page 1, the first level.
			_scroller.SetStartPage(CURRENT_INDEX + 1);

			yield return new WaitForEndOfFrame();
			
			//set star and author info
			
			int index = CURRENT_INDEX + 1;
			// Called directly because SetStartPage is not relied on to raise PageFocusChanged.
			// This fills in the arrows, time left, percentage and author for the start page.
			PageFocusChanged(index);
		}	

		private void LevelButtonPressed()
		{
			if (_lockedOverlay.Locked || _inputsBlocked)
			{
				return;
			}
			
			// Plays whichever day the strip is focused on, not necessarily the tile that raised
			// the event.
			OpenLevel(_levels[CURRENT_INDEX].LevelInfo, CURRENT_INDEX);
		}

		private void OpenLevel(LevelInfo levelInfo, int levelIndex)
		{
			// Sampled before play so CheckForDailyRanks can tell a first perfect apart from a
			// replay of an already perfected day.
			_wasComplete = AbstractSingleton<SaveLoadManager>.Instance.ScoreBadgeForGUID(levelInfo.GetScoreGUID(), levelInfo.MoveCount) == 3;
			
			AbstractSingleton<SoundProxy>.Instance.PlaySFX("paper_pickup",0.2f,0,false, false);
			
			if (AbstractSingleton<SaveLoadManager>.Instance.GetDisableMusicInLevel())
				AbstractSingleton<SoundProxy>.Instance.MuteMusic();
			else
				AbstractSingleton<SoundProxy>.Instance.ToggleInGame(true);
			
			_isLevelUp = true;
			ToggleInputsBlocked(true);

			Vector3 outPosition = _levels[CURRENT_INDEX].transform.position;
			// Scale of the puzzle when it shrinks back into its tile. It has an alternative value
			// for iPhone X layouts and must match the one used in CloseLevel.
			Vector3 outScale = new Vector3(0.786f,0.77f,0.786f);

			if (LayoutHelper.IsIphoneX())
			{
				outScale = new Vector3(0.739f,0.724f,1);
			}
			
			// Stored so CloseLevel can send the puzzle back to the tile it came from, even if the
			// layout has changed meanwhile.
			_puzzlePosition = outPosition;
			levelInfo.OpenedPageIndex = levelIndex;
			
			_levels[CURRENT_INDEX].FadeHeart(false);

			_levelScreen.LoadLevel(levelInfo, outPosition, outScale, _levels[levelIndex], _levels[levelIndex].GetScoreIcon(), -1, LevelPlayMode.Play, LevelLoadComplete, null, CloseTransitionComplete);
		}

		private void LevelLoadComplete()
		{
			StartCoroutine(OneFrameDelayLoadComplete());
		}

		private IEnumerator OneFrameDelayLoadComplete()
		{
			// Waits one frame before hiding the tile, so the full-size puzzle is already drawn in
			// its place. Then the puzzle camera fades in and the focused page's readout is
			// refreshed.
			yield return new WaitForEndOfFrame();
			_levels[CURRENT_INDEX].ToggleHideWhenUsed(true);
			_puzzleCamera.FadeTo(1, 1, 0.1f);

			int index = _scroller.CurrentPage;
			PageFocusChanged(index);
		}

		public void CloseLevel(bool deleted)
		{
			// Ignores close requests while the level is still animating in.
			if (_levelScreen.DirectorAnimatingIn())
				return;

			AbstractSingleton<SoundProxy>.Instance.UnmuteMusic();
			AbstractSingleton<SoundProxy>.Instance.ToggleInGame(false);

			Vector3 outScale = new Vector3(0.786f,0.77f,0.786f);

			if (LayoutHelper.IsIphoneX())
			{
				outScale = new Vector3(0.739f,0.724f,1);
			}
			
			_levelScreen.UnloadLevel(_puzzlePosition, outScale, deleted); 
			// Fades the puzzle camera out over 0.3 s while LevelScreen shrinks the puzzle;
			// CloseTransitionComplete runs when that transition ends.
			_puzzleCamera.FadeTo(0, 1, 0.3f);
		}

		private void CloseTransitionComplete(bool wasCompleted)
		{
			//we finished the puzzle during this push
			if (wasCompleted)
			{
				AbstractSingleton<AdvertManager>.Instance.ShowInterstitial();
			}

			_levels[CURRENT_INDEX].FadeHeart(true);
			ToggleInputsBlocked(false);
			_isLevelUp = false;

			// A finished puzzle is left shown. An unfinished one is hidden and its tile is shown
			// again, reversing OneFrameDelayLoadComplete.
			if (!wasCompleted)
			{
				_levelScreen.TogglePuzzle(false);
				_levels[CURRENT_INDEX].ToggleHideWhenUsed(false);
			}
		}

		private void Update()
		{
			// Escape closes the open level when one is up, and otherwise acts as the back button.
			if (AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI) && Input.GetKeyDown(KeyCode.Escape))
			{
				//we're in level up mode
				if (IsLevelUp)
				{
					CloseLevel(false);
				}
				else
				{
					BackButtonPressed();
				}
			}

			// Hides both arrows once a drag moves the strip off centre. SetArrowState brings them
			// back when the next page gains focus.
			if (_scroller.Initialised && !_fading && _scroller.OffCentre())
			{
				_fading = true;
				_rightArrow.DOKill();
				_leftArrow.DOKill();
				_rightArrow.DOFade(0, 0.15f);
				_leftArrow.DOFade(0, 0.15f);
			}
		}

		private void BackButtonPressed()
		{
			if (_inputsBlocked)
			{
				return;
			}

			AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
			
			// Both cached lists are invalidated so they are rebuilt the next time they are shown,
			// after favourites or progress changed here.
			AbstractSingleton<SaveLoadManager>.Instance.InvalidateLevelList(new LevelListID(LevelType.DailyChallenge));
			AbstractSingleton<SaveLoadManager>.Instance.InvalidateLevelList(new LevelListID(LevelType.Favourites));

			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen), TransitionType.SlideFromTop);
		}

		private void RankButtonPressed()
		{
			if (_inputsBlocked)
			{
				return;
			}

			// The rank screen only opens once a daily rank exists. Inputs stay blocked here
			// because this screen is being replaced.
			if (AbstractSingleton<SaveLoadManager>.Instance.GetHighestDailyRank().HasValue)
			{
				ToggleInputsBlocked(true);

				SObject data = new SObject();
				data.Add("StartPage", RankPage.Daily);

				AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(RankScreen), TransitionType.SlideFromTop, data);
			}
		}
		
		private void ShareButtonPressed()
		{
			// CURRENT_INDEX is -1 on page 0, which has no level to share.
			if (_lockedOverlay.Locked || _inputsBlocked || CURRENT_INDEX == -1)
			{
				return;
			}

			ShareLinkManager shareLink = SingletonPrefab<OnlineManager>.Instance.GetComponentInChildren<ShareLinkManager>();

			if (shareLink != null)
			{
				shareLink.ShareLink(_levels[CURRENT_INDEX].LevelInfo, true, (bool success) => { });
			}
		}

		void DaySelected(DailyLevel level)
		{
			// Taps are ignored mid-drag, mid-cycle or when the strip is off centre, so a swipe
			// cannot open a day by accident.
			if (_lockedOverlay.Locked || _inputsBlocked || _scroller.OffCentre() || _scroller.Dragging || _scroller.Cycling)
				return;
			
			LevelButtonPressed();
		}

		void TimeTravelSelected(DailyLevel level)
		{
			// Requests the next five infos after the ones already loaded. For example, after the
			// first batch _currentTotal is 5, so this asks for levels 5 to 9 and then raises the
			// total to 10.
			LevelInfo[] nextLevelInfos = _levelList.GetLevels(_currentTotal, 5, this, LevelType.DailyChallenge);

			_currentTotal += 5;

			List<DailyLevel> test = _levelLayout.AddLevels(_levels, this, nextLevelInfos);
			// AddLevels returns the full tile list; the scroller's page count must follow it or
			// the new tiles cannot be reached.
			_scroller.SetPageCount(test.Count);

			// The added days are subscribed as the first batch is.
			for (int i = 0; i < test.Count; i++)
			{
				// Tiles already in _levels were subscribed earlier; skipping them keeps each
				// handler attached once per tile.
				if (!_levels.Contains(test[i]) && !test[i].Tomorrow && !test[i].TimeTravel)
				{
					test[i].EventButtonPressed += DaySelected;
					test[i].EventFavouriteToggled += FavouriteToggled;
				}
			}

			_levels = test;
		}

		private void ToggleInputsBlocked(bool blocked)
		{
			_inputsBlocked = blocked;
			_scroller.ToggleInputsBlocked(blocked);
		}

		void HandleStickerLanded()
		{
			// Runs after a finished puzzle's sticker lands. When no rank is reached, the
			// daily-reminder prompt is offered instead.
			bool ranked = CheckForDailyRanks();
			if (!ranked)
			{
				Notifications.AskDailyNote();
			}
		}

		private bool CheckForDailyRanks()
		{
			if (!_wasComplete)
			{
				// The progress bar advances only on a first perfect and calls RankReached when
				// that advance earns a rank. Inputs then stay blocked for the rank sequence.
				bool rankReached = _progressBar.CompletePuzzle(RankReached);

				if (rankReached)
				{
					ToggleInputsBlocked(true);
				}

				return rankReached;
			}

			return false;
		}

		private void RankReached(RankEntry rank)
		{
			StartCoroutine(UnlockRankSequence(rank));
		}

		private IEnumerator UnlockRankSequence(RankEntry rank)
		{
			// Music fades over 1 s and the sticker starts after 0.5 s. The progress bar's rank
			// button is hidden once the sticker has taken its place, and music stops 0.6 s later.
			AbstractSingleton<SoundProxy>.Instance.FadeAllMusic(0f, 1f);
			
			yield return new WaitForSeconds(0.5f);

			if (_stickerPrefab == null)
			{
				_stickerPrefab = Resources.Load<RankWinSticker>("UI/RankSticker");
			}

			Transform oldRank = _progressBar.GetRankButton();

			RankWinSticker sticker = GameObject.Instantiate(_stickerPrefab);
			sticker.AnimateFrom(rank, RankPage.Daily, oldRank);

			oldRank.gameObject.SetActive(false);

			yield return new WaitForSeconds(0.6f);

			AbstractSingleton<SoundProxy>.Instance.StopMusicUntilRankGet();
		}

		private void FavouriteToggled(DailyLevel level, bool favourited)
		{
			if (_lockedOverlay.Locked || _inputsBlocked || _scroller.OffCentre() || _scroller.Dragging || _scroller.Cycling)
				return;
			
			// The star count is adjusted locally by one so the tile can show the change at once,
			// alongside saving the favourite flag and refreshing the favourites list.
			level.LevelInfo.NumStars += favourited ? 1 : -1;
			
			AbstractSingleton<SaveLoadManager>.Instance.SetIsFavourite(level.LevelInfo, favourited, true);
			AbstractSingleton<SaveLoadManager>.Instance.RefreshFavourites();
			AbstractSingleton<SoundProxy>.Instance.PlaySFX(favourited ? "favourite" : "unfavourite", 0.5f, 0, false, false);

			level.ToggleFavourite(favourited);
		}

		private void SwipeComplete(int currentPage)
		{
			_fading = false;
		}

		private void PageFocusChanged(int currentPage)
		{
			// Page 0 carries no level, so CURRENT_INDEX becomes -1 there. Share and user profile
			// check for this before indexing _levels. The last page, the time-travel tile, carries
			// none either and shows no day's data.
			CURRENT_INDEX = currentPage - 1;
			SetArrowState(currentPage);
			
			// Icons and share are switched back on each time and switched off again below when the
			// page has no day.
			_daysLeftIcon.gameObject.SetActive(true);
			_perfectedIcon.gameObject.SetActive(true);
			_shareButton.gameObject.SetActive(true);

			if (currentPage == 0 || _levels[currentPage - 1].TimeTravel)
			{
				SetCreatedByText("...");
				_timeLeftText.text = string.Empty;
				_timeLeftCountText.text = string.Empty;

				_perfectedCanvas.alpha = 0;
				_altTimeLeftText.gameObject.SetActive(false);
				_altPerfectedText.gameObject.SetActive(false);
				
				_daysLeftIcon.gameObject.SetActive(false);
				_perfectedIcon.gameObject.SetActive(false);
				
				_shareButton.gameObject.SetActive(false);

				return;
			}
			
			// A page with no matching tile in _levels leaves the readout as it was.
			if (_levels.Count < currentPage + 1)
			{
				return;
			}
			
			_perfectedCanvas.alpha = 1;

			LevelInfo levelInfo = _levels[currentPage - 1].LevelInfo;

			SetTimeLeft(currentPage);

			// Rounded share of attempts that were perfected, clamped to 0–100. For example, 3
			// completes out of 7 attempts gives 42.86, which rounds to 43.
			float percentage = Mathf.RoundToInt((float)levelInfo.Completes / (float) levelInfo.DailyAttempts * 100f);
			percentage = Mathf.Clamp(percentage, 0, 100);

			string percentText = Ins.Get("_DAILY_PERC_PERF");

			// Some translations embed the number in the sentence with a [PERCENT] token; those use
			// the single alternative text. Otherwise the number and a "%" go in their own label.
			if (percentText.Contains("[PERCENT]"))
			{
				_perfectedCanvas.gameObject.SetActive(false);
				_altPerfectedText.gameObject.SetActive(true);
				_altPerfectedText.text = percentText.Replace("[PERCENT]", percentage.ToString());
			}
			else
			{
				_perfectedCanvas.gameObject.SetActive(true);
				_altPerfectedText.gameObject.SetActive(false);
				_percentCompleteText.text = percentage.ToString() + "%";
			}

			// The username may arrive later through SetUserInfo. Either way SetCreatedByText
			// resizes the user button to fit.
			_userHelper.PopulateUsername(levelInfo.UserGUID, ref _createdByText, SetUserInfo);
			SetCreatedByText(_createdByText.text);
		}

		private float SecondsUntilMidnight()
		{
			// Time from now to the next local midnight, truncated to whole seconds and never
			// negative.
			System.TimeSpan timeLeft = System.DateTime.Today.AddDays(1) - System.DateTime.Now;
			return Mathf.Max(0, (int)timeLeft.TotalSeconds);
		}

		private void SetArrowState(int currentPage)
		{
			_rightArrow.DOKill();
			_leftArrow.DOKill();
			
			if (currentPage == 0)
			{
				_rightArrow.DOFade(0f, 0.2f);
			}
			else
			{
				_rightArrow.DOFade(1f, 0.2f);
			}

			// The left arrow hides on page _levels.Count - 1, because the strip's direction is
			// inverted; the right arrow hides on page 0.
			if (currentPage == _levels.Count - 1)
			{
				_leftArrow.DOFade(0f, 0.2f);
			}
			else
			{
				_leftArrow.DOFade(1f, 0.2f);
			}
		}

		private void SetUserInfo(string username)
		{
			SetCreatedByText(username);
		}

		private void SetCreatedByText(string text)
		{
			// Only the latest text's resize runs; a username arriving mid-resize stops the earlier
			// routine.
			if (_textSetRoutine != null)
			{
				StopCoroutine(_textSetRoutine);
			}

			_textSetRoutine = StartCoroutine(SetCreatedByTextRoutine(text));
		}

		private IEnumerator SetCreatedByTextRoutine(string text)
		{
			_createdByText.text = text;

			// Waits one frame so the label has laid out its new text before its width is measured.
			yield return new WaitForEndOfFrame();

			// The measured text width is scaled by 8 and padded by 100. For example, a measured
			// width of 30 gives a button 340 wide, reached with a 0.1 s ease.
			float width = TextLayout.CalculateWidth(_createdByText, _canvasScaler) * 8 + 100;
			
			_userButtonImage.DOKill(false);
			_userButtonTransform.DOSizeDelta(new Vector2(width, _userButtonTransform.sizeDelta.y), 0.1f, false).SetEase(Ease.InOutQuad);
		}

		private void UserButtonPressed(int index)
		{
			if (_inputsBlocked)
			{
				return;
			}

			if (CURRENT_INDEX < 0)
			{
				return;
			}
			
			ToggleInputsBlocked(true);

			SObject data = new SObject();
			data.Add("userCache", _userHelper.GetValidUser());

			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(UserProfileScreen), TransitionType.SlideFromBottom, data);
		}

		private UserHelper GetUserHelper()
		{
			if (_userHelper == null)
			{
				// Created on demand in Awake, so PopulateUsername and GetValidUser always find a
				// helper.
				_userHelper = gameObject.AddComponent<UserHelper>();
			}

			return _userHelper;
		}

		private void SetTimeLeft(int currentPage)
		{
			// The focused page's day expires (5 - currentPage) days after tonight's midnight. For
			// example, page 3 with two hours to midnight is two days and two hours away.
			float secondsLeft = SecondsUntilMidnight() + TimeUtils.SECONDS_IN_A_DAY * (5 - currentPage);
			float countText = secondsLeft;
			
			string timePrefix = string.Empty;

			//not enough to tell countdown by days
			if (secondsLeft <= TimeUtils.SECONDS_IN_A_MINUTE)
			{
				countText = 1;
				timePrefix = Ins.Get("_DAILY_MIN_LEFT");
			}
			else if (secondsLeft <= TimeUtils.SECONDS_IN_AN_HOUR)
			{
				countText = Mathf.RoundToInt(secondsLeft / 60f);
				timePrefix = Ins.Get("_DAILY_MINS_LEFT");
			}
			else if (secondsLeft <= TimeUtils.SECONDS_IN_A_DAY)
			{
				countText = Mathf.RoundToInt(secondsLeft / 60f / 60f);
				timePrefix = Ins.Get("_DAILY_HOURS_LEFT");
			}
			else
			{
				countText = Mathf.RoundToInt(secondsLeft / 24f / 60f / 60f);
				timePrefix = Ins.Get(countText > 1 ? "_DAILY_DAYS_LEFT" : "_DAILY_DAY_LEFT");
			}

			// Translations with a [NUM] token use the single alternative label; otherwise the
			// count and the unit text fill their own labels.
			if (timePrefix.Contains("[NUM]"))
			{
				_defaultTimeLeftText.SetActive(false);
				
				_altTimeLeftText.gameObject.SetActive(true);
				_altTimeLeftText.text = timePrefix.Replace("[NUM]", countText.ToString());
			}
			else
			{
				_defaultTimeLeftText.SetActive(true);
				_altTimeLeftText.gameObject.SetActive(false);
				
				_timeLeftCountText.text = countText.ToString();
				_timeLeftText.text = timePrefix;
			}
		}

		/// <summary>
		/// Each subscription here has a matching removal in OnDisable, so re-enabling the screen
		/// does not attach handlers twice.
		/// </summary>
		private void OnEnable()
		{
			_shareButton.onClick.AddListener(ShareButtonPressed);
			_backButton.EventButtonPressed += BackButtonPressed;
			_rankButton.EventButtonPressed += RankButtonPressed;
			_levelScreen.EventBackButtonPressed += CloseLevel;
			_levelScreen.EventStickerLanded += HandleStickerLanded;
			_scroller.PageFocusChanged += PageFocusChanged;
			_scroller.EventSwipeComplete += SwipeComplete;
			_userButton.OnClick += UserButtonPressed;

		}

		private void OnDisable()
		{
			_shareButton.onClick.RemoveListener(ShareButtonPressed);
			_backButton.EventButtonPressed -= BackButtonPressed;
			_rankButton.EventButtonPressed -= RankButtonPressed;
			_levelScreen.EventBackButtonPressed -= CloseLevel;
			_levelScreen.EventStickerLanded -= HandleStickerLanded;
			_scroller.PageFocusChanged -= PageFocusChanged;
			_scroller.EventSwipeComplete -= SwipeComplete;
			_userButton.OnClick -= UserButtonPressed;

			// _levels is null when the screen is disabled before LoadContent has run. Tiles are
			// unsubscribed here because they raise their events straight into this screen.
			if (_levels != null)
			{
				for (int i = 0; i < _levels.Count; i++)
				{
					_levels[i].EventButtonPressed -= DaySelected;
					_levels[i].EventFavouriteToggled -= FavouriteToggled;
				}
			}
		}

	}
}
