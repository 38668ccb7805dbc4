/*
 * Runs the story-mode level select screen on top of the shared level-select base class. When the
 * full game is locked, Awake builds a demo overlay, Update moves it every frame to follow a page
 * in the layout, and an unlock event refreshes the page overlays. A completed pack goes through
 * NewPackCompleted to one of two paths. If the page's rank is newly earned, a rank sticker
 * animation plays. Otherwise a timed page-unlock sequence runs, then may queue rating and
 * challenge-mode popups. _inputsBlocked is raised while these sequences run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

namespace LandeTor {
	public class StoryScreen : AbstractLevelSelectScreen {
		[SerializeField] private CanvasGroup _puzzleFadeOut;
		[SerializeField] private ColliderButton _rankButton;
		[SerializeField] private GameObject _lockedGamePrefab;

		#region member_variables

		/// <summary>
		/// Created on first call to GetLevelListID and reused afterwards.
		/// </summary>
		private LevelListID _myLevelListID;
		/// <summary>
		/// Loaded from Resources the first time a rank animation runs, then reused.
		/// </summary>
		private RankWinSticker _stickerPrefab;
		private Transform _lockedOverlay;
		private Transform _pageThree;
		/// <summary>
		/// Stays null when the full game was already unlocked at Awake, which is why
		/// OnTransitionComplete and UnregisterEvents check it before use.
		/// </summary>
		private LockedLevelsOverlay _lockOverlay;
		#endregion
		#region cached_refs

		#endregion

		protected override void Awake() {
			AbstractSingleton<AnalyticsManager>.Instance.ModeChanged(AnalyticsManager.ModeOption.Story);

			if(AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked() == false) {
				_lockOverlay = new LockedLevelsOverlay();
				_lockOverlay.Init(_layoutParent.parent, 0f);
				_lockOverlay.ToggleOverlay(LockedOverlayType.DemoGame, true, 0f);
				_lockOverlay.EventFullGameUnlocked += HandleFullGameUnlocked;
				_lockedOverlay = _lockOverlay.GetOverlay().transform;
				// Starts at x = -200 so it sits aside until Update places it against the pages.
				_lockedOverlay.position = new Vector3(-200f, 0f, -5f);
			}

			base.Awake();
		}

		public override void OnTransitionComplete() {
			if(_lockOverlay != null) {
				_lockOverlay.FadeIn();
			}
		}

		public override LevelListID GetLevelListID() {
			if(_myLevelListID == null) {
				_myLevelListID = new LevelListID(LevelType.Story);
			}
			return _myLevelListID;
		}
		protected override LevelType GetLevelType() {
			return LevelType.Story;
		}

		protected override void RegisterEvents() { 
			_rankButton.EventButtonPressed += OpenRankScreen;
			_levelScreen.EventNewPackCompleted += NewPackCompleted;
			base.RegisterEvents();
		}

		protected override void UnregisterEvents() {
			_rankButton.EventButtonPressed -= OpenRankScreen;
			_levelScreen.EventNewPackCompleted -= NewPackCompleted;
			if(_lockOverlay != null) {
				_lockOverlay.EventFullGameUnlocked -= HandleFullGameUnlocked;
			}
			base.UnregisterEvents();
		}
		
		protected override void Update () {
			base.Update();
			PagesLayout layout = (PagesLayout)_activeLayout;
			// The same lock check as Awake guards this, so _lockedOverlay is set whenever it runs.
			// _goingBack freezes the overlay once the screen is leaving.
			if(AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked() == false && _goingBack == false) {
				_pageThree = layout.GetPage(DemoConfig.STORY_PAGES_INCLUDED);
				if(_pageThree != null) {
					// Mathf.Max keeps the overlay from moving left of x = 0. A page at x = -50
					// puts it at 0, and a page at x = 120 puts it at 120.
					_lockedOverlay.position = new Vector3(Mathf.Max(0, _pageThree.position.x), 0f, -5f);
				} else {
					// if we dont have page 3 move it over completely ... or if we are beyond page 4
					_lockedOverlay.position = new Vector3(_activeLayout.GetCurrentPage() > DemoConfig.STORY_PAGES_INCLUDED + 1 ? 0 : -200, 0f, -5f);
				}
			}
		}

		#region event_handlers
		/// <summary>
		/// Only a Pages layout has its overlays refreshed. Any other page type leaves the screen
		/// unchanged.
		/// </summary>
		private void HandleFullGameUnlocked() {
			LevelListPageType pageType = _activeLayout.GetPageType();
			switch(pageType) {
				case LevelListPageType.Pages:
					PagesLayout layout = (PagesLayout)_activeLayout;
					layout.UpdateOverlays(true);
					break;
				default:
					break;
			}
		}

		private void ShowRatingPopup(bool firstTime) {
			SObject info = new SObject();
			// IndexOf("en") == 0 is a prefix test, so a code such as "en-GB" counts as English.
			bool defaultlanguageEnglish = (I2.Loc.LocalizationManager.CurrentLanguageCode.IndexOf("en") == 0);
			// First-time viewers and non-English players get the star-rating popup. Returning
			// English players get a generic two-button prompt that leads straight to the review
			// link.
			if(firstTime == true || !defaultlanguageEnglish) {
				info.Add("callback", new Action<int>(HandleRatingComplete));
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("RatingPopup", info), new PopupSettings(PopupAnim.VerticalMoveFade));
			} else {
				info.AddString("title", ScriptLocalization.Get("_RATE_TITLE"));
				info.AddString("body", ScriptLocalization.Get("_RATING_POPUP_SECOND"));
				info.AddFloat("height", 440f);
				info.Add("callback", new Action<int>(HandleRateGameLeaveReview));
				info.Add("buttons", new string[] { ScriptLocalization.Get("_RATE_NOTNOW"), ScriptLocalization.Get("_RATE_NOW") });
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupGeneric", info), new PopupSettings(PopupAnim.VerticalMoveFade));
			}
		}

		private void HandleRatingComplete(int stars) {
			SObject info = new SObject();
			// Four or five stars leads to an offer to leave a review. A lower score only gets an
			// acknowledgement and is marked as reviewed, so no further rating prompts appear.
			if(stars >= 4) {
				info.AddString("title", ScriptLocalization.Get("_RATEDONETITLE"));
				info.AddString("body", ScriptLocalization.Get("_RATEDONEMSTORE"));
				info.AddFloat("height", 440f);
				info.Add("callback", new Action<int>(HandleRateGameLeaveReview));
				info.Add("buttons", new string[]{ScriptLocalization.Get("_RATE_NOTNOW"), ScriptLocalization.Get("_RATE_NOW")});
			} else {
				info.AddString("title", ScriptLocalization.Get("_RATEDONETITLE"));
				info.AddString("body", ScriptLocalization.Get("_RATEDONEMOVER"));
				info.AddFloat("height", 440f);
				info.Add("buttons", new string[]{ScriptLocalization.Get("_POPB_OKAY")});
				AbstractSingleton<SaveLoadManager>.Instance.SetHasReviewed();
			}
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupGeneric", info), new PopupSettings(PopupAnim.VerticalMoveFade));
		}

		private void HandleRateGameLeaveReview(int index) {
			// Index 1 is the second entry in the buttons array, the "rate now" label. Any other
			// index closes without action.
			if(index == 1) {
				Application.OpenURL(URLs.KAMI_2_WEB_LINK);
				AbstractSingleton<SaveLoadManager>.Instance.SetHasReviewed();
			}
		}

		#endregion

		#region CALLBACKS
		public void OpenRankScreen() {
			if(_inputsBlocked == true || AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI) == false) {
				return;
			}

			// The rank screen only opens once at least one story rank has been recorded.
			if(AbstractSingleton<SaveLoadManager>.Instance.GetHighestStoryRank().HasValue == false) {
				return;
			}

			// Setting _goingBack stops Update from repositioning the demo overlay during the
			// transition.
			_goingBack = true;
			StoreCurrentPosition();
			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(RankScreen), TransitionType.SlideFromTop);
		}

		private void NewPackCompleted(int pageNumber) {
			_inputsBlocked = true;
			RankEntry rank;
			// A newly earned rank is saved before its animation starts, so it cannot replay. In
			// that branch the page-unlock sequence and its popups are not started here.
			if(AbstractSingleton<SaveLoadManager>.Instance.GetRankForStoryPage(pageNumber, out rank)) {
				if(AbstractSingleton<SaveLoadManager>.Instance.GetHasRank(rank) == false) {
					AbstractSingleton<SaveLoadManager>.Instance.SetHasRank(rank);
					StartCoroutine(UnlockRank(rank, pageNumber));
					return;
				}
			}
			StartCoroutine(UnlockNewPageSequence(pageNumber));
			return;
		}

		private IEnumerator UnlockRank(RankEntry rank, int pageNumber) {
			_inputsBlocked = true;
			// The marker is looked up for page rank.Target - 1. For example, a rank with Target 5
			// uses the marker for page 4.
			PageScrollbarMarker marker = _pageScrollbar.GetMarkerForPage(rank.Target - 1);
			if(marker == null) {
				_inputsBlocked = false;
				yield break;
			}
			// Without a marker or an enabled story sticker there is nothing to animate, so inputs
			// are released and the coroutine ends.
			if(marker.StorySticker == null || marker.StorySticker.enabled == false) {
				_inputsBlocked = false;
				yield break;
			}

			AbstractSingleton<SoundProxy>.Instance.FadeAllMusic(0f, 1f);

			if(_stickerPrefab == null) {
				_stickerPrefab = Resources.Load<RankWinSticker>("UI/RankSticker");
			}
			StoreCurrentPosition();
			RankWinSticker sticker = Instantiate<RankWinSticker>(_stickerPrefab);
			sticker.AnimateFrom(rank, RankPage.Story, marker.transform, marker);
			yield return new WaitForSeconds(1.1f);
			AbstractSingleton<SoundProxy>.Instance.StopMusicUntilRankGet();
		}

		/// <summary>
		/// Timeline: 0.3 s of music fade, a forced cycle and whoosh, 0.5 s, then the score overlay
		/// unlocks, 1 s, music stops, 0.5 s. Inputs return after about 2.3 s.
		/// </summary>
		private IEnumerator UnlockNewPageSequence(int pageNumber) {
			_inputsBlocked = true;
			_levelScroller.ToggleInputsBlocked(true);
			
			AbstractSingleton<SoundProxy>.Instance.FadeAllMusic(0f, 0.5f);
			yield return new WaitForSeconds(0.3f);

			_levelScroller.ForceCycle();
			
			AbstractSingleton<SoundProxy>.Instance.PlaySFXOnce("slowWhoosh", 0.35f);

			yield return new WaitForSeconds(0.5f);

			PagesLayout layout = (PagesLayout)_activeLayout;
			layout.UnlockScoreOverlay();

			yield return new WaitForSeconds(1f);
			
			AbstractSingleton<SoundProxy>.Instance.StopAllMusic();
			yield return new WaitForSeconds(0.5f);
			
			AbstractSingleton<SoundProxy>.Instance.PlayIntroDelayed(1.5f);
			AbstractSingleton<SoundProxy>.Instance.RegularMusicVolume();

			// Overlays are refreshed after the music restarts and before inputs are unblocked.
			layout.UpdateOverlays(true);
			
			_inputsBlocked = false;
			_levelScroller.ToggleInputsBlocked(false);

			// Both popups are queued only after inputs are restored.
			ShowRatingPopupAfterPageComplete(pageNumber);
			ShowChallengeModePopupAfterPageComplete(pageNumber);
		
			yield break;
		}

		private void ChallengeModePopupCallback(int buttonIndex) {
			// Button 1 is the second label in the challenge popup's buttons array, and it opens
			// the endless screen.
			if(buttonIndex == 1) {
				AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(EndlessScreen), TransitionType.SlideFromTop);
			}
		}

		private void ShowRatingPopupAfterPageComplete(int pageNumber) {
			// No rating prompt appears once the player has reviewed or when
			// MainConfig.HATCH_VERSION is set.
			if(AbstractSingleton<SaveLoadManager>.Instance.HasReviewed() == true || MainConfig.HATCH_VERSION) {
				return;
			}
			if(pageNumber == 3 || pageNumber == 7 || pageNumber == 17) {
				int numTimesSeen = AbstractSingleton<SaveLoadManager>.Instance.NumTimesSeenRatingPopup();

				// Only the first showing, when the count is 0, uses the star-rating popup for
				// English players.
				ShowRatingPopup(numTimesSeen == 0);

				// The third showing marks the player as reviewed: a count of 2 gives 2 + 1 = 3,
				// which meets the limit. So at most three prompts are ever shown.
				if(numTimesSeen + 1 >= 3) {
					AbstractSingleton<SaveLoadManager>.Instance.SetHasReviewed();
				}
				AbstractSingleton<SaveLoadManager>.Instance.IncrementNumRatingsSeen();
				
			}
		}

		private void ShowChallengeModePopupAfterPageComplete(int pageNumber) {
			// The challenge-mode invitation is only for players with no endless streak yet, and
			// only after page 13.
			if(AbstractSingleton<SaveLoadManager>.Instance.EndlessSaveData().GetHighestStreak() > 0) {
				return;
			}
			if(pageNumber == 13) {
				SObject info = new SObject();
				info.AddString("title", ScriptLocalization.Get("_CHALL_POP_T"));
				info.AddString("body", ScriptLocalization.Get("_CHALL_POP_D"));
				info.Add("buttons", new string[] { ScriptLocalization.Get("_POPB_CANCEL"), ScriptLocalization.Get("_PAL_UNLOCKBUTTON") });
				info.Add("callback", new Action<int>(ChallengeModePopupCallback));
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupGeneric", info));
			}
		}

		#endregion
	}
}
