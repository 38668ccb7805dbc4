/*
 * Moves the level-select screen between browsing the level pages, focusing on one level button
 * with its info overlay, and opening or closing a puzzle, either with DOTween tweens or by setting
 * end values at once. Init and InitBackButton store the shared references every other method uses,
 * so they must run first. FocusOnLevel records the focused button's scale, and
 * UnfocusFromHomeButton later tweens back to that scale. UnfocusComplete undoes the material and
 * canvas changes FocusOnLevel made and unblocks the scroller. Page-specific calls go through the
 * first pages layout, cast to PagesLayout.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using System;

namespace LandeTor
{
	public class LevelSelectTransitioner
	{
		private const Ease EASE = Ease.InOutQuad;
		/// <summary>
		/// Square sizeDelta of the back-button image: BACK_SPRITE_SIZE while a level is focused,
		/// HOME_SPRITE_SIZE otherwise.
		/// </summary>
		private const float BACK_SPRITE_SIZE = 130f;
		private const float HOME_SPRITE_SIZE = 85f;

		private CanvasGroup _fadeableUIContent;
		private CanvasGroup _fadeableLevelsContent;
		private Material _sharedLevelMaterial;
		private LevelInfoOverlay _levelInfoOverlay;
		private IPagesLayout[] _pagesLayouts;
		private PageScrollbar _pageScrollbar;

		private Sprite _homeSprite;
		private Sprite _backSprite;
		private Image _backButtonImage;

		/// <summary>
		/// Written only by FocusOnLevel, so before any focus it is Vector3.zero and a tweened
		/// unfocus would shrink the button to nothing.
		/// </summary>
		private Vector3 _focusButtonScale;
		
		public void Init(CanvasGroup fadeableUIContent, CanvasGroup fadeableLevelsContent, Material sharedLevelMaterial, LevelInfoOverlay levelInfoOverlay, IPagesLayout[] pagesLayouts, PageScrollbar pageScrollbar)
		{
			_fadeableUIContent = fadeableUIContent;
			_fadeableLevelsContent = fadeableLevelsContent;
			_sharedLevelMaterial = sharedLevelMaterial;
			_levelInfoOverlay = levelInfoOverlay;
			_pagesLayouts = pagesLayouts;
			_pageScrollbar = pageScrollbar;
		}

		public void InitBackButton(Sprite home, Sprite back, Image backImage)
		{
			_homeSprite = home;
			_backSprite = back;
			_backButtonImage = backImage;
		}

		public void UnfocusFromHomeButton(LevelSelectButton buttonInFocus, Vector3 lastPosition, TweenCallback callback)
		{
			// animDur is twice fadeDur (0.44 s); the fade-ins below wait 0.22 s and last 0.22 s,
			// so they end together with the 0.44 s move and scale.
			float fadeDur = 0.22f;
			float animDur = 0.22f+0.22f;

			AbstractSingleton<SoundProxy>.Instance.PlaySFXOnce("paper_landing", 0.2f, 0, false);
			
			// Killing the running tweens first keeps an unfinished focus fade-out from fighting
			// the fade back in.
			_fadeableUIContent.DOKill();
			_fadeableLevelsContent.DOKill();
			_sharedLevelMaterial.DOKill();
			_fadeableUIContent.DOFade(1f, fadeDur).SetDelay(fadeDur);
			// The callback hangs on the material fade, which ends at 0.44 s like the move, so it
			// fires once the whole transition is done.
			_sharedLevelMaterial.DOFloat(1f, "_Fade", fadeDur).SetDelay(fadeDur).OnComplete(callback);
			_fadeableLevelsContent.DOFade(1f, fadeDur).SetDelay(fadeDur);
			_fadeableLevelsContent.transform.DOLocalMoveZ(0f, animDur).SetEase(EASE);
			
			buttonInFocus.transform.DOKill();
			buttonInFocus.transform.DOMove(lastPosition, animDur).SetEase(EASE);
			buttonInFocus.transform.DOScale(_focusButtonScale, animDur).SetEase(EASE);
			
			buttonInFocus.UnfocusElements(0.16f);
				
			// The back button is optional and is only set when InitBackButton received an image.
			if (_backButtonImage != null) 
			{
				_backButtonImage.sprite = _homeSprite;
				_backButtonImage.GetComponent<RectTransform>().sizeDelta = new Vector2(HOME_SPRITE_SIZE,HOME_SPRITE_SIZE);
			}

			if (_levelInfoOverlay != null) 
			{
				_levelInfoOverlay.ToggleOverlay(false);
			}
		}

		/// <summary>
		/// Instant counterpart of UnfocusFromHomeButton; it accepts a null button and resets the
		/// scale to Vector3.one rather than to the stored focus scale.
		/// </summary>
		public void Unfocus(LevelSelectButton buttonInFocus, Vector3 lastPosition)
		{
			//set final vals
			_fadeableUIContent.alpha = 1f;
			_sharedLevelMaterial.SetFloat("_Fade", 1f);
			_fadeableLevelsContent.alpha = 1f;
			_fadeableLevelsContent.transform.localPosition = new Vector3(_fadeableLevelsContent.transform.localPosition.x, _fadeableLevelsContent.transform.localPosition.y, 0f);
		
			//Restore original position and scale
			if (buttonInFocus != null) 
			{
				buttonInFocus.transform.position = lastPosition;
				buttonInFocus.transform.localScale = Vector3.one;
				buttonInFocus.UnfocusElements(0.16f);
			}
		
			if (_backButtonImage != null) 
			{
				_backButtonImage.sprite = _homeSprite;
				_backButtonImage.GetComponent<RectTransform>().sizeDelta = new Vector2(HOME_SPRITE_SIZE,HOME_SPRITE_SIZE);
			}

			if (_levelInfoOverlay != null) 
			{
				_levelInfoOverlay.ToggleOverlay(false);
			}
		}	

		/// <summary>
		/// The scroller is unblocked even when no button is in focus; the canvas and material reset
		/// only run for a real button.
		/// </summary>
		public void UnfocusComplete(LevelSelectButton buttonInFocus, GenericMultiScroller levelScroller)
		{
			if (buttonInFocus != null)
			{
				buttonInFocus.ToggleIgnoreParentCanvas(false);
				
				PagesLayout levelsLayout = (PagesLayout)_pagesLayouts[0];
				levelsLayout.ToggleCurrentPageSharedMaterial(false);
			}

			levelScroller.ToggleInputsBlocked(false);
		}

		public void ToggleContentVisible(bool enabled)
		{
			_fadeableUIContent.DOKill();
			// Fades to alpha 1 when enabled and 0 otherwise, over 0.3 s.
			_fadeableUIContent.DOFade(enabled?1:0,0.3f);
			_pageScrollbar.ToggleVisibility(enabled);
		}

		public void FocusOnLevel(LevelInfo levelInfo, LevelSelectButton buttonInFocus, bool animate, Action<bool> zoomCallback)
		{
			LevelInfoOverlayMode overlayMode = LevelInfoOverlay.GetOverlayModeForType(levelInfo.Type);

			// The button is taken off the shared material, and that material's _Fade is driven to
			// 0 below, while the rest of the current page uses it.
			PagesLayout levelsLayout = (PagesLayout)_pagesLayouts[0];
			levelsLayout.ToggleCurrentPageSharedMaterial(true);
			buttonInFocus.ToggleSharedMaterial(false);
			buttonInFocus.ToggleIgnoreParentCanvas(true);
			
			_fadeableUIContent.DOKill();
			_fadeableLevelsContent.DOKill();
			buttonInFocus.transform.DOKill();
			_sharedLevelMaterial.DOKill();
		
			buttonInFocus.FocusElements(0.3f,0.1f);
			// Captured before scaling up so UnfocusFromHomeButton can return the button to this
			// size.
			_focusButtonScale = buttonInFocus.transform.localScale;
			// The focused button ends 0.5 below its starting world z while the levels content
			// moves to local z 5.
			float level_anim_z = buttonInFocus.transform.position.z;

			if (animate)
			{
				float fadeDur = 0.22f;
				float animDur = 0.22f+0.22f;
				
				// zoomCallback gets true when the zoom starts and false from FocusMoveComplete
				// when the move ends; the instant branch never calls it.
				if (zoomCallback != null) zoomCallback(true);
				
				_sharedLevelMaterial.DOFloat(0f, "_Fade", fadeDur);
				_fadeableUIContent.DOFade(0f, fadeDur);
				_fadeableLevelsContent.DOFade(0f, fadeDur);
				_fadeableLevelsContent.transform.DOLocalMoveZ(5f, animDur).SetEase(EASE);

				buttonInFocus.transform.DOMove(new Vector3(0f, LevelSelectButton.LEVEL_INFO_FOCUS_Y, level_anim_z-0.5f), animDur).SetEase(EASE).OnComplete(() => FocusMoveComplete(zoomCallback));
				buttonInFocus.transform.DOScale(LevelSelectButton.LEVEL_INFO_FOCUS_SCALE, animDur).SetEase(EASE);
			}
			else
			{
				//set final vals
				_fadeableUIContent.alpha = 0f;
				_fadeableLevelsContent.alpha = 0f;
				_fadeableLevelsContent.transform.localPosition = new Vector3(0, 0, 5);
				
				// The instant branch places the button with the local focus y, while the animated
				// branch tweens the world position with LEVEL_INFO_FOCUS_Y; both take z from the
				// world position.
				buttonInFocus.transform.localPosition = new Vector3(0, LevelSelectButton.LEVEL_INFO_FOCUS_LOCAL_Y, level_anim_z-0.5f);
				buttonInFocus.transform.localScale = new Vector3(LevelSelectButton.LEVEL_INFO_FOCUS_SCALE, LevelSelectButton.LEVEL_INFO_FOCUS_SCALE, LevelSelectButton.LEVEL_INFO_FOCUS_SCALE);
			}

			if (_backButtonImage != null) 
			{
				_backButtonImage.sprite = _backSprite;	
				_backButtonImage.GetComponent<RectTransform>().sizeDelta = new Vector2(BACK_SPRITE_SIZE,BACK_SPRITE_SIZE);
			}

			// The overlay mode comes from the level type looked up at the start; it is set before
			// the overlay is populated and shown.
			_levelInfoOverlay.SetMode(overlayMode);
			_levelInfoOverlay.gameObject.SetActive(true);
			_levelInfoOverlay.Populate(levelInfo);
			_levelInfoOverlay.ToggleOverlay(true);
		}

		private void FocusMoveComplete(Action<bool> zoomCallback)
		{
			if (zoomCallback != null) zoomCallback(false);
		}

		/// <summary>
		/// focusMode is passed by ref so the caller's flag is left true.
		/// </summary>
		public void CloseLevelClearReload(GameObject menuContent, AllRendering puzzleCamera, ref bool focusMode)
		{
			menuContent.SetActive(true);

			puzzleCamera.SetMenuActive(true);
			focusMode = true;

			//So that Puzzle doesnt consume screen input !
			_pagesLayouts[0].ClearAllPages();
			_pagesLayouts[0].Reload(0, false);
		}

		/// <summary>
		/// The focused button's animation centre and scale are written into the caller's ref
		/// values, and UnloadLevel animates toward them; with no button, the previously stored
		/// values are reused.
		/// </summary>
		public void CloseLevelUnload(GameObject menuContent, AllRendering puzzleCamera, LevelSelectButton buttonInFocus, LevelScreen levelScreen, bool blank, ref Vector3 lastPuzzlePosition, ref Vector3 lastPuzzleScale)
		{
			menuContent.SetActive(true);

			puzzleCamera.SetMenuActive(true);
			puzzleCamera.FadeTo(0f, 1f, 0);

			if (buttonInFocus != null) 
			{
				lastPuzzlePosition = buttonInFocus.GetLevelAnimCenter();
				lastPuzzleScale = buttonInFocus.GetLevelAnimScale();

				// For LocalWorkshop levels only the y of the target position is replaced with a
				// fixed value.
				if (buttonInFocus.LevelInfo.Type == LevelType.LocalWorkshop)
					lastPuzzlePosition.y = 34.8f;
			}

			levelScreen.UnloadLevel(lastPuzzlePosition, lastPuzzleScale, blank);

			SetLockedLevels();
		}

		/// <summary>
		/// Example: on page 0 with code levels locked and a best score for "Start2" other than 2,
		/// tutorial stage 3 passes 3 to both calls, and stage -1 passes -1 and 6. Any other state
		/// passes -1 and 6, as the else branch does.
		/// </summary>
		private void SetLockedLevels()
		{
			PagesLayout levelsLayout = (PagesLayout)_pagesLayouts[0];

			if(_pagesLayouts[0].GetCurrentPage() == 0 && !CodeManager.Instance.CodeLevelsUnlocked() && AbstractSingleton<SaveLoadManager>.Instance.BestScoreFor("Start2") != 2)
			{
				int lockThirdStartIndex = SingletonPrefab<Tutorial>.Instance.TutorialStage();

				levelsLayout.SetFirstPageLockLevels(lockThirdStartIndex);
				levelsLayout.EnableFirstPageLevelsTo(lockThirdStartIndex == -1? 6 : lockThirdStartIndex);
			}
			else
			{
				levelsLayout.SetFirstPageLockLevels(-1);
				levelsLayout.EnableFirstPageLevelsTo(6);
			}
		}

		public void OpenLevel(LevelSelectButton buttonInFocus, AllRendering puzzleCamera, bool wasBlankLevel, LevelPlayMode playMode)
		{
			PagesLayout levelsLayout = (PagesLayout)_pagesLayouts[0];
			// The save position is recorded only when a non-blank level opens in one of the three
			// edit modes.
			if (!wasBlankLevel && (playMode == LevelPlayMode.EditOptions || playMode == LevelPlayMode.EditPainting || playMode == LevelPlayMode.EditTest))
			{
				AbstractSingleton<SaveLoadManager>.Instance.SetLevelSavePosition(levelsLayout.GetFullLevelIndex(buttonInFocus));
			}

			_pagesLayouts[0].OnViewChanged();

			// The puzzle camera fades in and overlay input is blocked while the level is open.
			puzzleCamera.FadeTo(1f,1f,0.1f);
			ToggleLevelOverlayInputsBlocked(true);	
		}

		public void ToggleLevelOverlayInputsBlocked(bool blocked)
		{
			// Without an overlay there is nothing to block, so the call does nothing.
			if (_levelInfoOverlay == null) 
			{
				return;	
			}
		
			_levelInfoOverlay.ToggleInputsBlocked(blocked);
		}
	}
}
