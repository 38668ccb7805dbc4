/*
 * Builds and drives one puzzle in the gameplay view. It borrows a shared puzzle view from the pool
 * and wires an edit controller and the view's palette controller to it. Each SetLevelInfo call
 * builds a fresh puzzle model. Model events for move counts, completion, region changes, the erase
 * tutorial and over-limit moves are passed on through its own events, with move counts turned into
 * remaining moves against the level's target. Completion waits until game input is allowed before
 * the wrap animation and completion event fire. Running out of moves waits for transitions to
 * settle before reporting failure. Initialise runs once, from Awake or the first SetLevelInfo, and
 * OnDestroy unhooks handlers and releases the shared objects.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using KamiModel;
using UnityEngine;
using System;

/// <summary>
/// Sets up the view in the Gameplay scene to display, edit, and save puzzles.
/// </summary>
public class LevelDirector : MonoBehaviour
{
    public MeshRenderer EditGridBG;
    public AnimationCurve ExitTimeCurve;

    /// <summary>
    /// Set by edits and EditPalette; only SetChangesSaved clears it.
    /// </summary>
    public bool UnsavedChanges { get; private set; }
    /// <summary>
    /// True while the completion routine waits for input to be allowed. It is cleared once the
    /// completion events are sent, or at the end of a reset.
    /// </summary>
    public bool WaitingToComplete { get; private set; }

    // GameObject containing components for editing and interacting with level information (both puzzle and palette) optionally, it can also contain special components used in some levels.
    private GameObject _levelComponents;

    // Main visual content of the level. Has cells, Camera, associated components
    private PuzzleView _puzzleView;

    private PaletteController _paletteController;
    private PuzzleModel _puzzle;
    private EditController _editController;

    /// <summary>
    /// Set by EnterPuzzle and cleared by ReturnPuzzle, so it is non-null only while a level is
    /// entered; move-limit checks and timer pausing depend on it.
    /// </summary>
    private LevelInfo _levelInfo;

    public delegate void PuzzleCompleteEvent(int moveCount, float zoomTime, Vector3 localZoomPos);

    public event PuzzleCompleteEvent EventPuzzleComplete;

    /// <summary>
    /// moveCount is moves made for local workshop levels, otherwise moves remaining; the failure
    /// routine sends -10.
    /// </summary>
    public delegate void MovesEvent(int moveCount, bool animate);

    public event MovesEvent EventMoveCountUpdated;
    public event MovesEvent EventMoveOverLimitTaken;

    public delegate void EditEvent();

    public event EditEvent EventEditMade;

    public event EditEvent EventShowEraseTutorial;

    public event EditEvent EventPuzzleLanded;

    public delegate void EditChangeEvent(PuzzleModel puzzle);

    public event EditChangeEvent EventPuzzleChanged;

    /// <summary>
    /// Move limit of the current level, copied from LevelInfo.MoveCount on every SetLevelInfo and
    /// reset.
    /// </summary>
    private int _targetMoveCount;
    private bool _initialised;
    private bool _resetting;
    /// <summary>
    /// Gates the reset callback; outside the game the callback is dropped.
    /// </summary>
    private bool _inGame;

    /// <summary>
    /// Kept so CancelCompletion can stop a pending completion.
    /// </summary>
    private Coroutine _waitingToCompleteRoutine;
    /// <summary>
    /// Kept so StopWaiting can cancel a pending failure report.
    /// </summary>
    private Coroutine _waitToShowEndMessageRoutine;

    private void Awake() {
        Initialise();
    }

    private void Initialise()
    {
        // Awake and SetLevelInfo both call this, so the flag keeps the view and controllers from
        // being created twice.
        if (_initialised)
            return;

        _initialised = true;

        WaitingToComplete = false;

        _levelComponents = new GameObject("LevelComponents");
        _levelComponents.transform.parent = transform;

        // The view is shared through the pool and is handed back in ClearPuzzleView.
        _puzzleView = PoolManager.Instance.GetSharedPuzzleView();
        _puzzleView.transform.SetParent(transform, false);
        _puzzleView.transform.localPosition = new Vector3(0, -3.2f, 0.1f);

        _paletteController = _puzzleView.ColorPalette;
        // Paired with the Release in ClearPuzzleView.
        _puzzleView.Retain();

        _editController = _levelComponents.AddComponent<EditController>();
        _editController.Init(_puzzleView, _paletteController);
        // The model may still be null here; SetPuzzle hands over the real one once SetLevelInfo
        // builds it.
        _editController.SetPuzzle(_puzzle);
        _editController.Retain();
        _editController.EventEditMade += HandleEditMade;
    }

    public bool IsResetting()
    {
        return _resetting;
    }

    public PuzzleTilesView GetTilesView()
    {
        return _puzzleView.GetTilesView();
    }

    public PuzzleModel GetPuzzle()
    {
        return _puzzle;
    }

    public PaletteController GetPaletteController()
    {
        return _paletteController;
    }

    public void ResetLevel(LevelInfo levelInfo, Action callback = null)
    {
        // Only one reset can be in progress at once. Ignore any extra reset requests.
        if (_resetting)
            return;

        // Cancels any pending failure report so it cannot appear over the reset level.
        StopWaiting();
        _resetting = true;
        StartCoroutine(_DoResetLevel(levelInfo, callback));
    }

    public void StopWaiting()
    {
        if (_waitToShowEndMessageRoutine != null)
            StopCoroutine(_waitToShowEndMessageRoutine);
    }

    public void ToggleInGame(bool inGame)
    {
        _inGame = inGame;
    }

    private IEnumerator _DoResetLevel(LevelInfo levelInfo, Action callback = null)
    {
        // Resets the tiles on the existing model, so SetLevelInfo must already have built one.
        _puzzle.ResetTileInfoList(levelInfo.Tiles, false);
        
        // Wait for the reset to finish before refilling the view.
        while (!_puzzle.ResetManager.IsDone())
            yield return new WaitForEndOfFrame();
        
        _targetMoveCount = levelInfo.MoveCount;
        // Pushes the full count out; with a target of 20 listeners receive 20 remaining.
        HandleMoveCountUpdated(0);

        // Rebuilds the model, view and palette from the same level info after the tile reset
        // completes.
        SetLevelInfo(levelInfo, false);

        // Cleared before the callback runs, so the callback may start another reset.
        _resetting = false;
        
        if (_inGame && callback != null)
            callback.Invoke();

        WaitingToComplete = false;
    }

    public void SetLevelInfo(LevelInfo levelInfo, bool editing = false)
    {
        // Makes the view and controllers exist even if this runs before Awake.
        Initialise();

        // Old tiles and the old model's handlers are removed first so the previous puzzle sends no
        // more events here.
        _puzzleView.RemovePuzzle();

        _puzzleView.DisableTiles();

        _puzzleView.EventPuzzleCompleteLanded -= HandlePuzzleLandComplete;

        if (_puzzle != null) {
            _puzzle.EventMoveCountUpdated -= HandleMoveCountUpdated;
            _puzzle.EventPuzzleComplete -= HandlePuzzleComplete;
            _puzzle.EventShowEraseTutorial -= HandleShowEraseTutorial;
            _puzzle.EventRegionChanged -= HandleRegionChanged;
        }

        // A new model every call; handlers attached below only ever point at the current one.
        _puzzle = new PuzzleModel();
        _puzzle.Init(true);

        if (editing)
            _puzzle.EditMode = true;

        string paletteName = levelInfo.Palette;
        // Check if we're a numbered level scheme
        if (levelInfo.Type == LevelType.Story)
        {
            // Story levels try a palette named after the GUID minus its last character; if one
            // exists it replaces levelInfo.Palette.
            string mainPaletteGuid = levelInfo.GUID.Substring(0, levelInfo.GUID.Length - 1);
            Palette hasSpecialPalette = ResourceUtils.GetPaletteForName(mainPaletteGuid, false, false);
            if (hasSpecialPalette != null)
            {
                paletteName = mainPaletteGuid;
            }
        }
        _paletteController.SetPalette(ResourceUtils.GetPaletteForName(paletteName, editing, true));
        // The view must be filled before the model's SetLevelInfo, which creates level objects
        // from the filled puzzle.
        SetPuzzle(levelInfo);

        // Unhooked at the top of this method, so the handler is never attached twice.
        _puzzleView.EventPuzzleCompleteLanded += HandlePuzzleLandComplete;

        // Level objects need to be generated after the puzzle is filled in.
        _puzzle.SetLevelInfo(levelInfo);

        _puzzle.EventMoveCountUpdated += HandleMoveCountUpdated;
        _puzzle.EventPuzzleComplete += HandlePuzzleComplete;
        _puzzle.EventShowEraseTutorial += HandleShowEraseTutorial;
        _puzzle.EventRegionChanged += HandleRegionChanged;
        _puzzle.EventMoveOverLimitTaken += HandleMoveOverLimitTaken;

        _targetMoveCount = levelInfo.MoveCount;
        // Sends the starting count to listeners, as after a reset.
        HandleMoveCountUpdated(0);
    }

    public Palette GetPalette()
    {
        return _paletteController.GetPalette();
    }

    public Palette SetToDefaultPalette()
    {
        // Loads a palette by fixed name and returns what the controller now holds.
        _paletteController.SetPalette(ResourceUtils.GetPaletteForName("1WDefault", true, true));
        return _paletteController.GetPalette();
    }

    public void EditPalette(Palette palette)
    {
        _paletteController.SetPalette(palette);
        // Active colour returns to index 1 so the brush never points at an index the new palette
        // lacks.
        _paletteController.SetActiveColourIndex(1);
        SetChangesMade();
    }

    public bool EditMode()
    {
        return _editController.EditMode;
    }
    
    public void ToggleGridLines(bool enabled) {
        if(_puzzleView != null)
            _puzzleView.ToggleGridLines(enabled);
    }

    public void EnterPuzzle(Vector3 startPos, Vector3 buttonScale, LevelInfo levelInfo, float timeMult = 1f)
    {
        _levelInfo = levelInfo;
        
        _puzzleView.EnterPuzzle(startPos, buttonScale, timeMult);
        
        // The level's timer runs from entry until completion, return or loss of focus.
        _levelInfo.TimerStart();
    }

    /// <summary>
    /// The parameter shadows the field: the timer of the passed level info is stopped, then the
    /// field is cleared, and only when the view still exists.
    /// </summary>
    public void ReturnPuzzle(Vector3 destPos, Vector3 destScale, LevelInfo _levelInfo, float timeMult = 1f)
    {
        if (_puzzleView != null)
        {
            _puzzleView.ReturnPuzzle(destPos, destScale, _levelInfo, timeMult);
            
            _levelInfo.TimerStop();
            this._levelInfo = null;
        }
    }

    public void TogglePuzzle(bool visible)
    {
        if(_puzzleView != null)
            _puzzleView.TogglePuzzle(visible);
    }

    // Use this to build the visual representation of the puzzle from TileInfo[] - generate terrain
    private void SetPuzzle(LevelInfo levelInfo)
    {
        // View and edit controller are given the same model so edits and display stay in step.
        _puzzleView.SetPuzzle(_puzzle, false);
        _editController.SetPuzzle(_puzzle);
    }

    public List<TileInfo> GetTileInfoList()
    {
        return _puzzle.GetTileInfoList();
    }

    public List<TakenMove> GetTakenMoves()
    {
        return _puzzle.GetTakenMoves();
    }

    public string GetPaletteName()
    {
        return _paletteController.GetPaletteName();
    }

    public void SetActiveColor(int index)
    {
        _paletteController.SetActiveColourIndex(index);
    }

    public void ToggleEditMode(bool enabled)
    {
        // Controller and model are switched together so input handling and model rules agree; grid
        // lines show only while editing.
        _editController.EditMode = enabled;
        _puzzle.EditMode = enabled;
        
        ToggleGridLines(enabled);
    }

    public void ClearPuzzle()
    {
        _puzzleView.DestroyTiles();
    }

    private void DisableEditBG()
    {
        EditGridBG.gameObject.SetActive(false);
    }

    public void ToggleInputsBlocked(bool blocked)
    {
        if (_editController != null)
        {
            _editController.ToggleInputsBlocked(blocked);
            // The model's flag is set only when an edit controller exists.
            if (_puzzle != null)
                _puzzle.ViewInputsBlocked = blocked;
        }
    }

    public bool IsAnimatingIn()
    {
        return _puzzleView.IsAnimatingIn();
    }

    public void SetChangesSaved()
    {
        UnsavedChanges = false;
    }

    public void SetChangesMade()
    {
        UnsavedChanges = true;
    }

    // When playing a tutorial, this gets called to make the puzzle wrap at the end no matter what.
    public void WrapPuzzleOverride()
    {
        // Asks the model to send its completion event directly, without waiting for the puzzle to
        // be solved.
        _puzzle.SendPuzzleCompleteEvent();
    }

    public int GetTileCount()
    {
        return _puzzle.TileCount();
    }

    /// <summary>
    /// Sets the flag directly, bypassing the single-reset guard in ResetLevel.
    /// </summary>
    public void SetResetting(bool resetting)
    {
        _resetting = resetting;
    }

    private void Update()
    {
        // Advances the model with the frame's delta time; nothing runs until a model exists.
        if (_puzzle != null)
            _puzzle.UpdateModel(Time.deltaTime);
    }

    private void HandleEditMade()
    {
        SetChangesMade();

        if (EventEditMade != null)
            EventEditMade.Invoke();
    }

    private void HandleMoveCountUpdated(int moveCount)
    {
        // Local workshop levels count moves upward with no limit; others count down from the
        // target.
        bool unlimited = _levelInfo != null && _levelInfo.Type == LevelType.LocalWorkshop;
        // The first move marks the level as started for analytics.
        if (moveCount == 1)
            AbstractSingleton<AnalyticsManager>.Instance.LevelStarted(_levelInfo);

        if (EventMoveCountUpdated != null)
            EventMoveCountUpdated.Invoke(unlimited ? moveCount : _targetMoveCount - moveCount, true);

        // With target 5, the fifth move leaves 0 and triggers the limit; this needs an entered
        // level, since _levelInfo is null otherwise.
        if (!unlimited && _levelInfo != null && _levelInfo.Type != LevelType.LocalWorkshop && _targetMoveCount - moveCount <= 0)
        {
            _puzzle.MoveLimitReached();

            // The handle is stored so StopWaiting can cancel it on reset.
            _waitToShowEndMessageRoutine = StartCoroutine(WaitForWaveToShowEndMessage());
        }
    }

    private IEnumerator WaitForWaveToShowEndMessage()
    {
        // Waits one frame, then until the transition queue is empty, then 0.2 seconds more, so a
        // solving last move can finish first.
        yield return new WaitForEndOfFrame();

        //Wait for wave to sallow
        while (_puzzle.TransitionManager.ActiveQueue.Count > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForSeconds(0.2f);
        // Failure is reported only if the final move did not finish the puzzle; -10 is the signal
        // listeners receive.
        if (!_puzzle.Finished)
        {
            if (EventMoveCountUpdated != null)
                EventMoveCountUpdated.Invoke(-10, true);

            AbstractSingleton<AnalyticsManager>.Instance.LevelFailed(_levelInfo);
        }
    }

    public int GetTargetCount()
    {
        return _targetMoveCount;
    }

    public void CancelCompletion()
    {
        // Only stops the routine; WaitingToComplete stays true until a reset clears it.
        if (_waitingToCompleteRoutine != null)
            StopCoroutine(_waitingToCompleteRoutine);
    }

    private void HandlePuzzleComplete(int moveCount, float zoomTime, Vector3 localZoomPosition)
    {
        Debug.Log("Puzzle  c o m p l e t e d  in " + moveCount + " moves. The TARGET was " + _targetMoveCount);
        // The completion events are delayed, but the timer stops at once so the recorded time ends
        // at the solving move.
        _waitingToCompleteRoutine = StartCoroutine(CheckForOverlaysBeforeCompleting(moveCount, zoomTime, localZoomPosition));
        
        _levelInfo.TimerStop();
    }

    private IEnumerator CheckForOverlaysBeforeCompleting(int moveCount, float zoomTime, Vector3 localZoomPosition)
    {
        WaitingToComplete = true;
        // Polls each frame until InputManager allows game input.
        while (!AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.Game))
            yield return new WaitForEndOfFrame();

        // One more frame after input becomes allowed before sending the events.
        yield return new WaitForEndOfFrame();

        SendCompleteEvents(moveCount, zoomTime, localZoomPosition);

        _waitingToCompleteRoutine = null;
    }

    private void SendCompleteEvents(int moveCount, float zoomTime, Vector3 localZoomPosition)
    {
        // Local workshop and admin edit levels skip closing overlays and the wrap animation but
        // still raise the completion event.
        if (_levelInfo.Type != LevelType.LocalWorkshop && _levelInfo.Type != LevelType.AdminEdit)
        {
            SingletonPrefab<OverlayManager>.Instance.CloseDismissable();
            _puzzle.StartWrapAnimation();
        }

        if (EventPuzzleComplete != null)
            EventPuzzleComplete.Invoke(moveCount, zoomTime, localZoomPosition);

        WaitingToComplete = false;
    }

    // Remove this level director from the view and return the view to the pool.
    public void ClearPuzzleView()
    {
        // Safe to call repeatedly; later calls do nothing once the view is cleared.
        if (_puzzleView == null)
            return;

        // Return the view if the pool manager is not running to safely handle app exit. Otherwise we leak a tex/compute buffer.
        if (PoolManager.Exists)
            PoolManager.Instance.ReturnSharedPuzzleView(_puzzleView);

        // Unhooking and releasing happen even when the view could not be returned to the pool.
        _puzzleView.EventPuzzleCompleteLanded -= HandlePuzzleLandComplete;
        _puzzleView.Release();
        _puzzleView = null;
    }

    void OnDestroy()
    {
        // The view goes first; the palette controller released next came from that view.
        ClearPuzzleView();

        _paletteController.Release();

        // The handler is removed before Release so the edit controller cannot call back into this
        // destroyed object.
        if (_editController != null)
        {
            _editController.EventEditMade -= HandleEditMade;
            
            _editController.Release();
        }
        _paletteController = null;

        // The EventMoveOverLimitTaken handler attached in SetLevelInfo is removed here as well,
        // before the model is released.
        if (_puzzle != null) {
            _puzzle.EventMoveCountUpdated -= HandleMoveCountUpdated;
            _puzzle.EventPuzzleComplete -= HandlePuzzleComplete;
            _puzzle.EventShowEraseTutorial -= HandleShowEraseTutorial;
            _puzzle.EventRegionChanged -= HandleRegionChanged;
            _puzzle.EventMoveOverLimitTaken -= HandleMoveOverLimitTaken;
            
            _puzzle.Release();
        }
    }

    private void HandleShowEraseTutorial()
    {
        if (EventShowEraseTutorial != null)
            EventShowEraseTutorial.Invoke();
    }

    private void HandleMoveOverLimitTaken(int moves)
    {
        // Over-limit moves are not reported while a reset is in progress.
        if (_resetting)
            return;

        if (EventMoveOverLimitTaken != null)
            EventMoveOverLimitTaken.Invoke(moves, true);
    }

    public void DoLandScoreAnimation(float zoomTime, Vector3 localZoomPos, IScreenshotHoldable levelSelectButton, ScoreIcon levelScoreIcon, int badgeNumber, bool shouldLand)
    {
        _puzzleView.DoLandScoreAnimation(zoomTime, localZoomPos, levelSelectButton, levelScoreIcon, badgeNumber, shouldLand);
    }

    private void HandlePuzzleLandComplete()
    {
        if (EventPuzzleLanded != null)
            EventPuzzleLanded.Invoke();
    }

    private void HandleRegionChanged()
    {
        if (EventPuzzleChanged != null)
            EventPuzzleChanged.Invoke(_puzzle);
    }

    #region Mobile Events

    /// <summary>
    /// The timer pauses while the app is out of focus and resumes on return, but only while a level
    /// is entered.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if(_levelInfo != null)
        {
            if(hasFocus)
                _levelInfo.TimerStart();
            else
                _levelInfo.TimerStop();
        }
    }

    #endregion
}
