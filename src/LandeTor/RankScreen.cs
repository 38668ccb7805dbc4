/*
 * Shows four horizontally scrolled pages of rank stickers (Story, Endless, Daily, Explore) and
 * keeps one sticker selected with a highlight, title and message. A logged-in player can also
 * choose which page supplies their active rank. Awake builds the buttons once, granting Daily and
 * Endless ranks whose tier thresholds are met, lays out the pages and the optional user bar, and
 * subscribes to events that OnDestroy removes. OnScreenLoaded backfills earlier ranks, picks the
 * start page and syncs the arrows, header and set-rank button. Start then selects the saved rank
 * after the first frame ends.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using TMPro;
using UnityEngine.UI;

namespace LandeTor
{
	public class RankScreen : AbstractScreen 
	{
		[System.Serializable]
		private struct Rank
		{
			public string title;
			public string message;
			public KamiRectButton button;
		}

		/// <summary>
		/// Paired layout values: ConfigureUserInfoBar uses the WITH_ set when the user bar is shown
		/// and the WITHOUT_ set when it is hidden.
		/// </summary>
		private const float WITH_USER_BAR_LEVELS_HEIGHT = -112f;
		private const float WITHOUT_USER_BAR_LEVELS_HEIGHT = -20f;

		private const float WITH_USER_TEXT_HEIGHT = 162f;
		private const float WITHOUT_USER_TEXT_HEIGHT = 128f;

		private const float WITH_USER_GRID_SPACING = 42.55f;
		private const float WITHOUT_USER_GRID_SPACING = 95.2f;

		[SerializeField] private ColliderButton _backButton;
		[SerializeField] private RankDisplayButton[] _rankStoryButtons;
		[SerializeField] private RankDisplayButton[] _rankEndlessButtons;
		[SerializeField] private RankDisplayButton[] _rankDailyButtons;
		[SerializeField] private RankDisplayButton[] _rankExploreButtons;
		[SerializeField] private TextMeshProUGUI _pageHeaderText;
		[SerializeField] private TextMeshProUGUI _titleText;
		[SerializeField] private TextMeshProUGUI _messageText;
		[SerializeField] private TextMeshProUGUI _rankButtonText;
		[SerializeField] private Transform _highlight;
		[SerializeField] private Transform _scrollable;
		[SerializeField] private CanvasGroup _leftArrow;
		[SerializeField] private CanvasGroup _rightArrow;
		[SerializeField] private Transform[] _pages;
		[SerializeField] private CanvasGroup _highlightFade;
		[SerializeField] private UserInfoBar _userInfoBar;
		[SerializeField] private Transform _pagesTransform;
		[SerializeField] private Transform _textTransform;
		[SerializeField] private KamiPopupGenericButton _setRankButton;
		[SerializeField] private CanvasGroup _rankButtonCanvas;
		[SerializeField] private PageScrollbar _scrollbar;
		[SerializeField] private GridLayoutGroup[] _layoutGroups;

		/// <summary>
		/// Guards InitRanks so each button is initialised and subscribed only once, even though
		/// GetRankButtonFor also calls it.
		/// </summary>
		private bool _ranksInitialised;
		private GenericMultiScroller _scroller;
		/// <summary>
		/// The sticker currently highlighted; HandleRankButtonPressed compares against it to decide
		/// whether to play a click.
		/// </summary>
		private RankDisplayButton _selectedButton;

		protected override void Awake()
		{
			_scroller = GetComponent<GenericMultiScroller>();
			_scroller.Init(_scrollable,SCREEN_WIDTH,_scrollbar, ScrollbarType.LevelSelect);
			_scroller.LayoutScrollbar(_pages.Length, ScrollbarType.Ranks);
			_scroller.SetPageCount(_pages.Length);

			// Counts the pages that have at least one earned rank. The set-rank button is kept
			// only for a logged-in player with two or more such pages, because with one there is
			// nothing to switch to.
			int setRankCount = 0;
			if(AbstractSingleton<SaveLoadManager>.Instance.GetHighestStoryRank() != null)
			{
				setRankCount++;
			}
			if(AbstractSingleton<SaveLoadManager>.Instance.GetHighestEndlessRank() != null)
			{
				setRankCount++;
			}
			if(AbstractSingleton<SaveLoadManager>.Instance.GetHighestDailyRank() != null)
			{
				setRankCount++;
			}
			if(AbstractSingleton<SaveLoadManager>.Instance.GetHighestExploreRank() != null)
			{
				setRankCount++;
			}

			if(!SingletonPrefab<OnlineManager>.Instance.CurrentlyLoggedIn || setRankCount <= 1)
			{
				_setRankButton.gameObject.SetActive(false);
			}
			else
			{
				_setRankButton.Init(0,FindObjectOfType<AllRendering>().MenuCamera);
			}
			
			InitRanks();
			SetPagePositions();
			ConfigureUserInfoBar();

			_backButton.EventButtonPressed	+= HandleBackButtonPressed;
			_scroller.EventSwipeComplete 	+= HandleSwipeComplete;
			_setRankButton.OnClick 			+= HandleChangeRankPressed;
			_scroller.PageFocusChanged 		+= HandleFocusChanged;

			base.Awake();
		}

		private void Update()
		{
			// Escape behaves like the back button and goes to the horizontal main menu, but only
			// while UI input is allowed.
			if(Input.GetKeyDown(KeyCode.Escape) && AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				AbstractSingleton<MenuManager>.Instance.RequestBack(null,typeof(MainMenuHorizontalScreen),null,TransitionType.SlideFromBottom);
			}
		}

		public override void OnScreenLoaded(SObject data = null)
		{
			// The start page defaults to 0 (Story). A StartPage key is converted to its scroller
			// index, and a RankPage without a mapping falls back to 0.
			int initialPage = 0;
			if(data != null && data.HasKey<RankPage>("StartPage"))
			{
				initialPage = GetPageIndexForRankType(data.Get<RankPage>("StartPage"));
			}
			// Without a NewRankPage key, Special is passed so that no page is excluded and every
			// earlier rank, including the highest one, is backfilled.
			if(data != null && data.HasKey<RankPage>("NewRankPage"))
			{
				CheckAllRankProgress(data.Get<RankPage>("NewRankPage"));
			}
			else
			{
				CheckAllRankProgress(RankPage.Special);
			}
			// The swipe and focus handlers are called directly so the arrows, header and set-rank
			// button match the start page before any swipe happens.
			_scroller.SetStartPage(initialPage);
			HandleSwipeComplete(initialPage);
			HandleFocusChanged(initialPage);

			base.OnScreenLoaded(data);
		}

		/// <summary>
		/// For the Daily, Explore and Endless pages that have an earned rank, marks every earlier
		/// rank on that page as owned. The highest rank is also marked unless its page is the one
		/// passed in.
		/// </summary>
		private void CheckAllRankProgress(RankPage rankPage)
		{
			RankEntry? highestDaily = AbstractSingleton<SaveLoadManager>.Instance.GetHighestDailyRank();
			if(highestDaily != null)
			{
				RankEntry[] ranks = AbstractSingleton<SaveLoadManager>.Instance.GetRankList(RankPage.Daily).RankEntries;
				int rankIndex = System.Array.IndexOf(ranks,highestDaily.Value);
				CheckForPreviousRanks(rankIndex,ranks,rankPage != RankPage.Daily);
			}
			RankEntry? highestExplore = AbstractSingleton<SaveLoadManager>.Instance.GetHighestExploreRank();
			if(highestExplore != null)
			{
				RankEntry[] ranks = AbstractSingleton<SaveLoadManager>.Instance.GetRankList(RankPage.Explore).RankEntries;
				int rankIndex = System.Array.IndexOf(ranks,highestExplore.Value);
				CheckForPreviousRanks(rankIndex,ranks,rankPage != RankPage.Explore);
			}
			RankEntry? highestEndless = AbstractSingleton<SaveLoadManager>.Instance.GetHighestEndlessRank();
			if(highestEndless != null)
			{
				RankEntry[] ranks = AbstractSingleton<SaveLoadManager>.Instance.GetRankList(RankPage.Endless).RankEntries;
				int rankIndex = System.Array.IndexOf(ranks,highestEndless.Value);
				CheckForPreviousRanks(rankIndex,ranks,rankPage != RankPage.Endless);
			}
		}

		/// <summary>
		/// Selection waits for the first frame to end, so it runs after Awake has already built the
		/// buttons.
		/// </summary>
		private IEnumerator Start()
		{
			yield return new WaitForEndOfFrame();
			SelectMostRecentRank();
			yield break;
		}

		private void ShowEditorUnlockedPopup()
		{
			SObject overlayData = new SObject();
			overlayData.Add("callback", new System.Action<int>(EditorUnlockedCallback));
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("EditorUnlockedPopup",overlayData),new PopupSettings(PopupAnim.VerticalMoveFade));
		}
		private void ShowPaletteUnlockedPopup()
		{
			// PaletteConfig picks a palette from the number of completed Story pages. An empty or
			// null name means no popup is queued.
			int storyPageCount = AbstractSingleton<SaveLoadManager>.Instance.GetPagesComplete(LevelType.Story);
			string palette = PaletteConfig.GetPaletteForPagesUnlocked(storyPageCount);
			if(!string.IsNullOrEmpty(palette))
			{
				Palette paletteObject = ResourceUtils.GetPaletteForName(palette, false, true);
				SObject overlayData = new SObject();
				overlayData.Add("palette",paletteObject);
				overlayData.Add("callback", new System.Action<int>(PaletteUnlockedCallback));
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("PaletteUnlockedPopup",overlayData),new PopupSettings(PopupAnim.VerticalMoveFade));
			}
		}
		private void EditorUnlockedCallback(int buttonIndex)
		{
			// Only button index 0 opens the workshop; any other index just closes the popup.
			if(buttonIndex == 0)
			{
				SObject data = new SObject();
				data.Add("Mode",LevelSelectMode.Private);
				data.AddBool("firstTimeEditor",true);
				AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(WorkshopScreen),TransitionType.SlideFromBottom,data);
			}
		}
		private void PaletteUnlockedCallback(int buttonIndex)
		{
			if(buttonIndex == 0)
			{
				SObject data = new SObject();
				data.Add("Mode",LevelSelectMode.Private);
				data.AddBool("firstNewPalette",true);
				AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(WorkshopScreen),TransitionType.SlideFromBottom,data);
			}
		}
		public RankDisplayButton GetRankButtonFor(RankEntry rankEntry)
		{
			return GetRankButtonFor(rankEntry.ID);
		}
		public void FadeInDelayHighlight()
		{
			_highlightFade.alpha = 0f;
			// The fade starts after the same 1.5 second delay that DelayShowUnlocks waits before
			// showing its popups.
			_highlightFade.DOFade(1f,0.8f).SetDelay(1.5f).SetEase(Ease.InOutQuad);
		}
		public void ShowUnlocks()
		{
			StartCoroutine(DelayShowUnlocks());
		}
		private IEnumerator DelayShowUnlocks()
		{
			yield return new WaitForSeconds(1.5f);
			int storyPageCount = AbstractSingleton<SaveLoadManager>.Instance.GetPagesComplete(LevelType.Story);
			// Exactly two completed Story pages leads to the editor popup, and only when the full
			// game is unlocked. Any other count tries the palette popup instead.
			if(storyPageCount == 2)
			{
				if(AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked())
				{
					ShowEditorUnlockedPopup();
				}
			}
			else
			{
				ShowPaletteUnlockedPopup();
			}
		}
		public void SetSelectedRank(RankDisplayButton button)
		{
			// A null button falls back to the first Story rank's sticker, so a selection always
			// exists.
			if(button == null)
			{
				button = GetRankButtonFor(AbstractSingleton<SaveLoadManager>.Instance.GetRankList(RankPage.Story).RankEntries[0]);
			}
			_selectedButton = button;
			// The selection is saved only for a rank the player owns. Unowned stickers can still
			// be viewed without changing the saved ID.
			if(AbstractSingleton<SaveLoadManager>.Instance.GetHasRank(button.Rank))
			{
				AbstractSingleton<SaveLoadManager>.Instance.SetSelectedRankID(button.Rank.ID);
			}
			_highlight.position = button.transform.position;
			_titleText.text = I2.Loc.ScriptLocalization.Get(button.Rank.RankTitle);
			_messageText.text = RankHelper.GetRankMessage(button.Rank);
		}

		private void SelectMostRecentRank()
		{
			string selectedID = AbstractSingleton<SaveLoadManager>.Instance.GetSelectedRankID();
			if(string.IsNullOrEmpty(selectedID))
			{
				// With no saved ID, the first Story sticker is selected through the press handler.
				// If UI input is blocked at that moment, nothing gets selected.
				HandleRankButtonPressed(0,RankPage.Story,true);
				return;
			}
			SetSelectedRank(GetRankButtonFor(selectedID));
		}

		private void InitRanks()
		{
			if(_ranksInitialised){return;}

			_ranksInitialised = true;
			InitRankPage(RankPage.Story);
			InitRankPage(RankPage.Endless);
			InitRankPage(RankPage.Daily);
			InitRankPage(RankPage.Explore);
		}
		/// <summary>
		/// Pairs the i-th sticker with the i-th rank entry, so the page's rank list needs at least
		/// as many entries as there are buttons. Daily and Endless ranks not yet owned are granted
		/// when the current count reaches that tier. For example, a highest streak at or above
		/// ENDLESS_TIERS[i] grants Endless rank i, and the granted state is saved before the
		/// sticker shows it.
		/// </summary>
		private void InitRankPage(RankPage page)
		{
			RankListObject rank = AbstractSingleton<SaveLoadManager>.Instance.GetRankList(page);
			RankDisplayButton[] buttons = GetButtonsForPage(page);
			for(int i = 0; i < buttons.Length; ++i)
			{
				RankEntry entry = rank.RankEntries[i];
				RankDisplayButton button = buttons[i];
				button.InitSticker(i,entry,page);
				button.EventButtonPressed 			+= HandleRankButtonPressed;
				bool hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHasRank(entry);
				if(!hasRank && page == RankPage.Daily)
				{
					int val = AbstractSingleton<SaveLoadManager>.Instance.GetLevelsComplete(LevelType.DailyChallenge);
					if(val >= RankConfig.DAILY_TIERS[i])
					{
						hasRank = true;
						AbstractSingleton<SaveLoadManager>.Instance.SetHasRank(entry);
					}
				}
				if(!hasRank && page == RankPage.Endless)
				{
					int val = AbstractSingleton<SaveLoadManager>.Instance.EndlessSaveData().GetHighestStreak();
					if(val >= RankConfig.ENDLESS_TIERS[i])
					{
						hasRank = true;
						AbstractSingleton<SaveLoadManager>.Instance.SetHasRank(entry);
					}
				}
				if(hasRank)
				{
					AbstractSingleton<SaveLoadManager>.Instance.SetHasRank(entry);
				}
				button.SetHasRank(hasRank);
			}
		}

		/// <summary>
		/// Searches the Story, Endless, Daily and Explore buttons in that order and returns the
		/// first sticker whose rank ID matches, or null if none does. InitRanks runs first so the
		/// buttons already carry their ranks.
		/// </summary>
		private RankDisplayButton GetRankButtonFor(string rankID)
		{
			InitRanks();

			RankDisplayButton rankItem = null;

			rankItem = GetRankButtonFor(rankID,_rankStoryButtons);

			if(rankItem == null)
			{
				rankItem = GetRankButtonFor(rankID,_rankEndlessButtons);
			}
			if(rankItem == null)
			{
				rankItem = GetRankButtonFor(rankID,_rankDailyButtons);
			}
			if(rankItem == null)
			{
				rankItem = GetRankButtonFor(rankID,_rankExploreButtons);
			}

			return rankItem;
		}
		private RankDisplayButton GetRankButtonFor(string rankID, RankDisplayButton[] buttons)
		{
			int l = buttons.Length;
			for(int i = 0; i < l; ++i)
			{
				if(rankID == buttons[i].Rank.ID)
				{
					return buttons[i];
				}
			}
			return null;
		}

		private void HandleBackButtonPressed()
		{
			// The button sound plays even when UI input is blocked; only the navigation depends on
			// the input check.
			AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1],SoundProxy.BUTTON_VOLUME);
			if(AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				AbstractSingleton<MenuManager>.Instance.RequestBack(null,typeof(MainMenuHorizontalScreen),null,TransitionType.SlideFromBottom);
			}
		}
		private void HandleRankButtonPressed(int index, RankPage page, bool hasRank)
		{
			if(AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				RankDisplayButton button = GetButtonsForPage(page)[index];
				// The click plays only when moving from one selected sticker to a different one,
				// so the first selection and re-pressing the same sticker are silent.
				if(_selectedButton != null && _selectedButton != button)
				{
					AbstractSingleton<SoundProxy>.Instance.PlayRandomSound(Sounds.CLICKS,0.3f);
				}
				SetSelectedRank(GetButtonsForPage(page)[index]);
			}
		}
		private void HandleSwipeComplete(int currentPage)
		{
			// Page 0 hides the left arrow and the last page hides the right arrow. With a single
			// page, the page-0 branch wins, so the right arrow stays visible.
			if(currentPage == 0)
			{
				FadeCanvasGroup(_leftArrow,0);
				FadeCanvasGroup(_rightArrow,1);
			}
			else if(currentPage == _pages.Length-1)
			{
				FadeCanvasGroup(_leftArrow,1);
				FadeCanvasGroup(_rightArrow,0);
			}
			else
			{
				FadeCanvasGroup(_leftArrow,1);
				FadeCanvasGroup(_rightArrow,1);
			}
		}
		private void FadeCanvasGroup(CanvasGroup canvasGroup, float value)
		{
			// Kills any running fade first, so quick swipes do not leave two tweens fighting over
			// the same alpha.
			canvasGroup.DOKill();
			canvasGroup.DOFade(value,0.1f);
		}
		private void SetPagePositions()
		{
			int l = _pages.Length;
			for(int i = 0; i < l; ++i)	
			{
				// Lays pages side by side one screen width apart; page 2 sits at x = 2 ×
				// SCREEN_WIDTH.
				_pages[i].localPosition = new Vector3(SCREEN_WIDTH * i,0,0);
			}
		}
		private void ConfigureUserInfoBar()
		{
			// Logging in decides whether the user bar is shown. The text, page block and grid
			// spacing shift to make room for it: text at y 162, pages at y −112 and spacing 42.55
			// with the bar, versus 128, −20 and 95.2 without it.
			if(SingletonPrefab<OnlineManager>.Instance.CurrentlyLoggedIn)
			{
				_userInfoBar.gameObject.SetActive(true);
				_textTransform.localPosition = new Vector3(0f,WITH_USER_TEXT_HEIGHT,0f);
				_pagesTransform.localPosition = new Vector3(0f,WITH_USER_BAR_LEVELS_HEIGHT,0f);
				for(int i = 0; i < _layoutGroups.Length; ++i)
				{
					_layoutGroups[i].spacing = new Vector2(0f,WITH_USER_GRID_SPACING);
				}

				RankEntry? rank = AbstractSingleton<SaveLoadManager>.Instance.GetActiveRank();
				string username = string.Empty;
				string levelsOnline = NumberFormat.Format(AbstractSingleton<SaveLoadManager>.Instance.GetLevelsComplete(LevelType.OnlineLatest));
				string favourites = NumberFormat.Format(AbstractSingleton<SaveLoadManager>.Instance.GetLastFavouritesCount());
				Parse.ParseUser.CurrentUser.TryGetValue("username", out username);
				_userInfoBar.SetUserInfo(username,levelsOnline,favourites,rank);
			}
			else
			{
				_userInfoBar.gameObject.SetActive(false);
				_textTransform.localPosition = new Vector3(0f,WITHOUT_USER_TEXT_HEIGHT,0f);
				_pagesTransform.localPosition = new Vector3(0f,WITHOUT_USER_BAR_LEVELS_HEIGHT,0f);
				for(int i = 0; i < _layoutGroups.Length; ++i)
				{
					_layoutGroups[i].spacing = new Vector2(0f,WITHOUT_USER_GRID_SPACING);
				}
			}
		}
		/// <summary>
		/// The press is ignored when logged out, when the visible page is already the active rank
		/// page, or when that page has no earned rank. Otherwise the page becomes active, the bar's
		/// sticker is updated, and the button fades out.
		/// </summary>
		private void HandleChangeRankPressed(int index)
		{
			if(!SingletonPrefab<OnlineManager>.Instance.CurrentlyLoggedIn)
			{
				return;
			}

			int currentPage = _scroller.CurrentPage;

			bool hasRank = false;
			if(currentPage == GetPageIndexForRankType(AbstractSingleton<SaveLoadManager>.Instance.GetActiveRankPage()))
			{
				return;
			}
			if(currentPage == 0)
			{
				hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestStoryRank() != null;
			}
			else if(currentPage == 1)
			{
				hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestEndlessRank() != null;
			}
			else if(currentPage == 2)
			{
				hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestDailyRank() != null;
			}
			else if(currentPage == 3)
			{
				hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestExploreRank() != null;
			}

			if(!hasRank) return;

			// The cast treats the scroller index as the RankPage value, matching the 0–3 order
			// used by GetRankPageForIndex.
			AbstractSingleton<SaveLoadManager>.Instance.SaveActiveRankPage((RankPage)currentPage);
			AbstractSingleton<SoundProxy>.Instance.PlaySFX("rewardDING");
			// The bar highlights only when its displayed rank differs from the newly active one.
			if(!_userInfoBar.RankMatches(AbstractSingleton<SaveLoadManager>.Instance.GetActiveRank().Value))
			{
				_userInfoBar.HighlightRank();
			}
			_rankButtonCanvas.DOKill();
			_rankButtonCanvas.DOFade(0f,0.2f).SetEase(Ease.OutExpo);
			_userInfoBar.UpdateRankSticker(AbstractSingleton<SaveLoadManager>.Instance.GetActiveRank());
		}
		private void HandleFocusChanged(int page)
		{
			_rankButtonCanvas.DOKill();
			string pageType = I2.Loc.ScriptLocalization.Get("_MM_STORY");
			bool hasRank = false;
			if(page == 0)
			{
				hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestStoryRank() != null;
			}
			else if(page == 1)
			{
				hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestEndlessRank() != null;
				pageType = I2.Loc.ScriptLocalization.Get("_MM_ENDLESS");
			}
			else if(page == 2)
			{
				hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestDailyRank() != null;
				pageType = I2.Loc.ScriptLocalization.Get("_MM_DAILY");
			}
			else if(page == 3)
			{
				hasRank = AbstractSingleton<SaveLoadManager>.Instance.GetHighestExploreRank() != null;
				pageType = I2.Loc.ScriptLocalization.Get("_MM_EXPLORE");
			}
			// The set-rank button is offered only on a page with an earned rank that is not
			// already the active page. Pages outside 0–3 keep the Story label and never show it.
			if(hasRank && AbstractSingleton<SaveLoadManager>.Instance.GetActiveRankPage() == GetRankPageForIndex(page))
			{
				hasRank = false;
			}
			if(hasRank)
			{
				// The label is rewritten only when the button will be visible. When it fades out,
				// the old text stays.
				_rankButtonText.text = I2.Loc.ScriptLocalization.Get("_SHOW_RANK").Replace("[TYPE]",pageType);
			}
			_rankButtonCanvas.DOFade(hasRank ? 1f : 0f,0.2f).SetEase(Ease.OutExpo);
			_pageHeaderText.text = GetLocalisedHeaderForPage(page);
		}
		private string GetLocalisedHeaderForPage(int page)
		{
			// Any page other than 0, 1 or 2, including out-of-range values, gets the Explore
			// header.
			if(page == 0)
			{
				return I2.Loc.ScriptLocalization.Get("_MM_STORY");
			}
			if(page == 1)
			{
				return I2.Loc.ScriptLocalization.Get("_MM_ENDLESS");
			}
			if(page == 2)
			{
				return I2.Loc.ScriptLocalization.Get("_MM_DAILY");
			}
			return I2.Loc.ScriptLocalization.Get("_MM_EXPLORE");
		}

		/// <summary>
		/// Subscriptions are made in Awake and InitRankPage, so they are removed here rather than
		/// in OnDisable.
		/// </summary>
		private void OnDestroy()
		{
			_backButton.EventButtonPressed 		-= HandleBackButtonPressed;
			_scroller.EventSwipeComplete 		-= HandleSwipeComplete;
			_scroller.PageFocusChanged 			-= HandleFocusChanged;
			_setRankButton.OnClick 				-= HandleChangeRankPressed;
			int l = _rankStoryButtons.Length;
			for(int i = 0; i < l; ++i)	
			{
				_rankStoryButtons[i].EventButtonPressed			-= HandleRankButtonPressed;
			}
			l = _rankEndlessButtons.Length;
			for(int i = 0; i < l; ++i)	
			{
				_rankEndlessButtons[i].EventButtonPressed			-= HandleRankButtonPressed;
			}
			l = _rankDailyButtons.Length;
			for(int i = 0; i < l; ++i)	
			{
				_rankDailyButtons[i].EventButtonPressed			-= HandleRankButtonPressed;
			}
			l = _rankExploreButtons.Length;
			for(int i = 0; i < l; ++i)	
			{
				_rankExploreButtons[i].EventButtonPressed			-= HandleRankButtonPressed;
			}
		}

		/// <summary>
		/// Pages without their own button set, such as Special, fall back to the Story buttons.
		/// </summary>
		private RankDisplayButton[] GetButtonsForPage(RankPage page)
		{
			switch(page)
			{
				case RankPage.Story:
				{
					return _rankStoryButtons;
				}
				case RankPage.Endless:
				{
					return _rankEndlessButtons;
				}
				case RankPage.Daily:
				{
					return _rankDailyButtons;
				}
				case RankPage.Explore:
				{
					return _rankExploreButtons;
				}
			}
			return _rankStoryButtons;
		}
		/// <summary>
		/// Inverse of GetRankPageForIndex. Pages with no scroller index map to 0.
		/// </summary>
		private int GetPageIndexForRankType(RankPage page)
		{
			if(page == RankPage.Story)
			{
				return 0;
			}
			if(page == RankPage.Endless)
			{
				return 1;
			}
			if(page == RankPage.Daily)
			{
				return 2;
			}
			if(page == RankPage.Explore)
			{
				return 3;
			}
			return 0;
		}
		private RankPage GetRankPageForIndex(int page)
		{
			if(page == 0)
			{
				return RankPage.Story;
			}
			if(page == 1)
			{
				return RankPage.Endless;
			}
			if(page == 2)
			{
				return RankPage.Daily;
			}
			if(page == 3)
			{
				return RankPage.Explore;
			}
			return RankPage.Story;
		}

		/// <summary>
		/// Marks ranks 0 to rankIndex as owned, or 0 to rankIndex − 1 when includeThisRank is
		/// false. For example, rankIndex 3 marks four entries, or three without the current one. A
		/// rankIndex of −1 from a failed IndexOf gives a count of 0 or −1, so nothing is marked.
		/// </summary>
		private void CheckForPreviousRanks(int rankIndex, RankEntry[] ranks, bool includeThisRank = true)
		{
			int c = rankIndex + (includeThisRank ? 1 : 0);
			for(int i = 0; i < c; ++i)
			{
				if(!AbstractSingleton<SaveLoadManager>.Instance.GetHasRank(ranks[i]))
				{
					AbstractSingleton<SaveLoadManager>.Instance.SetHasRank(ranks[i]);
				}
			}
		}
	}
}
