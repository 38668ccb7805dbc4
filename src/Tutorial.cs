/*
 * Runs a gated, one-at-a-time tutorial overlay and records which steps the player has seen. At
 * first use the seen list is rebuilt from SaveLoadManager section flags and level counts, and a
 * table of step definitions is built. ShowStep calls check prerequisites, can half-fade chosen
 * canvas groups and materials, then queue in ShowStepRoutine until no step is open. That routine
 * spawns a popup on the tutorial canvas and copies the step's input permissions into the public
 * flags. A step ends through CompleteStep or, for tap-anywhere steps, a press polled in Update.
 * StepComplete then saves the section, marks the step seen, closes the popup, restores faded
 * alphas and fires the caller's callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;

public class Tutorial : SingletonPrefab<Tutorial>
{
    /// <summary>
    /// True from the moment a popup is created until Reset. ShowStepRoutine and
    /// WaitForFadeOutBeforeStep wait on it, so only one step is open at a time.
    /// </summary>
    public bool ShowingStep;
    /// <summary>
    /// While a step is open, these two flags hold the step's AllowGameInput and AllowUIInput
    /// values. Reset sets both back to true.
    /// </summary>
    public bool GameInputAllowed;
    public bool UIInputAllowed;

    /// <summary>
    /// Prefab cloned for every shown step. It must carry a TutorialPopup component, because
    /// GetComponent on the clone is used without a null check.
    /// </summary>
    [SerializeField]
    GameObject _tutorialPopup;

    Canvas _canvas;
    Dictionary<TutorialStep, TutorialStepVO> _tutorialSteps;
    /// <summary>
    /// Holds the alpha each faded target had before FadeFadeAlphas ran. RevertFadeAlphas tweens
    /// each target back to it and then nulls the dictionary.
    /// </summary>
    Dictionary<CanvasGroup, float> _fadedCanvasOriginalValues;
    Dictionary<Material, float> _fadedMaterialsOriginalValues;
    /// <summary>
    /// In-memory record of seen steps that drives all gating. Only StepComplete writes to the save;
    /// the other seen/unseen helpers change just this list.
    /// </summary>
    List<TutorialStep> _stepsSeen;
    /// <summary>
    /// TutorialStep.None whenever no step is open, because Reset assigns None.
    /// </summary>
    TutorialStep _currentStep;
    TutorialPopup _openPopup;
    /// <summary>
    /// Set per shown step and invoked once by StepComplete. A later step replaces it.
    /// </summary>
    Action _activeStepCallback;
    /// <summary>
    /// Makes Update complete the current step on the next press or touch.
    /// </summary>
    bool _waitingForTapAnywhere;
    /// <summary>
    /// Raised while revert tweens run. Whichever revert tween completes first clears it through
    /// SetFadingFalse.
    /// </summary>
    bool _fadingOut;
    /// <summary>
    /// ShouldShowStep calls OnSingletonMade on every query, so this flag makes initialisation run
    /// only once.
    /// </summary>
    bool _initialised;
    Camera _tutorialCamera;

    /// <summary>
    /// Sets up the canvas and camera, loads the seen list and builds the step table. The tutorial
    /// camera stays disabled until a step is about to show.
    /// </summary>
    protected override void OnSingletonMade()
    {
        if (_initialised)
            return;
        _initialised = true;

        // The popup canvas is expected on the first child. Popups are parented under it.
        _canvas = transform.GetChild(0).GetComponent<Canvas>();
        _tutorialCamera = GetComponentInChildren<Camera>();
        _tutorialCamera.enabled = false;

        GetStepSaveData();
        IntialiseSteps();
    }

    public Camera GetCamera()
    {
        return _tutorialCamera;
    }

    /// <summary>
    /// Converts a puzzle-space point through screen space. The puzzle camera gives a screen point
    /// whose z is its distance from that camera. The tutorial camera then uses that same z as depth
    /// to return a world point. The puzzle camera is looked up with FindObjectOfType on every call.
    /// </summary>
    public Vector3 PuzzleWorldToTutorialWorld(Vector3 position)
    {
        Camera puzzleCam = FindObjectOfType<AllRendering>().PuzzleCamera;

        position = puzzleCam.WorldToScreenPoint(position);
        return _tutorialCamera.ScreenToWorldPoint(position);
    }

    public void ShowStep(TutorialStep step, Action callback = null)
    {
        if (!ShouldShowStep(step))
            return;

        // Uses the position from the step table. The Vector2 overload does no gating of its own,
        // but ShowStepRoutine checks again.
        ShowStep(step, _tutorialSteps[step].Position, false, callback);
    }

    public void ShowStep(TutorialStep step, List<CanvasGroup> halfFadeUp, List<CanvasGroup> halfFadeDown, List<Material> halfFadeDownMats = null, Action callback = null)
    {
        if (!ShouldShowStep(step))
            return;

        // Passes an arrow x of 0, which is ignored because worldX stays false.
        StartCoroutine(WaitForFadeOutBeforeStep(step, 0, halfFadeUp, halfFadeDown, halfFadeDownMats, callback));
    }

    public void ShowStep(TutorialStep step, float worldXArrowPos, List<CanvasGroup> halfFadeUp, List<CanvasGroup> halfFadeDown, List<Material> halfFadeDownMats = null, Action callback = null)
    {
        if (!ShouldShowStep(step))
            return;

        StartCoroutine(WaitForFadeOutBeforeStep(step, worldXArrowPos, halfFadeUp, halfFadeDown, halfFadeDownMats, callback, true));
    }

    public void ShowStep(TutorialStep step, float worldXArrowPos, Action callback = null)
    {
        if (!ShouldShowStep(step))
            return;

        // Takes the arrow x from the caller in world units and keeps the y from the step
        // definition.
        ShowStep(step, new Vector2(worldXArrowPos, _tutorialSteps[step].Position.y), true, callback);
    }

    /// <summary>
    /// Has no ShouldShowStep check of its own; callers that use it directly rely on
    /// ShowStepRoutine's checks.
    /// </summary>
    public void ShowStep(TutorialStep step, Vector2 position, bool worldX = false, Action callback = null)
    {
        StartCoroutine(ShowStepRoutine(step, position, worldX, callback));
    }

    IEnumerator WaitForFadeOutBeforeStep(TutorialStep step, float worldXArrowPos, List<CanvasGroup> halfFadeUp, List<CanvasGroup> halfFadeDown, List<Material> halfFadeDownMats = null, Action callback = null, bool worldX = false)
    {
        //Wait for tutorial Singleton to init
        if (_tutorialSteps == null)
            OnSingletonMade();

        // Waits for any open step to complete and for a running revert to finish, so the alphas
        // recorded next are restored values rather than mid-tween ones.
        while (_fadingOut || ShowingStep)
            yield return new WaitForEndOfFrame();

        // Checked again because the step may have been completed and marked seen while this
        // routine waited.
        if (!ShouldShowStep(step))
            yield break;

        // Fades are applied before the step is queued, so they start even if ShowStepRoutine then
        // waits for another step. This call replaces any recorded originals.
        FadeFadeAlphas(halfFadeUp, halfFadeDown, halfFadeDownMats);

        if (worldX)
            ShowStep(step, new Vector2(worldXArrowPos, _tutorialSteps[step].Position.y), true, callback);
        else
            ShowStep(step, _tutorialSteps[step].Position, false, callback);
    }

    /// <summary>
    /// Shows a step once any open step has closed. The camera is enabled before the wait so it is
    /// already on when the popup appears.
    /// </summary>
    IEnumerator ShowStepRoutine(TutorialStep step, Vector2 position, bool worldX = false, Action callback = null)
    {
        if (!ShouldShowStep(step))
            yield break;

        _tutorialCamera.enabled = true;

        while (ShowingStep)
            yield return new WaitForEndOfFrame();

        // Second check after queueing. Example: two calls for FillArea both pass the first check.
        // The first shows the step, and the second waits. Once the first completes, FillArea is
        // seen, so the second stops here.
        if (!ShouldShowStep(step))
            yield break;

        TutorialStepVO stepInfo = _tutorialSteps[step];
        // All step state is set before the popup is created, so ShowingStep is already true for
        // any other routine that resumes this frame.
        _activeStepCallback = callback;
        _currentStep = step;
        ShowingStep = true;
        GameInputAllowed = stepInfo.AllowGameInput;
        UIInputAllowed = stepInfo.AllowUIInput;
        _waitingForTapAnywhere = stepInfo.TapAnywhereToComplete;

        GameObject popupObject = Instantiate(_tutorialPopup) as GameObject;
        popupObject.transform.SetParent(_canvas.transform);
        // Scale and position are reset after parenting so the popup sits at the canvas centre at
        // unit scale, whatever transform the prefab had.
        popupObject.transform.localScale = Vector3.one;
        popupObject.transform.localPosition = Vector3.zero;
        _openPopup = popupObject.GetComponent<TutorialPopup>();

        // With worldX, position.x is a world x and the float overload of Populate is used.
        // Otherwise the table position is passed as a Vector2.
        if (worldX)
            _openPopup.Populate(stepInfo, position.x, position.y);
        else
            _openPopup.Populate(stepInfo, position);
    }

    /// <summary>
    /// Ignores completions for any step other than the one showing, so a late call for an earlier
    /// step does nothing.
    /// </summary>
    public void CompleteStep(TutorialStep step)
    {
        if (step == _currentStep)
            StepComplete();
    }

    public void RefreshTutorial()
    {
        // When neither fill step has been seen and the list exists, ColourSelect is cleared too,
        // so the story tutorial restarts from its first step. Reset then closes any open popup.
        if (!HasSeenStep(TutorialStep.FillArea) && !HasSeenStep(TutorialStep.FillAreaLower) && _stepsSeen != null)
            ResetStoryTutorial();
        
        Reset();
    }

    /// <summary>
    /// Returns whether a step is due. Admin users never get steps. Most steps require an earlier
    /// step to be seen and this step to be unseen.
    /// </summary>
    public bool ShouldShowStep(TutorialStep step)
    {
        OnSingletonMade();

        if (AdminSettings.GetIsAdmin())
            return false;

        switch (step)
        {
            case TutorialStep.FillArea:
                return HasSeenStep(TutorialStep.ColourSelect) && !HasSeenStep(step);
            case TutorialStep.FillAreaLower:
                return HasSeenStep(TutorialStep.ColourSelect) && !HasSeenStep(step);
            case TutorialStep.CompleteMoves:
                return HasSeenStep(TutorialStep.ColourSelect) && (HasSeenStep(TutorialStep.FillArea) || HasSeenStep(TutorialStep.FillAreaLower)) && !HasSeenStep(step);
            case TutorialStep.WorkshopColourIn:
                return HasSeenStep(TutorialStep.WorkshopColourSelect) && !HasSeenStep(step);
            case TutorialStep.PaletteOpenPuzzle:
                // Also requires at least 4 story pages complete, read live from SaveLoadManager.
                return SaveLoadManager.Instance.GetPagesComplete(LevelType.Story) >= 4 && HasSeenStep (TutorialStep.WorkshopColourIn) && !HasSeenStep (step);
            case TutorialStep.OpenPalettes:
                return HasSeenStep(TutorialStep.PaletteOpenPuzzle) && !HasSeenStep(step);
            case TutorialStep.SelectPalette:
                return HasSeenStep(TutorialStep.PaletteOpenPuzzle) && !HasSeenStep(TutorialStep.SelectPalette);
            // This case returns true even after the step has been seen or pre-marked by
            // GetStepSaveData.
            case TutorialStep.SwitchColoursOptional:
                return true;
            case TutorialStep.SpecialPalette:
                return HasSeenStep(TutorialStep.SelectPalette) && !HasSeenStep(step);
            // Steps without a prerequisite, such as ColourSelect or Username, show until they are
            // seen.
            default:
                return !HasSeenStep(step);
        }
    }

    /// <summary>
    /// Changes only the in-memory list. The saved section flag is untouched, so the step counts as
    /// seen again the next time GetStepSaveData runs.
    /// </summary>
    public void SetStepUnseen(TutorialStep step)
    {
        if (HasSeenStep(step))
            _stepsSeen.Remove(step);
    }

    /// <summary>
    /// Skips steps already in the list, so the list never holds duplicates.
    /// </summary>
    void SetStepSeen(TutorialStep step)
    {
        if (!_stepsSeen.Contains(step))
            _stepsSeen.Add(step);
    }

    /// <summary>
    /// Marks the first story steps seen in memory only. Nothing is written to SaveLoadManager.
    /// </summary>
    public void SetStoryTutorialComplete()
    {
        SetStepSeen(TutorialStep.ColourSelect);
        SetStepSeen(TutorialStep.FillArea);
        SetStepSeen(TutorialStep.FillAreaLower);
    }

    public void SetStory2TutorialComplete()
    {
        SetStepSeen(TutorialStep.CompleteMoves);
    }

    public void ResetStoryTutorial()
    {
        SetStepUnseen(TutorialStep.ColourSelect);
        SetStepUnseen(TutorialStep.FillArea);
        SetStepUnseen(TutorialStep.FillAreaLower);
    }

    public bool StepShowing(TutorialStep step)
    {
        // Returns true for TutorialStep.None when nothing is open.
        return _currentStep == step;
    }

    public bool HasSeenStep(TutorialStep step)
    {
        // Returns false before the list is built, so queries made before initialisation treat
        // every step as unseen.
        return _stepsSeen == null ? false : _stepsSeen.Contains(step);
    }

    /// <summary>
    /// Saves progress by section. Only the listed steps write a flag. Earlier steps in a section,
    /// such as ColourSelect, are restored from their section's flag by GetStepSaveData.
    /// </summary>
    void StepComplete()
    {
        if (_currentStep == TutorialStep.FillArea || _currentStep == TutorialStep.FillAreaLower)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.Story);
        else if (_currentStep == TutorialStep.CompleteMoves)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.Story2);
        else if (_currentStep == TutorialStep.WorkshopColourIn)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.Workshop);
        else if (_currentStep == TutorialStep.WorkshopPublish)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.Publish);
        else if (_currentStep == TutorialStep.SelectPalette)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.Palette);
        else if (_currentStep == TutorialStep.Favourite)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.Favourite);
        else if (_currentStep == TutorialStep.SpecialPalette)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.SpecialPalette);
        else if (_currentStep == TutorialStep.Username)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.Username);
        else if (_currentStep == TutorialStep.FollowPlayer)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.FollowPlayer);
        else if (_currentStep == TutorialStep.NewMode)
            SaveLoadManager.Instance.SetTutorialSectionSeen(TutorialSection.NewMode);

        // Must run before Reset, because Reset sets _currentStep to None.
        SetStepSeen(_currentStep);
        Reset();

        // The callback is cleared before it runs. A callback that opens the next step runs
        // ShowStepRoutine at once, since ShowingStep is now false, and stores a new callback.
        // Clearing afterwards would wipe that new callback.
        if (_activeStepCallback != null)
        {
            Action callback = _activeStepCallback;
            _activeStepCallback = null;
            callback.Invoke();
        }
    }

    /// <summary>
    /// Closes any popup and returns every flag to its idle state. The camera is switched off later,
    /// in OnStepClosed, only if no new step has started by then.
    /// </summary>
    void Reset()
    {
        if (_openPopup != null)
            _openPopup.Close(OnStepClosed);

        ShowingStep = false;
        GameInputAllowed = true;
        UIInputAllowed = true;
        _openPopup = null;
        _waitingForTapAnywhere = false;
        _currentStep = TutorialStep.None;

        RevertFadeAlphas();
    }

    void OnStepClosed()
    {
        // Leaves the camera on when a step queued by a callback is already showing.
        if (!ShowingStep)
            _tutorialCamera.enabled = false;
    }

    /// <summary>
    /// Records the current alpha of every target and tweens each one to 0.5 over 0.5 s. Both canvas
    /// lists get the same treatment. Dictionary.Add throws if a target appears twice, for example
    /// the same CanvasGroup in both lists.
    /// </summary>
    void FadeFadeAlphas(List<CanvasGroup> halfFadeUp, List<CanvasGroup> halfFadeDown, List<Material> halfFadeDownMats = null)
    {
        _fadedCanvasOriginalValues = new Dictionary<CanvasGroup, float>();
        _fadedMaterialsOriginalValues = new Dictionary<Material, float>();

        if (halfFadeUp != null)
        {
            for (int i = 0; i < halfFadeUp.Count; i++)
            {
                _fadedCanvasOriginalValues.Add(halfFadeUp[i], halfFadeUp[i].alpha);
                // Running tweens are killed first, so the recorded alpha is the value on screen
                // and not one still changing.
                halfFadeUp[i].DOKill();
                halfFadeUp[i].DOFade(0.5f, 0.5f);
            }
        }

        if (halfFadeDown != null)
        {
            for (int i = 0; i < halfFadeDown.Count; i++)
            {
                _fadedCanvasOriginalValues.Add(halfFadeDown[i], halfFadeDown[i].alpha);
                halfFadeDown[i].DOKill();
                halfFadeDown[i].DOFade(0.5f, 0.5f);
            }
        }

        if (halfFadeDownMats != null)
        {
            for (int i = 0; i < halfFadeDownMats.Count; i++)
            {
                // Materials are restored through the alpha of their color.
                _fadedMaterialsOriginalValues.Add(halfFadeDownMats[i], halfFadeDownMats[i].color.a);
                halfFadeDownMats[i].DOKill();
                halfFadeDownMats[i].DOFade(0.5f, 0.5f);
            }
        }
    }

    void RevertFadeAlphas()
    {
        // Raised only when something was actually faded, because only those tweens can clear it
        // again.
        if ((_fadedCanvasOriginalValues != null && _fadedCanvasOriginalValues.Count > 0) || (_fadedMaterialsOriginalValues != null && _fadedMaterialsOriginalValues.Count > 0))
            _fadingOut = true;

        if (_fadedCanvasOriginalValues != null)
        {
            foreach (var fadedCanvas in _fadedCanvasOriginalValues)
            {
                fadedCanvas.Key.DOKill();
                // Each target returns to its recorded alpha over 0.2 s. Killing first stops a
                // fade-down still in progress from fighting the revert.
                fadedCanvas.Key.DOFade(fadedCanvas.Value, 0.2f).OnComplete(SetFadingFalse);
            }

            _fadedCanvasOriginalValues.Clear();
            // Nulled so a later Reset with no new fades restores nothing twice.
            _fadedCanvasOriginalValues = null;
        }

        if (_fadedMaterialsOriginalValues != null)
        {
            foreach (var fadedMat in _fadedMaterialsOriginalValues)
            {
                fadedMat.Key.DOKill();
                fadedMat.Key.DOFade(fadedMat.Value, 0.2f).OnComplete(SetFadingFalse);
            }

            _fadedMaterialsOriginalValues.Clear();
            _fadedMaterialsOriginalValues = null;
        }
    }

    void SetFadingFalse()
    {
        _fadingOut = false;
    }

    void Update()
    {
        // Polled every frame because tap-anywhere completion has no event source.
        CheckForTapAnywhere();
    }

    void CheckForTapAnywhere()
    {
        if (_waitingForTapAnywhere)
        {
            // On mobile, a touch that begins in a frame completes the step; elsewhere only a fresh
            // left-button press does.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                // On mobile only the first touch is checked, and only in the frame its phase is
                // Began.
                if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
                    StepComplete();
            }
            else if (Input.GetMouseButtonDown(0))
            {
                StepComplete();
            }
        }
    }

    /// <summary>
    /// Builds the seen list from saved section flags. Each flag stands for every step in its
    /// section. Level counts also mark steps seen: with 2 story levels complete CompleteMoves
    /// counts as seen even without the Story2 flag, and with 4 or more SwitchColoursOptional is
    /// added.
    /// </summary>
    void GetStepSaveData()
    {
        _stepsSeen = new List<TutorialStep>();

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.Story))
            _stepsSeen.AddMany(TutorialStep.ColourSelect, TutorialStep.FillArea, TutorialStep.FillAreaLower);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.Story2) || SaveLoadManager.Instance.GetLevelsComplete(LevelType.Story) > 1)
            _stepsSeen.Add(TutorialStep.CompleteMoves);

        if (SaveLoadManager.Instance.GetLevelsComplete(LevelType.Story) > 3)
            _stepsSeen.Add(TutorialStep.SwitchColoursOptional);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.Workshop))
            _stepsSeen.AddMany(TutorialStep.WorkshopOpenPuzzle, TutorialStep.WorkshopColourSelect, TutorialStep.WorkshopColourIn, TutorialStep.WorkshopExit);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.Publish))
            _stepsSeen.Add(TutorialStep.WorkshopPublish);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.Palette))
            _stepsSeen.AddMany(TutorialStep.PaletteOpenPuzzle, TutorialStep.OpenPalettes, TutorialStep.SelectPalette);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.Favourite))
            _stepsSeen.Add(TutorialStep.Favourite);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.SpecialPalette))
            _stepsSeen.Add(TutorialStep.SpecialPalette);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.Username))
            _stepsSeen.Add(TutorialStep.Username);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.FollowPlayer))
            _stepsSeen.Add(TutorialStep.FollowPlayer);

        if (SaveLoadManager.Instance.TutorialSectionSeen(TutorialSection.NewMode))
            _stepsSeen.Add(TutorialStep.NewMode);
    }

    /// <summary>
    /// Null-safe removal from the in-memory list only.
    /// </summary>
    void RemoveSeenStep(TutorialStep step)
    {
        if (_stepsSeen != null && _stepsSeen.Contains(step))
            _stepsSeen.Remove(step);
    }

    /// <summary>
    /// Returns 0 before either fill step is seen and 1 after a fill step but before CompleteMoves.
    /// Otherwise it returns -1.
    /// </summary>
    public int TutorialStage()
    {
        if (!HasSeenStep(TutorialStep.FillArea) && !HasSeenStep(TutorialStep.FillAreaLower))
            return 0;
        if (!HasSeenStep(TutorialStep.CompleteMoves))
            return 1;

        return -1;
    }

    /// <summary>
    /// Builds the definitions once. Position and direction helpers are evaluated here, so the
    /// IsIphoneX and Wide results at startup fix every step's layout for the session.
    /// </summary>
    void IntialiseSteps()
    {
        if (_tutorialSteps != null)
            return;

        _tutorialSteps = new Dictionary<TutorialStep, TutorialStepVO>();

        _tutorialSteps.Add(TutorialStep.ColourSelect, new TutorialStepVO(ColourTutorialPos(), "_TUT_FIRST_CHOOSE", Wide(Direction.Down), false, true, false, 0));

        // The two fill steps share a position, text key and direction, and differ only in their
        // enum value.
        _tutorialSteps.Add(TutorialStep.FillArea, new TutorialStepVO(FillAreaLowerPos(), "_TUT_FIRST_TAPCHANGE", VertDir(), true, false, false, 1));
        _tutorialSteps.Add(TutorialStep.FillAreaLower, new TutorialStepVO(FillAreaLowerPos(), "_TUT_FIRST_TAPCHANGE", VertDir(), true, false, false, 1));

        _tutorialSteps.Add(TutorialStep.CompleteMoves, new TutorialStepVO(CompleteTutorialPos(), "_TUT_FIRST_FILL", Wide(Direction.Down), true, true, true, 2));
        _tutorialSteps.Add(TutorialStep.SwitchColoursOptional, new TutorialStepVO(OptionalColorTutorialPos(), "_TUT_SWITCH_OPTIONAL", Wide(Direction.Down), true, true, true, 3));

        _tutorialSteps.Add(TutorialStep.WorkshopColourSelect, new TutorialStepVO(ColourTutorialPos(), "_TUT_EDIT_CHOOSE", Wide(Direction.Down), false, true, false, 1));
        _tutorialSteps.Add(TutorialStep.WorkshopColourIn, new TutorialStepVO(new Vector3(0, 0, 0), "_TUT_EDIT_DRAW", Direction.Up, true, false, false, 2));
        _tutorialSteps.Add(TutorialStep.WorkshopOpenPuzzle, new TutorialStepVO(new Vector3(0, 55f, 0), "_TUT_EDIT_STARTED", Direction.Up, false, true, true, 0));
        _tutorialSteps.Add(TutorialStep.WorkshopPublish, new TutorialStepVO(new Vector3(0, -630f, 0), "_TUT_EDIT_PUBLISH", Direction.Up, false, true, true, 3));
        _tutorialSteps.Add(TutorialStep.WorkshopExit, new TutorialStepVO(WorkshopExitPos(), "_TUT_EDIT_DONEEDIT", Wide(Direction.Down), false, true, true, -1));

        _tutorialSteps.Add(TutorialStep.PaletteOpenPuzzle, new TutorialStepVO(new Vector3(0, 55f, 0), "_TUT_EDIT_CREATEBLANK", Direction.Up, false, true, true, 0));
        _tutorialSteps.Add(TutorialStep.OpenPalettes, new TutorialStepVO(OpenPalettePos(), "_TUT_EDIT_VIEWPAL", Wide(Direction.Down), false, true, true, 1));
        _tutorialSteps.Add(TutorialStep.SelectPalette, new TutorialStepVO(new Vector3(0, -430f, 0), "_TUT_EDIT_CHOOSEPAL", Direction.Down, false, true, true, 2));
        _tutorialSteps.Add(TutorialStep.Favourite, new TutorialStepVO(FavouriteTutorialPos(), "_TUT_FAV_PUZZLE", Direction.Up, true, true, true, -1));
        _tutorialSteps.Add(TutorialStep.SpecialPalette, new TutorialStepVO(new Vector3(-329f, 304.8f, 0f), "_TUT_SPECIAL_PALETTE", Direction.Left, true, true, true, -1));

        _tutorialSteps.Add(TutorialStep.Username, new TutorialStepVO(new Vector3(0, 637f, 0), "_TUT_MADE_NAME", Direction.Up, true, true, true, -1));

        _tutorialSteps.Add(TutorialStep.FollowPlayer, new TutorialStepVO(FollowTutorialPos(), "_TUT_FOLLOW", Direction.Up, true, true, true, -1));

        _tutorialSteps.Add(TutorialStep.NewMode, new TutorialStepVO(new Vector3(0, -753f, 0), "_TUT_NEW_MODE", Direction.Down, true, true, true, -1));
    }

    Vector3 PanelTutorialPos()
    {
        // Layout checks are applied in order: the IsIphoneX result wins over Wide. On an iPhone X,
        // y is -681 even in a wide layout.
        return new Vector3(PuzzleLayout.Wide() ? -681.6f : 0, LayoutHelper.IsIphoneX() ? -681 : PuzzleLayout.Wide() ? 0f : -760f, 0);
    }

    Vector3 ColourTutorialPos()
    {
        // Example: in a wide layout on a device that is not an iPhone X, y is 409.4. On a narrow
        // layout y is -760.
        return new Vector3(PuzzleLayout.ARROW_TO_UI_POSITION_X, LayoutHelper.IsIphoneX() ? -681 : PuzzleLayout.Wide() ? 409.4f : -760f, 0);
    }

    Vector3 OptionalColorTutorialPos()
    {
        return new Vector3(PuzzleLayout.ARROW_TO_UI_POSITION_X, LayoutHelper.IsIphoneX() ? -681 : PuzzleLayout.Wide() ? 409.52f : -760f, 0);
    }

    Vector3 CompleteTutorialPos()
    {
        return new Vector3(PuzzleLayout.ARROW_TO_UI_POSITION_X, LayoutHelper.IsIphoneX() ? -883.8f : PuzzleLayout.Wide() ? -709f : -760f, 0);
    }

    Vector3 SpecialTabTutorialPos()
    {
        return new Vector3(PuzzleLayout.ARROW_TO_UI_POSITION_X, LayoutHelper.IsIphoneX() ? -681 : PuzzleLayout.Wide() ? -709 : -760f, 0);
    }

    Vector3 FillAreaLowerPos()
    {
        // The y here depends only on Wide; there is no IsIphoneX case.
        return new Vector3(0, PuzzleLayout.Wide() ? 385.7f : -194f, 0);
    }

    Vector3 OpenPalettePos()
    {
        return new Vector3(PuzzleLayout.ARROW_TO_UI_POSITION_X, LayoutHelper.IsIphoneX() ? -681 : PuzzleLayout.Wide() ? -877.7f : -760f, 0);
    }

    Vector3 WorkshopExitPos()
    {
        return new Vector3(PuzzleLayout.ARROW_TO_UI_POSITION_X, LayoutHelper.IsIphoneX() ? -681 : PuzzleLayout.Wide() ? -877.9f : -760f, 0);
    }

    Vector3 FavouriteTutorialPos()
    {
        // Only x changes with the device; y is fixed at -171.
        return new Vector3(LayoutHelper.IsIphoneX() ? -207 : -179, -171, 0);
    }

    Vector3 FollowTutorialPos()
    {
        return new Vector3(0, LayoutHelper.IsIphoneX() ? 945 : 805f, 0);
    }

    Direction Wide(Direction direction)
    {
        // In a wide layout the arrow always points Left, whatever direction is passed in.
        return PuzzleLayout.Wide() ? Direction.Left : direction;
    }

    Direction VertDir()
    {
        // Points Up in a wide layout and Down otherwise.
        return PuzzleLayout.Wide() ? Direction.Up : Direction.Down;
    }

    string Loc(string key)
    {
        // Looks the key up through I2's ScriptLocalization.
        return ScriptLocalization.Get(key);
    }
}
