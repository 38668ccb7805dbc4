/*
 * Shows in-level tutorial steps on the play and workshop-editing screens. Each step is placed with
 * a horizontal offset taken from a button, a colour slot or the board, and the choice depends on
 * whether the layout is wide. Callers supply the screen's canvases and buttons, keep the mode
 * current through SetMode, and call LoadCompleteShowTutorial after a level loads. Because the
 * class is not a MonoBehaviour, something must call Update each frame to drive the switch-colours
 * timer. Input blocking is only forwarded through the InputsBlocked event, and the coroutine
 * methods must be run with StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using LandeTor;
using I2.Loc;
using System.Collections.Generic;

public class LevelScreenTutorial {

	public delegate void InputEvent(bool blocked);
	public delegate void NotifyEvent(System.Action callback);
	public delegate void RequestEvent(System.Action<int, int> callback);
	
	public event InputEvent InputsBlocked;
	public event RequestEvent RequestMoveCount;
	public event NotifyEvent ReadyForColourSwitch;
	
	/// <summary>
	/// Seconds the player must wait, counted by Update, before the move count is requested.
	/// </summary>
	private const float SWITCH_WAIT_TIME = 3;
	
    LevelPlayMode _playMode;

	private LevelDirector _director;
	private CanvasGroup _editButtonsCanvas;
	private CanvasGroup _modeButtonCanvas;
	private CanvasGroup _playButtonsCanvas;
	private ColorSelection _colorSelection;
	private Transform _movesButtonPlayMode;
	private LevelBuilderButton _homeButton;
	private LevelBuilderButton _paletteButton;

	/// <summary>
	/// Set only through ToggleWaitingForSwitchTutorial, and only while the switch-colours step is
	/// still pending.
	/// </summary>
	private bool _waitingForSwitchTutorial = false;
	/// <summary>
	/// Seconds accumulated from Time.deltaTime while waiting; every accepted toggle resets it to
	/// zero.
	/// </summary>
	private float _switchTimer;
		
	public LevelScreenTutorial(LevelPlayMode playMode, LevelDirector director, CanvasGroup editButtonsCanvas, CanvasGroup modeButtonsCanvas, CanvasGroup playButtonsCanvas, 
		ColorSelection colorSelection, Transform movesButtonPlayMode, LevelBuilderButton homeButton, LevelBuilderButton paletteButton)
	{
        _playMode = playMode;
		_director = director;
		_editButtonsCanvas = editButtonsCanvas;
		_modeButtonCanvas = modeButtonsCanvas;
		_playButtonsCanvas = playButtonsCanvas;
		_colorSelection = colorSelection;
		_movesButtonPlayMode = movesButtonPlayMode;
		_homeButton = homeButton;
		_paletteButton = paletteButton;
	}
	
    public void Update() {
		if(_waitingForSwitchTutorial) {
			_switchTimer += Time.deltaTime;
		
			if(_switchTimer >= SWITCH_WAIT_TIME) {
				// The listener replies with a move count and a level index;
				// NotifyForSwitchColourTutorial only shows the step for a count of 1 on level 4 or
				// 5.
				RequestMoveCount(NotifyForSwitchColourTutorial);
				// Clearing the wait here means the request is sent once per wait, not on every
				// later frame.
				ToggleWaitingForSwitchTutorial(false);
			}
		}
	}
    
	public void Refresh(int levelIndex) {
		// Levels 4 and 5 are the only ones where the switch step can fire, so only they restart
		// the three-second wait; the waiting flag itself is left unchanged.
		if(levelIndex == 4 || levelIndex == 5) {
			_switchTimer = 0;
		}
    }
    
	public void SetMode(LevelPlayMode playMode) { 
		_playMode = playMode;
	}

	public void SelectColourTutorial() {
	    if(_playMode == LevelPlayMode.Play) {
		    // An ActiveColor of 1 maps to step value 2, and any other value maps to 3, which is
		    // then cast to TutorialStep.
		    int slotIndex = _director.GetPaletteController().ActiveColor == 1 ? 2 : 3;
            // The board position is converted into tutorial space and negated so that the step
            // lines up with the tiles.
            SingletonPrefab<Tutorial>.Instance.ShowStep((TutorialStep)slotIndex, -SingletonPrefab<Tutorial>.Instance.PuzzleWorldToTutorialWorld(_director.GetTilesView().transform.position).x, null, new List<CanvasGroup>{ _playButtonsCanvas }, _colorSelection.SlotsMaterials);
        }
        else if(_playMode == LevelPlayMode.EditPainting) {
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.WorkshopColourIn, -SingletonPrefab<Tutorial>.Instance.PuzzleWorldToTutorialWorld(_director.GetTilesView().transform.position).x, null, new List<CanvasGroup>{ _editButtonsCanvas, _modeButtonCanvas}, _colorSelection.SlotsMaterials);
        }
    }

    public IEnumerator SelectTileTutorialSequence() {
        ToggleInputsBlocked(true);
        // The director is blocked as well, so taps during the half-second pause reach neither this
        // screen's listeners nor the board.
        _director.ToggleInputsBlocked(true);
        yield return new WaitForSeconds(0.5f);
        _director.ToggleInputsBlocked(false);
        ToggleInputsBlocked(false);

		SelectColourTutorial();
    }

    /// <summary>
    /// Only story levels 1 and 2 in Play mode, and blank local workshop levels in EditPainting
    /// mode, get a tutorial here; every other combination does nothing.
    /// </summary>
    public void LoadCompleteShowTutorial(int levelIndex, LevelInfo levelInfo, System.Action<int> replayCallback, System.Action colorSelectCallback) {
        // STORY TUT
        if (_playMode == LevelPlayMode.Play && levelInfo.Type == LevelType.Story) {
            if (levelIndex == 1) {
                ShowStoryTutorial(colorSelectCallback, replayCallback);
            }
            // COMPLETE MOVES TUT
            else if (levelIndex == 2) {
                ShowCompleteTutorial();
            }
        }
        // WORKSHOP TUT
        else if (_playMode == LevelPlayMode.EditPainting && levelInfo.BlankLevel && levelInfo.Type == LevelType.LocalWorkshop) {
            ShowWorkshopTutorial(colorSelectCallback);
        }

    }

    public void ShowStoryTutorial(System.Action colorSelectCallback, System.Action<int> replayCallback = null) {
    	// While colour select is still pending, that step is shown. Otherwise the player is
    	// offered a replay through a two-button popup.
    	if(SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.ColourSelect)) {
	        ShowColourSelectTutorial(colorSelectCallback);
	    } 
	    else {
        	var smallButtonPopupInfo = new SObject();
            smallButtonPopupInfo.AddString("title", ScriptLocalization.Get("_TUT_RTN_T"));
            smallButtonPopupInfo.Add("buttons", new string[] { 
	            ScriptLocalization.Get("_TUT_RTN_Y"),
	            ScriptLocalization.Get("_TUT_RTN_N")
		    });
            // replayCallback may be null when the method is called with its default.
            smallButtonPopupInfo.Add("callback", replayCallback);

            var bubblePopup = new OverlayInfo("KamiSmallButtonPopup", smallButtonPopupInfo);
            SingletonPrefab<OverlayManager>.Instance.QueueOverlay(bubblePopup, new PopupSettings(PopupAnim.VerticalMoveFade, false));
			return;
	    }
	}

    public void ShowColourSelectTutorial(System.Action completeCallback = null) {
        // Forces the colour selection to 5 before the step is shown.
        _colorSelection.OverrideSelectColor(5);
        // Multiple column UI <-1><-2><-3> <4>
        if (PuzzleLayout.Wide()) {
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.ColourSelect, null, new List<CanvasGroup>{ _playButtonsCanvas }, null, completeCallback);
        }
        // Mobile UI
        // <-1> <-2> <-3>
        // <    -4      >
        else {
            // Centres the step between slots 1 and 3, negated. For example, slots at x = 1 and x =
            // 3 give -(4 / 2) = -2.
            float tutorialX = -((_colorSelection.GetSlotPosition(1).x + _colorSelection.GetSlotPosition(3).x) / 2.0f);
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.ColourSelect, tutorialX, null, new List<CanvasGroup>{ _playButtonsCanvas }, null, completeCallback);
        }
    }
    
    public void ShowCompleteTutorial() {
    	// Only the overlay dismissal depends on this check; the ShowStep calls below run either
    	// way.
    	if(SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.CompleteMoves)) {
            SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true);
        }
        
        if (PuzzleLayout.Wide()) {
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.CompleteMoves);
        } else {
            // On a narrow layout, the step is aligned with the moves button.
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.CompleteMoves, -_movesButtonPlayMode.transform.position.x);
        }
	}
    
    public void ShowWorkshopTutorial(System.Action completeCallback = null) {
        // Once colour select has been done, the workshop moves on to the palette-open step.
        if (SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.WorkshopColourSelect)) {
            // Multiple column UI <-1><-2><-3> <4>
            if (PuzzleLayout.Wide()) {
                SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.WorkshopColourSelect, null, new List<CanvasGroup>{ _editButtonsCanvas, _modeButtonCanvas }, null, completeCallback);
            }
            // Mobile UI
            // <-1> <-2> <ON> <OFF>
            else {
                // On a narrow layout, the step is centred on slot 3 alone.
                float tutorialX = -(_colorSelection.GetSlotPosition(3).x);
                SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.WorkshopColourSelect, tutorialX, null, new List<CanvasGroup>{ _editButtonsCanvas, _modeButtonCanvas }, null, completeCallback);
            }
        }
        else {
            ShowPaletteOpenTutorial();
        }
    }
    
    /// <summary>
    /// If the exit step is no longer pending, the coroutine ends at once without blocking input or
    /// showing anything.
    /// </summary>
    public IEnumerator ShowWorkshopHomeTutorial() {
        if(SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.WorkshopExit)) {
			ToggleInputsBlocked(true);
			yield return new WaitForSeconds(0.5f);
			ToggleInputsBlocked(false);
			
	        if(PuzzleLayout.Wide()) {
	            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.WorkshopExit);
	        } else {
	            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.WorkshopExit, -_homeButton.transform.position.x);
	        }
        }
    }
    
    public void ShowPaletteOpenTutorial() {
        if (PuzzleLayout.Wide()) {
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.OpenPalettes);
        } else {
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.OpenPalettes, -_paletteButton.transform.position.x);
        }
	}

	/// <summary>
	/// Input stays blocked through the wait and until ShowStep returns. Here the wide layout uses
	/// the board offset and the narrow layout uses the default position, the reverse of the other
	/// steps.
	/// </summary>
	public IEnumerator ShowPaletteSelectTutorial() {
		ToggleInputsBlocked(true);
		yield return new WaitForSeconds(0.5f);
	
		if(PuzzleLayout.Wide()) {
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.SelectPalette, -SingletonPrefab<Tutorial>.Instance.PuzzleWorldToTutorialWorld(_director.GetTilesView().transform.position).x);
        }
        else {
	        SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.SelectPalette);
	    }
	    
	    ToggleInputsBlocked(false);
    }

	public void ToggleWaitingForSwitchTutorial(bool waiting) {
		// show/hide switch colours button tutorial after delay
		if (SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.SwitchColoursOptional)) {
			_waitingForSwitchTutorial = waiting;
			_switchTimer = 0;
		}
	}
	
    /// <summary>
    /// The defaults let the method be called with no arguments and still pass both checks.
    /// </summary>
    public void NotifyForSwitchColourTutorial(int moveCount = 1, int levelIndex = 4) {
		if (moveCount == 1) {
			if (levelIndex == 4 || levelIndex == 5) {
				if (ReadyForColourSwitch != null) {
					// The listener gets ShowColourSwitchTutorial to invoke once it is ready for
					// the step.
					ReadyForColourSwitch(ShowColourSwitchTutorial);
				}

				// The wait is cleared even when no listener is attached.
				ToggleWaitingForSwitchTutorial(false);
			}
		}
    }

    public void ShowColourSwitchTutorial() {
        if (PuzzleLayout.Wide()) {
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.SwitchColoursOptional);
        } else {
            SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.SwitchColoursOptional, -_colorSelection.GetSlotPosition(1).x);
        }
    }
    
    public void ShowSpecialPaletteTutorial(Transform specialTab, Camera puzzleCamera) {
        float offsetX = 11;
        Vector3 tabPosition = specialTab.position;
        // Converts the tab position from the puzzle camera's world space to screen space, then
        // into the tutorial camera's world space, so the offset is in tutorial coordinates.
        tabPosition = puzzleCamera.WorldToScreenPoint(tabPosition);
        tabPosition = SingletonPrefab<Tutorial>.Instance.GetCamera().ScreenToWorldPoint(tabPosition);
        // The result is negated like the other offsets, and then offsetX is subtracted.
        SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.SpecialPalette, -tabPosition.x-offsetX);
	}
    
    private void ToggleInputsBlocked(bool blocked) {
        // With no subscribers, the toggle has no effect.
        if (InputsBlocked != null) {
            InputsBlocked(blocked);
        }
    }

}
