/*
 * Runs the screen a puzzle level is played or edited on. It animates the level in and out, tracks
 * the move counter, offers hints and reward-video prompts, switches between play, proof, AR and
 * the workshop editing modes, and scores a finished puzzle. LoadLevel only starts from Disabled.
 * It stores the level and callbacks, calls SetMode and starts LoadLevelRoutine, which moves State
 * from MovingIn to Playing. UnloadLevel, or the completion path through DoLandScoreAnimation,
 * brings State back to Disabled. Button presses reach ButtonPressed, and director,
 * colour-selection and tutorial events reach the handlers wired in OnEnable. All of them share
 * _playMode, _levelInfo, its editing and testing copies, and the reset counters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using KamiSolver;
using KamiModel;
using UnityEngine.UI;

namespace LandeTor
{
	public class LevelScreen : MonoBehaviour
	{
		public delegate void NavigationEvent();
		public delegate void NavigationPageEvent(int storyPage);
		public delegate void NavigationBackEvent(bool deleted);

		public event NavigationEvent EventPublishComplete;
		public event NavigationEvent EventStickerLanded;
		public event NavigationPageEvent EventNewPackCompleted;
		public event NavigationBackEvent EventBackButtonPressed;

		/// <summary>
		/// The usual cycle is Disabled, MovingIn, Playing, then either MovingOut or
		/// CompleteWrapping, and back to Disabled. Loading, unloading, completion and GoBack each
		/// check this value before they act.
		/// </summary>
		public enum LevelScreenState
		{
			Disabled,
			MovingIn,
			Playing,
			CompleteWrapping,
			MovingOut
		}

		public LevelScreenState State {get; private set;}

		/// <summary>
		/// Chosen again on every LoadLevel from the AB-data min and max. Unity's integer
		/// Random.Range excludes the max, so min 3 and max 6 give 3, 4 or 5. ShouldShowAdHintPopup
		/// compares _totalResets against this value.
		/// </summary>
		private int _hintsAdChosenResets = 5;

		/// <summary>
		/// Alpha of the test-mode label while testing is unavailable. PunchMoveCount also passes it
		/// as the punch duration.
		/// </summary>
		private const float DISABLED_ALPHA = 0.3f;
		/// <summary>
		/// Total seconds the reset count-up and count-down tweens take, split evenly over their
		/// steps.
		/// </summary>
		private const float RESET_NUMBER_SPEED = 0.4f;

		public Camera UICamera;

		[SerializeField]
		private GameObject _colourButtonsPanel;
		[SerializeField]
		private GameObject _colourSlotHolders;
		[SerializeField]
		private GameObject _toolButtonsPanel;
		[SerializeField]
		private GameObject _background;
		[SerializeField]
		private Material _puzzleFadeOutMat;


		[SerializeField]
		private Transform _UIPanel;
		[SerializeField]
		private Transform _buttonsPanel;

		[SerializeField]
		private Sprite _cogSprite;
		[SerializeField]
		private Sprite _resetSprite;
		[SerializeField]
		private Sprite _doneSprite;
		[SerializeField]
		private Sprite _homeSprite;
		[SerializeField]
		private LevelScreenButtonManager _layoutItems;

		[SerializeField]
		private LevelDirector _director;
		[SerializeField]
		private ColorSelection _colorSelection;
		[SerializeField]
		private ExtraColorSelection _extraPalettes;

		[SerializeField]
		private Transform _topBar;
		[SerializeField]
		private Transform _bottomBar;
		[SerializeField]
		private MeshRenderer _bottomFadeBar;
		[SerializeField]
		private Image _topFadeBar;

		[SerializeField]
		private SpriteRenderer _testDoneIcon;
		[SerializeField]
		private GameObject[] _testOwnDoneButtons;

		[SerializeField]
		private GameObject _iPhoneXMovesButtonLine;
		[SerializeField]
		private GameObject _iPhoneXResetButtonLine;
		[SerializeField]
		private Transform _iPhoneXResetButtonIcon;
		/// <summary>
		/// Only wired in OnEnable when hints are disabled and LayoutHelper.IsIphoneX() is true.
		/// SetPanelLayout shows it only in that Play layout.
		/// </summary>
		[SerializeField]
		private LevelBuilderButton _resetButton2;//iphoneX own reset!

		[SerializeField]
		private bool _isARMode;

		private HintManager _hintManager;
		private LevelInfo _levelInfo;
		/// <summary>
		/// Snapshot of the director's current tiles and palette, taken each time EditTest is
		/// entered. SetLevel feeds it to the director, so testing never changes the edited level.
		/// </summary>
		private LevelInfo _testingLevelInfo;
		/// <summary>
		/// Workshop clone of _levelInfo, made on entering EditPainting. SetLevel loads it while
		/// painting, and EventPaletteSelected writes palette changes into it.
		/// </summary>
		private LevelInfo _editingLevelInfo;
		private Transform _currentTextTransform;

		private LevelPlayMode _playMode;

		private System.Action _loadingCallback;
		private System.Action _transitionCallbackUp;
		private System.Action<bool> _transitionCallbackDown;

		private Coroutine _delayReturnFromPalette;
		private Coroutine _adRequestCoroutine;

		private LevelScreenTutorial _tutorial;

		/// <summary>
		/// Resets since the last hint prompt. The Tips button, the mini prompt and the ad popup
		/// routine set it back to 0.
		/// </summary>
		private int _numResets;
		/// <summary>
		/// Resets since load or since the Tips button. Once it reaches _hintsAdChosenResets, a
		/// reward-video offer becomes possible.
		/// </summary>
		private int _totalResets;
		private int _levelIndex = 0;

		/// <summary>
		/// Seconds without a primary press while Update's prompt conditions hold. The hint mini
		/// prompt appears when it passes the configured limit.
		/// </summary>
		private float _inactiveTimer = 0f;

		/// <summary>
		/// True while the extra-palette picker is open. HandleChangePaletteSelected flips it, and
		/// several handlers ignore input or close the picker while it is set.
		/// </summary>
		private bool _paletteSelectMode;
		private bool _inputsBlocked = false;
		/// <summary>
		/// Set inside the upload callback and consumed by the next Update, which raises
		/// EventPublishComplete once and clears it.
		/// </summary>
		private bool _publishComplete = false;
		private bool _testModeDisabled;
		/// <summary>
		/// Remembered from OnPuzzleComplete so HandlePuzzleLanded can announce a newly completed
		/// story pack after the sticker lands.
		/// </summary>
		private bool _storyPageNewlyComplete;
		/// <summary>
		/// Limits the reset-suggesting mini prompt to once. ResetLevel and GoBack clear it.
		/// </summary>
		private bool _triggeredReset = false;
		private bool _replayingTutorial = false;
		/// <summary>
		/// Captured at load, before SaveLevelWhenEditing sets BlankLevel to false. It is passed as
		/// !_wasBlankLevel when a workshop level is saved.
		/// </summary>
		private bool _wasBlankLevel = false;
		/// <summary>
		/// Stops the inactivity prompt from repeating within one level. Tips sets it, and unloading
		/// clears it.
		/// </summary>
		private bool _seenHintPrompt = false;

		private IScreenshotHoldable _levelSelectButton;
		private ScoreIcon _levelScoreIcon;

		private SolverASync _CurrentSolver;

		/// <summary>
		/// Either the standard or the IsIphoneX item set, chosen once in Awake. Every panel and
		/// button lookup goes through it.
		/// </summary>
		private LevelScreenItems _items;

		private void Awake()
		{
			// The chosen set's panel is switched on, and the other set's panel is left as the
			// scene has it.
			_items = LayoutHelper.IsIphoneX() ? _layoutItems.IphoneX : _layoutItems.Standard;
			_items._panel.gameObject.SetActive(true);

			// With hints off, "TipsButton" is also taken out of _playItems, so that
			// ToggleAllGroup(_playItems, true) in SetPanelLayout cannot turn it back on. If
			// several items share that name, only the last one found is removed.
			if (!MainConfig.HINTS_ENABLED)
			{
				_items._tipsButton.gameObject.SetActive(false);
				_items._hintsButtonPlayMode.gameObject.SetActive(false);
				var playItemsList = _items._playItems.ToList();
				GameObject itemToRemove = null;
				for (int i = 0; i < playItemsList.Count; i++)
				{
					if (playItemsList[i].name == "TipsButton")
						itemToRemove = playItemsList[i];
				}
				if (itemToRemove != null)
				{
					playItemsList.Remove(itemToRemove);		
					_items._playItems = playItemsList.ToArray();
				}	
			}

			// Built with whatever _playMode holds before any SetMode call. Each later SetMode
			// forwards the real mode through _tutorial.SetMode.
			_tutorial = new LevelScreenTutorial(
				_playMode,
				_director,
				_items._editButtonsCanvas,
				_items._modeButtonCanvas,
				_items._playButtonsCanvas,
				_colorSelection,
				_items._movesButtonPlayMode,
				_items._homeButton,
				_items._paletteButton
				);

			PuzzleView puzzleView = PoolManager.Instance.GetSharedPuzzleView();
			if (puzzleView != null)
			{
				puzzleView.SetUICamera(UICamera);
				puzzleView.SetARMode(_isARMode);
			}
			
			// Starts with the UI panel moved out over zero seconds, so the screen begins hidden
			// until a load slides it in.
			PuzzleLayout.Init(puzzleView.GetPuzzleParent(), _buttonsPanel);
			PuzzleLayout.MoveUIPanelOut(_UIPanel, 0f);
			
			// Stays Disabled with inputs blocked until LoadLevelRoutine finishes and opens them.
			State = LevelScreenState.Disabled;
			ToggleInputsBlocked(true);

			_hintManager = gameObject.GetComponent<HintManager>();
			_currentTextTransform = _items._currentMoveCountText.transform.parent;
			// With _levelInfo still null, the story-tutorial branch in SetCurrentMoveCount is
			// skipped. The count is drawn as 0 without a punch.
			SetCurrentMoveCount(0, false);
			if(_director != null)
			{
				_director.TogglePuzzle(false);
				_director.ToggleInputsBlocked(true);
			}
			
			// An AR screen switches to AR straight away and shows its panel at once. SetMode skips
			// SetLevel here because _levelInfo is still null.
			if (_isARMode)
			{
				SetMode(LevelPlayMode.AR);

				PuzzleLayout.MoveUIPanelIn(_UIPanel, 0f);
			}
		}

		public bool DirectorAnimatingIn()
		{
			// Reports true when no director is assigned.
			if (_director == null)
				return true;
			
			return _director.IsAnimatingIn();
		}

		private void Update()
		{
			// Raises the publish event from Update, one frame after the upload callback sets the
			// flag.
			if (_publishComplete)
			{
				_publishComplete = false;
				if (EventPublishComplete != null) EventPublishComplete();
			}

			// Idle time only counts while Playing in Play mode, before any prompt has been seen
			// this level, and while game input is allowed.
			if (State == LevelScreenState.Playing && !_seenHintPrompt && _playMode == LevelPlayMode.Play &&
			    InputManager.Instance.InputAllowed(InputType.Game))
			{
				_inactiveTimer += Time.deltaTime;
				float timeBeforePrompt = MainConfig.INACTIVE_TIME_BEFORE_HINTS_PROMPT;
				// After the player's first hint purchase the wait doubles, so a 30-second limit
				// becomes 60.
				if (SaveLoadManager.Instance.AnaGetHintFirstBuy())
				{
					timeBeforePrompt *= 2;
				}
				if (_inactiveTimer > timeBeforePrompt)
				{
					ShowMiniPrompt(false);
					_seenHintPrompt = true;
				}
			}
			// Any primary press starts the idle count again, so the prompt needs an unbroken idle
			// stretch.
			if (Input.GetMouseButtonDown(0))
			{
				_inactiveTimer = 0;
			}
			
			if (_tutorial != null)
			{
				_tutorial.Update();
			}
		}

		/// <summary>
		/// Everything before the first yield runs synchronously inside LoadLevel's StartCoroutine
		/// call. The rest spreads over about 1.3 seconds: puzzle entry, 0.6 s, the panel slides in,
		/// 0.7 s, then inputs open.
		/// </summary>
		private IEnumerator LoadLevelRoutine(Vector3 buttonPos, Vector3 buttonScale, int levelIndex = -1)
		{
			if (_isARMode)
			{
				yield return LoadLevelRoutineAR();
				yield break;
			}
			
			
			Tutorial.Instance.RefreshTutorial();
			_tutorial.Refresh(levelIndex);

			// A newly loaded level starts with no resets counted toward hint or ad prompts.
			_numResets = 0;
			_totalResets = 0;
			_levelIndex = levelIndex;
			
			
			
			_director.ToggleInputsBlocked(true);
			// Test mode is greyed out and ignored while the grid has no tiles.
			ToggleTestModeEnabled(_director.GetTileCount() != 0);
			
			yield return new WaitForEndOfFrame();
			
			// The hint manager is wired after the frame ends, with the level's stored solution
			// moves if it has any.
			_hintManager.SetPuzzle(_director, _director.GetPaletteController(), _colorSelection, _levelInfo, this);
			if (_levelInfo.Moves != null) _hintManager.SetMoves(_levelInfo.Moves);
			
			SetCurrentMoveCount(_levelInfo.MoveCount, false);

			_director.ToggleInGame(true);
			_director.TogglePuzzle(true);
			_director.EnterPuzzle(buttonPos, buttonScale, _levelInfo);

			if (_loadingCallback != null)
				_loadingCallback();

			if (LayoutHelper.IsIphoneX())
				ToggleLetterboxing(true);
			
			yield return new WaitForSeconds(0.6f);
			
			PuzzleLayout.MoveUIPanelIn(_UIPanel, 0.5f);
			_colorSelection.AnimateIn(1, _levelInfo.Type != LevelType.LocalWorkshop);

			yield return new WaitForSeconds(0.7f);

			// The up callback fires once and is cleared, so a later load without one cannot replay
			// it.
			if (_transitionCallbackUp != null)
			{
				_transitionCallbackUp();
				_transitionCallbackUp = null;
			}

			ToggleInputsBlocked(false);
			// In EditOptions the director stays blocked, matching the block SetMode applied for
			// that mode.
			if (_playMode != LevelPlayMode.EditOptions) _director.ToggleInputsBlocked(false);
			// Grid lines only show when the director is in edit mode, which SetLevel turned on for
			// EditPainting.
			_director.ToggleGridLines(_director.EditMode());
			
			_tutorial.LoadCompleteShowTutorial(_levelIndex, _levelInfo, ReplayTutorialCallback, ColorSelectTutorialComplete);
				
			// Playing is set last. Until then UnloadLevel, OnPuzzleComplete and GoBack all refuse
			// to act.
			State = LevelScreenState.Playing;
		}
		
		/// <summary>
		/// The AR load skips the tutorial refresh and level index. It enters the puzzle at the
		/// origin with scale one and zero duration, and opens inputs after only 0.1 s.
		/// </summary>
		private IEnumerator LoadLevelRoutineAR()
		{
			_numResets = 0;
			_totalResets = 0;
			
			_director.ToggleInputsBlocked(true);
			
			yield return new WaitForEndOfFrame();
			
			_hintManager.SetPuzzle(_director, _director.GetPaletteController(), _colorSelection, _levelInfo, this);
			if (_levelInfo.Moves != null) _hintManager.SetMoves(_levelInfo.Moves);
			
			_colorSelection.AnimateHideFirst();
			
			SetCurrentMoveCount(_levelInfo.MoveCount, false);

			_director.ToggleInGame(true);
			_director.TogglePuzzle(true);
			_director.EnterPuzzle(Vector3.zero, Vector3.one, _levelInfo, 0f);

			if (_loadingCallback != null)
				_loadingCallback();
			
			yield return new WaitForSeconds(0.1f);
			
			PuzzleLayout.MoveUIPanelIn(_UIPanel, 0);
			
			_colorSelection.AnimateIn(0.7f, true);

			if (_transitionCallbackUp != null)
			{
				_transitionCallbackUp();
				_transitionCallbackUp = null;
			}

			ToggleInputsBlocked(false);
			_director.ToggleInputsBlocked(false);
			
			State = LevelScreenState.Playing;
		}

		/// <summary>
		/// Reverses the load over about 1.3 s: buttons fade out, 0.3 s, the puzzle returns or
		/// hides, 0.3 s, the panel slides out, 0.7 s, then the down callback.
		/// </summary>
		private IEnumerator UnloadLevelRoutine(Vector3 buttonPos, Vector3 buttonScale, bool destroyed = false)
		{
			if (_isARMode)
			{
				yield return UnloadLevelRoutineAR();
				yield break;
			}
			
			// Cleared so the next level can show its own inactivity prompt.
			_seenHintPrompt = false;
			
			ToggleInputsBlocked(true);
			_director.ToggleInputsBlocked(true);
			_director.ToggleGridLines(false);
			_colorSelection.AnimateOut(1, _levelInfo.Type != LevelType.LocalWorkshop);
			
			yield return new WaitForSeconds(0.3f);
			
			// A deleted level has no button to fly back to, so its puzzle is only hidden.
			// Otherwise it animates back to the button's position and scale.
			if (destroyed)
			{
				_director.TogglePuzzle(false);
			}
			else
			{
				_director.ReturnPuzzle(buttonPos, buttonScale, _levelInfo);
			}
			
			// Explicit call to fix weird dotween issue 
			if (LayoutHelper.IsIphoneX())
				ToggleLetterboxing(false);
			
			yield return new WaitForSeconds(0.3f);
			
			PuzzleLayout.MoveUIPanelOut(_UIPanel, 0.5f);
			
			yield return new WaitForSeconds(0.7f);
			
			// The down callback receives the destroyed flag and is cleared after one use.
			if (_transitionCallbackDown != null)
			{
				_transitionCallbackDown(destroyed);
				_transitionCallbackDown = null;
			}
			
			State = LevelScreenState.Disabled;
		}
		
		/// <summary>
		/// The AR unload takes 0.2 s over two waits and always reports false to the down callback.
		/// </summary>
		private IEnumerator UnloadLevelRoutineAR()
		{
			_seenHintPrompt = false;
			
			ToggleInputsBlocked(true);
			_director.ToggleInputsBlocked(true);
			_director.ToggleGridLines(false);
			_colorSelection.AnimateOut(0.5f, true);
			
			yield return new WaitForSeconds(0.1f);

			yield return new WaitForSeconds(0.1f);

			if (_transitionCallbackDown != null)
			{
				_transitionCallbackDown(false);
				_transitionCallbackDown = null;
			}
			
			State = LevelScreenState.Disabled;
		}

		public void ClearPuzzle()
		{
			_director.ClearPuzzle();
		}
        
		public void TogglePuzzle(bool enabled)
		{
			_director.TogglePuzzle(enabled);
		}

		public bool UnloadLevel(Vector3 buttonPos, Vector3 buttonScale, bool destroyed = false)
		{
			// Accepted from Playing, or in AR from any state. It returns whether an unload was
			// started.
			if (State == LevelScreenState.Playing || _isARMode )
			{
				State = LevelScreenState.MovingOut;
				
				StartCoroutine(UnloadLevelRoutine(buttonPos, buttonScale, destroyed));
                
				return true;
			}
			
			return false;
		}

		public bool LoadLevel(LevelInfo level, Vector3 buttonPos, Vector3 buttonScale, IScreenshotHoldable button, ScoreIcon scoreIcon, int index = -1, LevelPlayMode playMode = LevelPlayMode.Play, System.Action loadCallback = null, System.Action transitonCallbackUp = null, System.Action<bool> transitonCallbackDown = null)
		{
			// A load is refused unless the screen is fully Disabled. On false, nothing is changed.
			if (State != LevelScreenState.Disabled)
			{
				return false;
			}

			_hintsAdChosenResets = Random.Range(SaveLoadManager.Instance.ABData().GetHintsAdResetMin(), SaveLoadManager.Instance.ABData().GetHintsAdResetMax());

			_colorSelection.AnimateHideFirst();
			
			State = LevelScreenState.MovingIn;

			_levelSelectButton = button;
			_levelScoreIcon = scoreIcon;
			_levelInfo = level;
			
			_transitionCallbackUp = transitonCallbackUp;
			_transitionCallbackDown = transitonCallbackDown;
			_loadingCallback = loadCallback;

			// A null level is replaced with an empty workshop level, so the code after this point
			// can assume _levelInfo is set.
			if (_levelInfo == null)
			{
				_levelInfo = LevelInfo.EmptyWorkshop();
			}
			_wasBlankLevel = _levelInfo.BlankLevel;
			
			_director.SetLevelInfo(_levelInfo);
			
			// A blank level asked to open in EditOptions goes straight to EditPainting, since it
			// has nothing to test or publish yet.
			if (playMode == LevelPlayMode.EditOptions && _levelInfo.BlankLevel)
				playMode = LevelPlayMode.EditPainting;
			
			// createExtraPalettes is true here, so the edit-mode palette path builds the extra
			// palette holders through PalettesCreated.
			SetMode(playMode, true);

			// An AR screen applies a second SetMode, so AR wins over the requested mode.
			if (_isARMode)
				SetMode(LevelPlayMode.AR);
			
			_director.TogglePuzzle(false);
			
			// A par of 0 means no known target, so "?" is shown instead.
			var moveCountText = _levelInfo.MoveCount.ToString();
			if (moveCountText == "0")
			{
				moveCountText = "?";
			}
			SetTargetMoveCount(moveCountText);

			StartCoroutine(LoadLevelRoutine(buttonPos, buttonScale, index));
			
			
			return true;
		}

		/// <summary>
		/// Callback from ColorSelection.SetPalette. It builds the extra palette holders under
		/// LastParent and then clears LastParent, so that parent is used once.
		/// </summary>
		private void PalettesCreated()
		{
			_extraPalettes.SetCamera(UICamera);
			_extraPalettes.CreatePaletteHolders(_colorSelection.LastParent, _director.GetPalette());
			_colorSelection.LastParent = null;
		}

		/// <summary>
		/// Callback for later entries into edit modes. It only marks the director's current palette
		/// among the holders already built.
		/// </summary>
		private void EditModeEntered()
		{
			_extraPalettes.SetCurrentPalette(_colorSelection.LastParent, _director.GetPalette());
		}

		private void HandleMoveOverLimitTaken(int moves, bool animate = true)
		{
			// Each move past the limit punches the counter harder (0.5). The reset prompt is
			// queued only once two or more such moves have been taken.
			PunchMoveCount(0.5f);
			if (moves > 1 && !_triggeredReset)
			{
				_triggeredReset = true;
				ShowMiniPrompt(true);
			}
		}
		
		public int GetCurrentMoveCount()
		{
			return _director.GetTakenMoves().Count;
		}

		/// <summary>
		/// Receives the remaining-move count, which starts at the level's par. A negative value
		/// outside EditTest means the player is over par: the text is left unchanged and the reset
		/// prompt is queued at most once.
		/// </summary>
		public void SetCurrentMoveCount(int moveCount, bool animate = true)
		{
			if (moveCount < 0 && _playMode != LevelPlayMode.EditTest)
			{
				if (!_triggeredReset)
				{
					ShowMiniPrompt(true);
					_triggeredReset = true;
				}
			}
			else
			{
				//HACK: tutorial workaround for when user leaves to claim sticker, which shifts tutorial step without finishing switch colour
				if (_levelInfo != null && 
				    _playMode == LevelPlayMode.Play &&
				    _levelInfo.Type == LevelType.Story)
				{
					if (_levelIndex == 4 || _levelIndex == 5)
					{
						if (moveCount == 1)
						{
							_tutorial.ToggleWaitingForSwitchTutorial(true);
						}
					}
				}
				
				float scale = 0.2f;
			
				_items._currentMoveCountText.text = moveCount.ToString();

				// Outside EditTest and EditOptions, the counter turns to the highlight colour and
				// punches at 0.5 when no moves are left, or when one is left and GetTargetCount()
				// is above 1. Example: par 5, four moves taken, count 1.
				if ((_playMode != LevelPlayMode.EditTest && _playMode != LevelPlayMode.EditOptions) && ((moveCount == 1 && _director.GetTargetCount() > 1) || moveCount == 0))
				{
					scale = 0.5f;
					_items._currentMoveCountText.color = HexToColor.ToColor("BB2E2EFF");
				}
				else
				{
					_items._currentMoveCountText.color = Color.white;
				}

				if (animate)
				{
					PunchMoveCount(scale);
				}
			}
		}

		private void ShowMiniPrompt(bool reset)
		{
			// Only one mini prompt at a time: it is skipped if one is queued or already in the
			// scene, and always skipped when hints are disabled.
			if (OverlayManager.Instance.QueueContainsOverlay("MiniPrompt") || FindObjectOfType<MiniPrompt>() != null || !MainConfig.HINTS_ENABLED)
			{
				return;
			}
			
			if (_playMode == LevelPlayMode.Play || _playMode == LevelPlayMode.AR)
			{
				if (!Tutorial.Instance.ShowingStep)
				{
					SObject extraInfo = new SObject();
					// type 0 marks the reset suggestion and type 1 the hint suggestion. Only the
					// reset version plays the fail sound.
					extraInfo.AddInt("type", reset ? 0 : 1);
					OverlayManager.Instance.QueueOverlay(new OverlayInfo("MiniPrompt", extraInfo), new PopupSettings(PopupAnim.Delay, false, true));

					if (reset)
						SoundProxy.Instance.PlaySFX("KAMI_Reward_Fail", 0.8f);
				}
			}
		}
		
		/// <summary>
		/// Returns true only with ads enabled, no hints yet bought for this level, hints used
		/// before, a user allowed reward videos, enough resets, and the configured minutes passed
		/// since the last prompt. A true result also requests a video and stamps the prompt time.
		/// </summary>
		private bool ShouldShowAdHintPopup()
		{
			if (!MainConfig.ADS_ENABLED) return false;
			
			System.DateTime lastAdSeenTime = SaveLoadManager.Instance.GetLastAdPromptSeenTime();

			
			if (SaveLoadManager.Instance.GetNumHintsForLevel(_levelInfo.GUID) > 0 || !SaveLoadManager.Instance.AnaGetHintFirstUsed())
			{
				return false;
			}
		
			bool canShowConfig = AdvertManager.Instance.ShouldShowRewardVideoToThisUser();
			int numRequestedResets = _hintsAdChosenResets;
			if (canShowConfig && _totalResets >= numRequestedResets)
			{
				System.DateTime timeNow = System.DateTime.Now;
				System.TimeSpan timeSinceLastAd = timeNow.Subtract(lastAdSeenTime);
				// Example: a delay of 5 minutes is 300 s. If the last prompt was 200 s ago, 100 s
				// remain and the result is false. At 320 s ago, -20 s remain and it is true.
				int elapsedSeconds = Mathf.RoundToInt((float)timeSinceLastAd.TotalSeconds);
				int delay = SaveLoadManager.Instance.ABData().GetHintsAdDelay() * 60;
				int timeLeft =  delay - elapsedSeconds;
				canShowConfig = timeLeft <= 0;
				if (canShowConfig)
				{
					AdvertManager.Instance.RequestRewardVideo();
					SaveLoadManager.Instance.SetAdPromptSeenTime();
				}

				return canShowConfig;
			}


			return false;
		}

		/// <summary>
		/// Polls once a second for up to 60 tries, about a minute, waiting for the reward video to
		/// load. It gives up silently if none arrives.
		/// </summary>
		private IEnumerator ShowWatchAdForHintPopup()
		{
			if (OverlayManager.Instance.QueueContainsOverlay("MiniAdPopup") || FindObjectOfType<MiniAdPopup>() != null)
			{
				yield break;
			}

			int retries = 0;
			while (retries < 60 && !AdvertManager.Instance.HasRewardVideo())
			{
				Debug.Log("Watch Routine waiting");
				yield return new WaitForSeconds(1f);
				retries ++;
			}

			if (!AdvertManager.Instance.HasRewardVideo())
			{
				yield break;
			}
			
			Debug.Log("Watch Routine HAS VIDEO");

			// Showing the offer starts the reset count for the regular hint prompt over.
			_numResets = 0;
			
			
			if (_playMode == LevelPlayMode.Play && !Tutorial.Instance.ShowingStep)
			{
				SObject extraInfo = new SObject();
				extraInfo.AddInt("hint", 0);
				extraInfo.AddAction("callback", ShowAdForHint);
				OverlayManager.Instance.QueueOverlay(new OverlayInfo("MiniAdPopup", extraInfo), new PopupSettings(PopupAnim.None, false, true));
			}

			// Cleared once the offer is queued, which lets a later ResetComplete start another
			// routine.
			_adRequestCoroutine = null;
		}

		private void ShowAdForHint()
		{
			// The offer popup is dismissed before the video plays. ShowHint(bool) then receives
			// the outcome.
			OverlayManager.Instance.DismissCurrentOverlay(true);

			AdvertManager.Instance.ShowRewardVideo(ShowHint, _levelInfo, HintArrivalType.AdPrompt);
		}

		private void ShowHint(bool success)
		{
			if (success)
			{
				// Only a completed video grants the hint, and always hint index 0.
				_hintManager.HintSelected(0, HintArrivalType.AdPrompt);
			}
		}

		private void PunchMoveCount(float scale)
		{
			// Any running punch is killed and the scale restored first, so quick updates don't
			// stack scale changes.
			_currentTextTransform.DOKill();
			_currentTextTransform.localScale = Vector3.one;
			_currentTextTransform.DOPunchScale(new Vector3(scale, scale, scale), DISABLED_ALPHA, 1, 0.5f);
		}

		/// <summary>
		/// Counts the label up from the shown number to the par over about RESET_NUMBER_SPEED.
		/// Example: 2 to 7 gives 0.4/5 = 0.08 s a step and shows 2 through 7, six values.
		/// </summary>
		private IEnumerator TweenMoveCountUp(int from, int moveCount)
		{
			_items._currentMoveCountText.color = Color.white;
			float step = RESET_NUMBER_SPEED / (moveCount - from);
			int count = from;
			while (count <= moveCount)
			{
				_items._currentMoveCountText.text = count.ToString();	
				yield return new WaitForSeconds(step);
				count ++;
			}
		}
		
		/// <summary>
		/// Counts the shown number down to 0. Example: 4 gives a 0.1 s step and shows 4, 3, 2, 1,
		/// 0. The label must hold an integer, or int.Parse throws.
		/// </summary>
		private IEnumerator TweenMoveCountDown()
		{
			int from = int.Parse(_items._currentMoveCountText.text);
			float step = RESET_NUMBER_SPEED/ from;
			while (from >= 0)
			{
				_items._currentMoveCountText.text = from.ToString();	
				yield return new WaitForSeconds(step);
				from --;
			}
		}
		
		private void HandleHintHelpPopup(int buttonIndex)
		{
			// Button 0 only resets. Any other button resets and then shows hints through the reset
			// callback.
			if (buttonIndex == 0)
			{
				ResetLevel();
			}
			else
			{
				ResetLevel(ShowHint);
			}
		}

		private void ShowHint()
		{
			_hintManager.ShowHintsAfterReset();
		}
		
		public void SetTargetMoveCount(string target)
		{
			_items._editModeTargetText.text = target;
		}
		
		private void ButtonPressed(LevelButton button)
		{
			// In AR the Mode button quits the AR puzzle before any of the usual input checks run.
			if (_isARMode && button == LevelButton.Mode)
			{
				ARPuzzleManager manager = FindObjectOfType<ARPuzzleManager>();
				if (manager != null)
				{
					manager.Quit();
					ToggleInputsBlocked(true);
				}
				
				return;
			}

			// All other buttons are ignored while UI input is disallowed, this screen is blocked,
			// or a tutorial step is showing.
			if (!InputManager.Instance.InputAllowed(InputType.UI) || _inputsBlocked || Tutorial.Instance.ShowingStep) return;
			
			OverlayManager.Instance.CloseDismissable();

			if (button == LevelButton.Home)
				SoundProxy.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);

			switch (button)
			{
				case LevelButton.Home:
					OnPressedHome();
					break;
				case LevelButton.Tips:
				{
					// Tips only works while Playing with a solution to draw from, and not during a
					// reset. Opening it counts as seeing the prompt and clears both reset
					// counters.
					if (State != LevelScreenState.Playing || (_hintManager != null && !_hintManager.HasMoves())) return;
					if (!_director.IsResetting())
					{
						_seenHintPrompt = true;
						_numResets = 0;
						_totalResets = 0;
						SObject extraInfo = new SObject();
						// The popup counts as first-time only when hints were never used and
						// credits still equal the starting amount. A paid code always forces
						// first-time.
						bool firstTime = !SaveLoadManager.Instance.AnaGetHintFirstUsed();
						if (SaveLoadManager.Instance.GetCredits() != MainConfig.STARTING_HINTS)
						{
							firstTime = false;
						}

						if (CodeManager.Instance.CodeIsPaidFor()) firstTime = true;
						
						extraInfo.AddBool("firstTime", firstTime);
						OverlayManager.Instance.QueueOverlay(new OverlayInfo("HintsPopup", extraInfo), new PopupSettings(PopupAnim.VerticalMoveFade));
					}
					break;
				}
				case LevelButton.Moves:
					// Only in EditPainting does the Moves button show the solver's current
					// solution as hints.
					if (_playMode == LevelPlayMode.EditPainting) ShowAIAsHints();
				break;
				// Mode flips between EditPainting and EditTest and reloads the level for the new
				// mode. In any other mode it acts as Home.
				case LevelButton.Mode:
					if (_playMode == LevelPlayMode.EditPainting)
					{
						SetMode(LevelPlayMode.EditTest);
						SetLevel();
					}
					else if (_playMode == LevelPlayMode.EditTest)
					{
						SetMode(LevelPlayMode.EditPainting);
						SetLevel();
					}
					else
					{
						SoundProxy.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
						OnPressedHome();
					}
					break;
				// The counters and reset run at once, and prompt checks follow 0.5 s later. Invoke
				// finds ResetComplete by its string name, so renaming that method breaks this call
				// silently.
				case LevelButton.Restart:
				{
					if (!_director.IsResetting())
					{
						_numResets ++;
						_totalResets ++;
						ResetLevel();
						Invoke("ResetComplete", 0.5f);
					}
					break;
				}
				// Outside painting, Tools reloads the mode's level. Inside painting, it toggles
				// the palette picker.
				case LevelButton.Tools:
				{
					if (_playMode != LevelPlayMode.EditPainting)
					{
						SetLevel();
					}
					else
					{
						HandleChangePaletteSelected(false);
					}
					break;
				}
				case LevelButton.Save:
					SaveLevelWhenEditing();
					break;
				case LevelButton.Test:
				{
					// Refused while the grid is empty, matching ToggleTestModeEnabled.
					if (_testModeDisabled) return;

					// Screen inputs are blocked for two frames around the switch into EditTest.
					StartCoroutine(BlockInputsForOneFrame());
					_colorSelection.ToggleInputsBlocked(false);
					
					SetMode(LevelPlayMode.EditTest);
					_colorSelection.ToggleActiveSelectionCorner(true);
					break;
				}
				case LevelButton.Done:
				{
					if (_playMode == LevelPlayMode.EditOptions)
					{
						return;
					}
					// On iPhone X, Done in Proof is routed through Mode, which takes the Home path
					// there, and ends no edit.
					if (LayoutHelper.IsIphoneX() && _playMode == LevelPlayMode.Proof)
					{
						ButtonPressed(LevelButton.Mode);
						break;
					}
					StartCoroutine(DoneEditingSequence());
					break;
				}
				case LevelButton.Palette:
					HandleChangePaletteSelected(true);
					break;
				case LevelButton.Publish:
					break;
				case LevelButton.Edit:
				{
					// The mode button is blocked for a frame while EditPainting is entered. A
					// blank level also starts the workshop tutorial.
					StartCoroutine(BlockButtonInputsOneFrame(_items._modeButton));
					SetMode(LevelPlayMode.EditPainting);
					if (_levelInfo.BlankLevel)
					{
						_tutorial.ShowWorkshopTutorial(ColorSelectTutorialComplete);
					}
					break;
				}
			}
		}
		
		private IEnumerator BlockButtonInputsOneFrame(LevelBuilderButton button)
		{
			button.ToggleInputsBlocked(true);
			yield return new WaitForEndOfFrame();
			button.ToggleInputsBlocked(false);
		}
		
		/// <summary>
		/// Closes the palette picker first and waits for its slide, then enters EditOptions. Coming
		/// from EditPainting, that step saves the level through SetEditingLevelInfo.
		/// </summary>
		private IEnumerator DoneEditingSequence()
		{
			yield return new WaitForEndOfFrame();
			if (_paletteSelectMode)
			{
				HandleChangePaletteSelected(true);
				yield return new WaitForSeconds(ExtraColorSelection.MOVE_SPEED);
			}

			ToggleTestModeEnabled(_director.GetTileCount() != 0);
			SetMode(LevelPlayMode.EditOptions);

			// Leaving for options clears any reset the director was still running.
			_director.SetResetting(false);

			yield return new WaitForEndOfFrame();
			Tutorial.Instance.RefreshTutorial();
		}

		private void OnPressedHome()
		{
			// Home closes an open palette picker first, then does nothing more while the director
			// is resetting.
			if (_paletteSelectMode)
			{
				HandleChangePaletteSelected(true);
			}

			if (_director.IsResetting()) return;
			
			// In Proof the player confirms leaving without publishing. Button 1 continues
			// proofing, and every other choice goes back.
			if (_playMode == LevelPlayMode.Proof)
			{
				OverlayManager.Instance.QueueOverlay(new OverlayInfo(
						ScriptLocalization.Get("_POPT_CANCELUP"),
						ScriptLocalization.Get("_POPM_CANCELUP"),
						new[] {ScriptLocalization.Get("_POPB_DONTPUB"), ScriptLocalization.Get("_POPB_CONTINUE")},
						b =>
						{
							if(b != 1) GoBack ();
						}
					));
			}
			else if (_director.GetTileCount() == 0)
			{
				ShowEndEmptyLevelPopup();
			}
			else
			{
				// Unsaved edits made in EditPainting or EditTest are saved before leaving. Both
				// branches then go back.
				if (_director.UnsavedChanges && (_playMode == LevelPlayMode.EditPainting || _playMode == LevelPlayMode.EditTest))
				{
					SaveLevelWhenEditing();
					GoBack();
				}
				else
				{
					GoBack();
				}
			}
		}

		/// <summary>
		/// Reloads the director for the current mode: the test snapshot in EditTest, the painting
		/// clone in EditPainting, and the original level otherwise.
		/// </summary>
		private void SetLevel()
		{
			if (_playMode == LevelPlayMode.EditTest)
			{
				_director.SetLevelInfo(_testingLevelInfo, true);
			}
			else if (_playMode == LevelPlayMode.EditPainting)
			{
				_director.SetLevelInfo(_editingLevelInfo, true);
			}
			else
			{
				_director.SetLevelInfo(_levelInfo, true);
			}

			bool editMode = _playMode == LevelPlayMode.EditPainting;
			_director.ToggleEditMode(editMode);

			_director.ToggleGridLines(editMode);

			// In EditTest and Proof the shape is checked on _levelInfo. An invalid shape shows a
			// notice and drops back to EditOptions, or leaves Proof altogether.
			if (_playMode == LevelPlayMode.EditTest || _playMode == LevelPlayMode.Proof)
			{
				if (!_levelInfo.CheckValidForExit())
				{
					OverlayManager.Instance.QueueOverlay(new OverlayInfo(
							ScriptLocalization.Get("_POPT_INVALIDSHAPE"),
							ScriptLocalization.Get("_POPM_INVALIDSHAPE"), 
							new[] { ScriptLocalization.Get("_POPB_OKAY") },
							null));
					if (_playMode == LevelPlayMode.EditTest)
					{
						SetMode(LevelPlayMode.EditOptions);
					}
					else
					{
						GoBack();
					}
				}
			}
		}

		public void ResetLevel(System.Action callback = null)
		{
			// The director's puzzle is only reset outside the painting and options modes.
			if (_playMode != LevelPlayMode.EditPainting && _playMode != LevelPlayMode.EditOptions)
				_director.ResetLevel(_levelInfo, callback);

			if (_hintManager != null)
				_hintManager.Reset();

			// EditTest counts the label down to 0. Every other mode counts it up from the shown
			// number to the level's par.
			if (_playMode == LevelPlayMode.EditTest)
			{
				StartCoroutine(TweenMoveCountDown());
			}
			else
			{
				StartCoroutine(TweenMoveCountUp(int.Parse(_items._currentMoveCountText.text), _levelInfo.MoveCount));

				if (_playMode == LevelPlayMode.Play && _levelInfo.Type == LevelType.Story)
				{
					//Update tutorial so that it will work next time we reset
					_tutorial.NotifyForSwitchColourTutorial(1, _levelIndex);
				}
			}

			// Clearing the flag lets the next over-limit move prompt again.
			_triggeredReset = false;
		}

		private void ResetComplete()
		{
			// The && is evaluated left first, so ShouldShowAdHintPopup and its request and
			// timestamp side effects run even while an ad popup routine is already pending.
			if (ShouldShowAdHintPopup() && _adRequestCoroutine == null)
			{
				_adRequestCoroutine = StartCoroutine(ShowWatchAdForHintPopup());
			}
			else
			{
				// Otherwise the hint prompt appears after the configured number of resets in Play.
				// A delay of 3 prompts on every third reset, since the counter restarts at 0.
				if (MainConfig.HINTS_ENABLED && _numResets >= SaveLoadManager.Instance.ABData().GetHintsPromptDelay() && _playMode == LevelPlayMode.Play)
				{
					_numResets = 0;
					ShowMiniPrompt(false);
				}
			}
		}
		
		/// <summary>
		/// Saves the director's tiles and palette into _levelInfo. Par and stored moves are
		/// cleared, so the level has to be proved again before it can be published.
		/// </summary>
		private void SaveLevelWhenEditing()
		{
			_levelInfo.BlankLevel = false;
			_levelInfo.Tiles = _director.GetTileInfoList();
			_levelInfo.Palette = _director.GetPaletteName();
			_levelInfo.MoveCount = 0;
			_levelInfo.Moves = null;

			// Only LocalWorkshop and AdminEdit levels are written to storage. Other types keep the
			// changes in memory only.
			if (_levelInfo.Type == LevelType.LocalWorkshop)
			{
				SaveLoadManager.Instance.SaveUserLevelInfo(_levelInfo, !_wasBlankLevel);
			}
			else if (_levelInfo.Type == LevelType.AdminEdit)
			{
				SaveLoadManager.Instance.SaveAdminEditInfo(_levelInfo);
			}
			
			//destroy cached screenshot in case this is a resaved level
			Screenshot.DeleteScreenshot(_levelInfo.GUID);

			// Marks the director clean, so OnPressedHome won't save again.
			_director.SetChangesSaved();

			// Starts at most one delayed picker close at a time.
			if (_delayReturnFromPalette == null)
			{
				_delayReturnFromPalette = StartCoroutine(DelayReturnFromPalette());
			}
		}

		/// <summary>
		/// Half a second after a save, closes the palette picker if it is still open.
		/// </summary>
		private IEnumerator DelayReturnFromPalette()
		{
			yield return new WaitForSeconds(0.5f);
			if (_paletteSelectMode)
			{
				HandleChangePaletteSelected();
			}
		}

		private void HandleColorSelected(int colorIndex)
		{
			OverlayManager.Instance.CloseDismissable();
			
			// Picking a colour clears the remove-colour tool's selection.
			_director.SetActiveColor(colorIndex);
			_items._removeColorButton.Deselect();
		}

		public void RemoveColorButtonPressed()
		{
			// Ignored while the palette picker is open. Colour 0 is the remove tool.
			if (_paletteSelectMode) return;

			_director.SetActiveColor(0);
			_colorSelection.RemoveColorSelected();
			_items._removeColorButton.Select();
		}

		private void HandleChangePaletteSelected(bool hideAll = false)
		{
			// Only EditPainting without a tutorial step can toggle the picker. A pending delayed
			// close is cancelled, so it can't toggle the picker back.
			if (_playMode != LevelPlayMode.EditPainting || Tutorial.Instance.ShowingStep) return;

			if (_delayReturnFromPalette != null)
			{
				StopCoroutine(_delayReturnFromPalette);
				_delayReturnFromPalette = null;
			}
			
			Tutorial.Instance.RefreshTutorial();
			
			_paletteSelectMode = !_paletteSelectMode;
			_colorSelection.ToggleInputsBlocked(_paletteSelectMode);
			// When closing, the director stays blocked until every touch or the mouse button is
			// released, so the press that closed the picker does not go on to the grid.
			if (!_paletteSelectMode)
			{
				StartCoroutine(WaitForReleaseToUnblockInputs());
			}
			else
			{
				_director.ToggleInputsBlocked(_paletteSelectMode);
			}

			if (_paletteSelectMode)
			{
				// A hidden background restarts its fade from full transparency. Opening fades to
				// 0.62 alpha over 0.6 s.
				if (!_background.activeSelf)
					_puzzleFadeOutMat.SetColor("_Color", new Color(0.051f, 0.086f, 0.098f, 0));
				
				_background.SetActive(true);
				_puzzleFadeOutMat.DOKill();
				_puzzleFadeOutMat.DOFade(0.62f, 0.6f);
				_extraPalettes.Show();
				StartCoroutine(_tutorial.ShowPaletteSelectTutorial());
			}
			else
			{
				_puzzleFadeOutMat.DOKill();
				// Closing fades to zero first and disables the background only when the fade
				// finishes.
				_puzzleFadeOutMat.DOFade(0f, 0.6f).OnComplete(DisableBackground);
				_extraPalettes.Hide(hideAll);
			}
		}

		private void DisableBackground()
		{
			_background.SetActive(false);
		}

		/// <summary>
		/// Applies the picked palette to the buttons and the director, writes the tiles and palette
		/// name into the painting clone, reloads from it through SetLevel, then closes the picker.
		/// </summary>
		private void EventPaletteSelected(ExtraPalette palette)
		{
			if (!_paletteSelectMode) return;
			
			_items._removeColorButton.Deselect();
			
			_colorSelection.ReplacePalette(palette);
			_director.EditPalette(palette.Palette);
			
			_editingLevelInfo.Tiles = _director.GetTileInfoList();
			_editingLevelInfo.Palette = palette.Palette.Name;

			SetLevel();
				
			HandleChangePaletteSelected(false);
		}

		private IEnumerator WaitForReleaseToUnblockInputs()
		{
			// On mobile it waits until no touches remain, and elsewhere until the left mouse
			// button is up, before unblocking the director.
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				while (Input.touchCount > 0)
				{
					yield return new WaitForEndOfFrame();
				}
				_director.ToggleInputsBlocked(false);
			}
			else
			{
				while (Input.GetMouseButton(0))
				{
					yield return new WaitForEndOfFrame();
				}
				_director.ToggleInputsBlocked(false);
			}
		}

		/// <summary>
		/// Unblocks the director after three end-of-frame waits.
		/// </summary>
		private IEnumerator OneFrameDelayUnblockInputs()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			_director.ToggleInputsBlocked(false);
		}

		private void HandleEditMade()
		{
			// Any edit makes the shown target unknown until the solver reports again.
			SetTargetMoveCount("?");
		}

		private void SetPalette(Palette palette, LevelPlayMode playMode, bool createExtraPalettes = false)
		{
			// AR, and IsIphoneX OnlineSelf levels in Play, use the same fixed ColorSelection mode
			// flags. Other cases derive them from the play mode.
			if (_isARMode)
			{
				_colorSelection.SetMode(false, true, true);
			} 
			else if (LayoutHelper.IsIphoneX() && 
			         _levelInfo != null &&
			         _levelInfo.Type == LevelType.OnlineSelf &&
			         playMode == LevelPlayMode.Play)
			{
				_colorSelection.SetMode(false, true, true);
			}
			else
			{
				_colorSelection.SetMode(EditMode(playMode), playMode == LevelPlayMode.EditTest, playMode == LevelPlayMode.Proof);
			}

			// Play, Proof and AR colour from the real level. EditTest colours from its snapshot
			// and shows the buttons at once. Edit modes take the callback overload, choosing
			// between building holders and marking the current palette.
			if (playMode == LevelPlayMode.Play || playMode == LevelPlayMode.Proof || playMode == LevelPlayMode.AR)
			{
				_colorSelection.SetPalette(palette, _levelInfo, playMode);
			}
			else if (playMode == LevelPlayMode.EditTest)
			{
				_colorSelection.SetPalette(palette, _testingLevelInfo, playMode);
				_colorSelection.AnimateIn(0, false);
			}
			else
			{
				if (createExtraPalettes)
				{
					_colorSelection.SetPalette(palette, playMode, PalettesCreated, false, false);
				}
				else
				{
					_colorSelection.SetPalette(palette, playMode, EditModeEntered, false, false);
				}
			}
		}
		
		public void AdminCreateExtraPalettes()
		{
			// Resets the director to its default palette and builds the extra palette holders from
			// it through PalettesCreated.
			Palette defaultPalette = _director.SetToDefaultPalette();
			_colorSelection.SetPalette(defaultPalette, _levelInfo, LevelPlayMode.Play, PalettesCreated);
		}
		
		public ExtraColorSelection GetExtraPalettes()
		{
			return _extraPalettes;
		}

		/// <summary>
		/// The order matters. SetEditingLevelInfo runs while _playMode still holds the old mode, so
		/// EditPainting to EditOptions can save. _playMode is updated before SetLevel, so SetLevel
		/// loads the new mode's level.
		/// </summary>
		private void SetMode(LevelPlayMode playMode, bool createExtraPalettes = false)
		{
			Palette palette = _director.GetPalette();
			
			SetEditingLevelInfo(playMode);

			SetPanelLayout(playMode);
			
			// Only EditOptions blocks grid input. Every other mode unblocks it here.
			_director.ToggleInputsBlocked(playMode == LevelPlayMode.EditOptions);
			SetPalette(palette, playMode, createExtraPalettes);

			_playMode = playMode;
			_tutorial.SetMode(_playMode);

			if (playMode == LevelPlayMode.EditPainting)
			{
				_colorSelection.AnimateIn(0f, false);
			}
			
			// AR with no level yet, the Awake case, skips loading. Otherwise the level reloads and
			// the solver restarts through OnPuzzleChanged.
			if (playMode != LevelPlayMode.AR || _levelInfo != null)
			{
				SetLevel();
				OnPuzzleChanged(_director.GetPuzzle());
			}

			if (_playMode == LevelPlayMode.EditOptions)
			{
				StartCoroutine(_tutorial.ShowWorkshopHomeTutorial());
			}
		}

		private void SetEditingLevelInfo(LevelPlayMode playMode)
		{
			// Each entry into EditPainting clones the saved level again, dropping any unsaved
			// clone.
			if (playMode == LevelPlayMode.EditPainting)
			{
				_editingLevelInfo = _levelInfo.CloneForWorkshop();
			}

			if (playMode == LevelPlayMode.EditTest)
			{
				// The snapshot keeps the real GUID and type but takes the tiles and palette from
				// the director as they are now.
				_testingLevelInfo = new LevelInfo(_levelInfo.GUID, _levelInfo.Type, _director.GetTileInfoList(), _director.GetPaletteName());
			}

			if (playMode == LevelPlayMode.EditOptions && _playMode == LevelPlayMode.EditPainting)
			{
				SaveLevelWhenEditing();
			}
		}

		private void SetPanelLayout(LevelPlayMode playMode)
		{
			// EditOptions shows the options items and blocks the colour buttons. EditPainting
			// shows the painting items. On IsIphoneX the edit panel and bottom fade are only used
			// while painting.
			if (playMode == LevelPlayMode.EditOptions || playMode == LevelPlayMode.EditPainting)
			{
				bool showMain = playMode == LevelPlayMode.EditOptions;
				
				if (LayoutHelper.IsIphoneX())
				{
					_items._editModePanel.SetActive(!showMain);
					if (!showMain)
					{
						ToggleBottomFade(true);
					}
				}
				else
				{
					_items._editModePanel.SetActive(true);
				}
					
				_items._testModePanel.SetActive(false);
				ToggleAllGroup(_items._editTestItems, showMain);
				ToggleAllGroup(_items._editItems, !showMain);
				_colorSelection.ToggleInputsBlocked(showMain);
			}
			else if (playMode == LevelPlayMode.EditTest || playMode == LevelPlayMode.Proof)
			{
				// Test and Proof put the reset icon back in place, hide the extra reset button,
				// swap to the test panel, and show the test items.
				if (_iPhoneXResetButtonIcon != null)
				{
					_iPhoneXResetButtonIcon.transform.localPosition = Vector3.zero;
				}
				_resetButton2.gameObject.SetActive(false);
				
				_items._editModePanel.SetActive(false);
				_items._testModePanel.SetActive(true);
				_toolButtonsPanel.SetActive(false);
				
				ToggleAllGroup(_items._playItems, false);
				ToggleAllGroup(_items._testItems, true);

				ToggleAllGroup(_items._editTestItems, false);
				
				if (LayoutHelper.IsIphoneX())
				{
					_testDoneIcon.sprite = playMode == LevelPlayMode.Proof ? _homeSprite : _doneSprite;
				}

				// Proof has no colour-removal tool. On the standard layout, its mode button is
				// replaced by a home button.
				if (playMode == LevelPlayMode.Proof)
				{
					if (!LayoutHelper.IsIphoneX())
					{
						_items._testModeHomeButton.gameObject.SetActive(true);
						_items._modeButton.gameObject.SetActive(false);
					}
					
					_items._removeColorButton.gameObject.SetActive(false);
				}
			}
			else if (playMode == LevelPlayMode.Play)
			{
				if (LayoutHelper.IsIphoneX())
				{
					// IsIphoneX OnlineSelf levels hide the done buttons. With hints off, the extra
					// reset button appears and the reset icon is moved to sit beside it.
					if (_levelInfo.Type == LevelType.OnlineSelf)
					{
						for (int i = 0; i < _testOwnDoneButtons.Length; i++)
						{
							_testOwnDoneButtons[i].SetActive(false);
						}
					}

					if (!MainConfig.HINTS_ENABLED)
					{
						_resetButton2.gameObject.SetActive(true);
						_iPhoneXResetButtonIcon.transform.localPosition = new Vector3(70.8f, 0f, 0f);
					}
				}
				
				_items._editModePanel.SetActive(false);
				_items._testModePanel.SetActive(true);
				_toolButtonsPanel.SetActive(false);
				
				ToggleAllGroup(_items._editTestItems, false);
				ToggleAllGroup(_items._editItems, false);
				ToggleAllGroup(_items._playItems, true);
			}
			else if (playMode == LevelPlayMode.AR)
			{
				_items._editModePanel.SetActive(false);
				_items._testModePanel.SetActive(true);
				_toolButtonsPanel.SetActive(false);

				ToggleAllGroup(_items._editTestItems, false);
				ToggleAllGroup(_items._editItems, false);
				ToggleAllGroup(_items._playItems, true);
				
				// AR shows the play items but hides the tips button by name.
				int numItems = _items._playItems.Length;
				for (int i = 0; i < numItems; i++)
				{
					if (_items._playItems[i].name == "TipsButton")
						_items._playItems[i].SetActive(false);
				}
			}

			if (_iPhoneXMovesButtonLine != null)
			{
				// The moves separator is hidden in EditTest, in IsIphoneX Proof, and for
				// OnlineSelf play with hints off. It shows in every other case.
				if (playMode == LevelPlayMode.EditTest ||
				    (LayoutHelper.IsIphoneX() && playMode == LevelPlayMode.Proof) ||
				    (playMode == LevelPlayMode.Play && _levelInfo != null && _levelInfo.Type == LevelType.OnlineSelf && !MainConfig.HINTS_ENABLED))
				{
					_iPhoneXMovesButtonLine.SetActive(false);
				}
				else
				{
					_iPhoneXMovesButtonLine.SetActive(true);
				}
			}

			if (_iPhoneXResetButtonLine != null)
			{
				// The reset separator is hidden only in the IsIphoneX OnlineSelf Play layout with
				// hints off.
				if (LayoutHelper.IsIphoneX() &&
				    playMode == LevelPlayMode.Play &&
				    _levelInfo != null &&
				    _levelInfo.Type == LevelType.OnlineSelf &&
				    !MainConfig.HINTS_ENABLED)
				{
					_iPhoneXResetButtonLine.SetActive(false);
				}
				else
				{
					_iPhoneXResetButtonLine.SetActive(true);
				}
			}
		}

		private void ToggleAllGroup(GameObject[] group, bool enabled)
		{
			for (int i = 0; i < group.Length; i ++)
			{
				group[i].SetActive(enabled);
			}
		}

		private void ToggleGridLines(bool enabled)
		{
			_director.ToggleGridLines(enabled);
		}

		private void ShowEndEmptyLevelPopup()
		{
			OverlayInfo overlayInfo = new OverlayInfo(
				ScriptLocalization.Get("_POPT_PUZSAVEEMPTY"),
				ScriptLocalization.Get("_POPM_PUZSAVEEMPTY"),
				new[] {ScriptLocalization.Get("_POPB_DELETE"), ScriptLocalization.Get("_POPB_CANCEL")},
				b =>
				{
					// Button 0 deletes the stored level, marks it blank, and goes back with
					// deleted set to true. Cancel leaves everything as it is.
					if (b == 0)
					{ 
						SaveLoadManager.Instance.DeleteUserLevel(_levelInfo.GUID);
						_levelInfo.BlankLevel = true;
						GoBack(true);
					}
				});
			OverlayManager.Instance.QueueOverlay(overlayInfo);
		}

		private void GoBack(bool deleted = false)
		{
			// Only acts from Playing or CompleteWrapping, and never in AR. It leaves State as it
			// is for the unload or landing routine to change.
			if (State != LevelScreenState.Playing && State != LevelScreenState.CompleteWrapping)
			{
				return;
			}

			if (_isARMode)
				return;
			
			// Any pending ad offer is stopped so it can't appear after leaving.
			if (_adRequestCoroutine != null)
			{
				StopCoroutine(_adRequestCoroutine);
				_adRequestCoroutine = null;
			}

			SoundProxy.Instance.PlaySFXOnce("paper_landing", 0.2f, 0.9f);

			if (EventBackButtonPressed != null)
				EventBackButtonPressed(deleted);

			if (_hintManager != null)
				_hintManager.Reset();

			// In non-edit play, the director is reloaded with the untouched level before leaving.
			if (State == LevelScreenState.Playing && !_director.EditMode())
			{
				SetLevel();
			}

			if (_playMode == LevelPlayMode.EditPainting)
			{
				_director.ToggleGridLines(false);
			}

			_director.StopWaiting();

			_director.ToggleInGame(false);

			Tutorial.Instance.RefreshTutorial();

			// Leaving a replayed tutorial marks the story tutorial complete.
			if (_replayingTutorial)
			{
				Tutorial.Instance.SetStoryTutorialComplete();
			}

			_triggeredReset = false;
		}

		/// <summary>
		/// Example with zoomTime 1: after 0.6 s the panel leaves and the letterbox hides, after 0.4
		/// s more the sound plays, 1.2 s later GoBack runs, then a fixed wait. Afterwards it polls
		/// until the tiles view is inactive, and only then calls the down callback and sets
		/// Disabled.
		/// </summary>
		private IEnumerator DoLandScoreAnimation(float zoomTime, Vector3 localZoomPos, int badgeNumber, bool shouldLand, bool storyPageNewlyComplete)
		{
			_storyPageNewlyComplete = storyPageNewlyComplete;
			
			ToggleInputsBlocked(true);
			_director.ToggleInputsBlocked(true);
			_director.ToggleGridLines(false);
			
			_director.DoLandScoreAnimation(zoomTime, localZoomPos, _levelSelectButton, _levelScoreIcon, badgeNumber, shouldLand);

			_colorSelection.StopAnims();
			
			yield return new WaitForSeconds(zoomTime * 0.6f);
			
			if (!_isARMode)
				PuzzleLayout.MoveUIPanelOut(_UIPanel, 0.5f);
			
			ToggleLetterboxing(false, true);
			
			yield return new WaitForSeconds(zoomTime * RESET_NUMBER_SPEED);
			
			if (!_isARMode)
				SoundProxy.Instance.PlaySFXOnce("paper_landing", 0.2f, 1.8f);
			
			if (shouldLand)
			{
				yield return new WaitForSeconds(1.2f);
				
				GoBack();
				yield return new WaitForSeconds(PuzzleView.END_SCORE_LAND_TIME);
			}
			else
			{
				yield return new WaitForSeconds(1.2f);
				GoBack();
				yield return new WaitForSeconds(0.5f);
			}

			GameObject puzzleParent = _director.GetTilesView().gameObject;
			while (puzzleParent.activeInHierarchy)
			{
				yield return new WaitForEndOfFrame();
			}
			
			yield return new WaitForEndOfFrame();
			
			if (_transitionCallbackDown != null)
			{
				_transitionCallbackDown(shouldLand);
				_transitionCallbackDown = null;
			}

			State = LevelScreenState.Disabled;
		}

		public void OnPuzzleComplete(int moveCount, float zoomTime, Vector3 localZoomPos)
		{
			// Ignored unless Playing, so a second completion event can't score twice.
			if (State != LevelScreenState.Playing) return;
			
			if (_playMode == LevelPlayMode.Play)
			{
				AdvertManager.Instance.RequestInterstitial();
			}
			
			if (_playMode == LevelPlayMode.Play || _playMode == LevelPlayMode.AR)
			{
				State = LevelScreenState.CompleteWrapping;
				
				//Check if this is the end of a story pack
				bool inProgress = false;
				// Story page completion is read before saving, so newPageComplete below is true
				// only when this score completes the page.
				if (_levelInfo.Type == LevelType.Story)
				{
					inProgress = SaveLoadManager.Instance.StoryPageCompleteFor(_levelInfo);
				}

				int newScore = SaveLoadManager.Instance.ScoreBadgeForCount(moveCount, _levelInfo.MoveCount);
				int oldScore = SaveLoadManager.Instance.ScoreBadgeForGUID(_levelInfo.GetScoreGUID(), _levelInfo.MoveCount);

				// A badge of 3 is the top score in this code. It marks endless levels completed
				// even on a repeat.
				if (newScore == 3)
				{
					if (_levelInfo.Type == LevelType.EndlessNormal || _levelInfo.Type == LevelType.EndlessDifficult)
					{
						SaveLoadManager.Instance.EndlessSaveData().SetCompleted(_levelInfo.GUID);
					}
					
				}
				//If user has made a perfect score...
				if (newScore == 3 && newScore != oldScore)
				{
					SaveLoadManager.Instance.SetScoreFor(_levelInfo.GetScoreGUID(), moveCount);
					
					
					//End less doesnt have any save data relating to the amount of complets, so skip it

					if (_levelInfo.Type == LevelType.EndlessNormal || _levelInfo.Type == LevelType.EndlessDifficult)
					{
						
					}
					else
					{
						SaveLoadManager.Instance.SaveLevelComplete(_levelInfo.Type);
					}
					_levelInfo.IncrementCompletes();
				}

				bool newPageComplete = false;
				if (!inProgress && _levelInfo.Type == LevelType.Story)
				{
					newPageComplete = SaveLoadManager.Instance.StoryPageCompleteFor(_levelInfo);
				}
				
				AnalyticsManager.Instance.LevelPerfect(_levelInfo, ((newScore > oldScore) && (newScore >1)));
				
				// Example: old 2 and new 3 lands and may report a new page. 2 and 2 lands with no
				// page. A new score of 1, or one below the old score, plays the animation without
				// landing. OnlineSelf levels never land.
				if (newScore > oldScore && newScore > 1)
				{
					StartCoroutine(DoLandScoreAnimation(zoomTime, localZoomPos, newScore, _levelInfo.Type == LevelType.OnlineSelf ? false : true, newPageComplete));
				}
				else if (newScore == oldScore && newScore > 1)
				{
					StartCoroutine(DoLandScoreAnimation(zoomTime, localZoomPos, newScore, _levelInfo.Type == LevelType.OnlineSelf ? false : true, false));
				}
				else
				{
					StartCoroutine(DoLandScoreAnimation(zoomTime, localZoomPos, newScore, false, false));
				}

			}
			else if (_playMode == LevelPlayMode.Proof)
			{
				// Proof completion offers to publish with the move count filled into "[NUM]". Yes
				// stores it as par along with the moves. No reloads the level for another try.
				OverlayManager.Instance.QueueOverlay( new OverlayInfo(
					ScriptLocalization.Get("_POPT_PUBMOVE").Replace("[NUM]",moveCount + string.Empty),
						ScriptLocalization.Get("_POPM_PUBMOVE").Replace("[NUM]",moveCount + string.Empty), 
						new[] {ScriptLocalization.Get("_POPB_PUBMOVENO"), ScriptLocalization.Get("_POPB_PUBMOVEYES")}, 
					delegate(int b)
					{
						if (b == 1)
						{
							_levelInfo.MoveCount = moveCount;
							_levelInfo.Moves = _director.GetTakenMoves(); 
							DoPublish();
						}
						else
						{	
							SetLevel();
						}
					}));
			}
		}

		private void DoPublish()
		{
			// LocalWorkshop levels are uploaded. Success deletes the local copy and flags
			// EventPublishComplete for the next Update. Failure offers retry (0) or Home.
			// AdminEdit levels are saved locally and the screen goes back.
			if (_playMode == LevelPlayMode.Proof)
			{
				if (_levelInfo.Type == LevelType.LocalWorkshop)
				{
					AnalyticsManager.Instance.PublishUploading();
					
					SingletonPrefab<OnlineManager>.Instance.UploadUserLevelInfo(_levelInfo, delegate(bool s) {
						if(s){
							SaveLoadManager.Instance.DeleteUserLevel(_levelInfo.GUID);
							_publishComplete = true;

							//Analytics publish success
							AnalyticsManager.Instance.PublishSuccess();
						}
						else{
							
							OverlayManager.Instance.QueueOverlay( new OverlayInfo(
								ScriptLocalization.Get("_POPT_PUBLISHERROR"),
								ScriptLocalization.Get("_POPM_PUBLISHERROR"), 
								new string[]{ ScriptLocalization.Get("_POPB_TRYAGAIN"), ScriptLocalization.Get("_POPB_CLOSE")}, 
								delegate(int again){
									if(again==0){
										DoPublish();
									}else{
										OnPressedHome();
									}
								}));
						}
					});	
				}
				else if (_levelInfo.Type == LevelType.AdminEdit)
				{
					SaveLoadManager.Instance.SaveAdminEditInfo(_levelInfo);
					GoBack();
				}
			}
		}

		private void HandlePuzzleLanded()
		{
			//Sticker claimed from pack, show new pack
			if (_levelInfo.Type == LevelType.Story && _storyPageNewlyComplete && EventNewPackCompleted != null)
			{
				EventNewPackCompleted(_levelInfo.StoryPage);
			}

			// Completing an online, daily or favourite level checks for a beaten user level. Any
			// other type clears that record.
			bool onlineLevel = _levelInfo.Type == LevelType.OnlineLatest || _levelInfo.Type == LevelType.OnlinePopular ||
							   _levelInfo.Type == LevelType.OnlineSelf || _levelInfo.Type == LevelType.OnlineUser ||
							   _levelInfo.Type == LevelType.DailyChallenge || _levelInfo.Type == LevelType.Favourites;
			if (onlineLevel)
			{
				SaveLoadManager.Instance.CheckBeatUserLevel();
			}
			else
			{
				SaveLoadManager.Instance.ClearBeatUserLevel();
			}
			
			if (EventStickerLanded != null)
				EventStickerLanded();
		}
		
		private void ColorSelectTutorialComplete()
		{
			StartCoroutine(_tutorial.SelectTileTutorialSequence());
		}
		
		private void ToggleTestModeEnabled(bool enabled)
		{
			// Keeps the Test button's gate and the label's alpha in step.
			_testModeDisabled = !enabled;
			_items._testModeTextCanvas.alpha = enabled ? 1f : DISABLED_ALPHA;
		}

		/// <summary>
		/// While painting, any solver is aborted because the grid changed and its result no longer
		/// applies; a new one solves the changed grid.
		/// </summary>
		private void OnPuzzleChanged(PuzzleModel puzzle)
		{
			if (_playMode == LevelPlayMode.EditPainting)
			{
				DestroySolver();

				if (puzzle != null)
				{
					// "..." stays as the target until the solver's finish event replaces it.
					SetTargetMoveCount("...");
					_CurrentSolver = new SolverASync { ThePuzzle = puzzle };
					_CurrentSolver.EventJobFinished += OnSolverUpdated;
					_CurrentSolver.Start(this);
				}
			}
		}

		private void OnSolverUpdated()
		{
			if (_CurrentSolver != null)
			{
				// Shows the best solution's length, or "!" when BestMoves is null.
				Move[] moves = _CurrentSolver.BestMoves;
				
				if (moves != null)
				{
					SetTargetMoveCount(string.Empty + moves.Length);
				}
				else
				{
					SetTargetMoveCount("!");
				}
			}
		}

		private void ShowAIAsHints()
		{
			if (_CurrentSolver != null)
			{
				Move[] moves = _CurrentSolver.BestMoves;
				if (moves != null)
				{
					List<TakenMove> takenMoves = new List<TakenMove>();
					for (int i = 0; i < moves.Length; i++)
					{
						// Solver colours are shifted up by one to match the director's numbering,
						// where SetActiveColor(0) is used by the remove-colour tool.
						takenMoves.Add(new TakenMove(moves[i].TheNode.Location, moves[i].TheColor + 1));
					}

					_hintManager.SetMoves(takenMoves);
					
					OverlayManager.Instance.QueueOverlay(new OverlayInfo("HintsPopup", new SObject()), new PopupSettings(PopupAnim.VerticalMoveFade));
				}
			}
		}
		
		public Vector3 GetHintButtonScreenPosition()
		{
			// Screen positions come from UICamera, so callers can place overlays on the hint or
			// reset button.
			return UICamera.WorldToScreenPoint(_items._hintsButtonPlayMode.position);
		}

		public Transform GetHintButtonTransform()
		{
			return _items._hintsButtonPlayMode;
		}

		public Vector3 GetResetButtonScreenPosition()
		{
			return UICamera.WorldToScreenPoint(_items._resetButtonPlayMode.position);
		}

		public Transform GetResetButtonTransform()
		{
			return _items._resetButtonPlayMode;
		}

		private void ReplayTutorialCallback(int index)
		{
			// Index 0 replays the story tutorial from its colour-select step. GoBack later marks
			// it complete.
			if (index == 0)
			{
				_replayingTutorial = true;
				Tutorial.Instance.ResetStoryTutorial();
				_tutorial.ShowColourSelectTutorial(ColorSelectTutorialComplete);
			}
		}
		
		private void HandleTutorialMoveRequest(System.Action<int,int> callback)
		{
			if (callback != null)
			{
				// Answers the tutorial with the number of moves taken and the level index.
				callback(_director.GetTakenMoves().Count, _levelIndex);
			}
		}
		
		private void ShowSpecialPaletteTutorial(Transform specialTab)
		{
			_tutorial.ShowSpecialPaletteTutorial(specialTab, UICamera);
		}

		private void WaitForColourSwitchTutorial(System.Action callback)
		{
			StartCoroutine(WaitForColourSwitch(callback));
		}
		
		private IEnumerator WaitForColourSwitch(System.Action callback)
		{
			// The tutorial's colour-switch step continues 0.2 s after it asks.
			yield return new WaitForSeconds(0.2f);
			
			if (callback != null) callback();
		}

		/// <summary>
		/// Blocks this screen's buttons for two end-of-frame waits.
		/// </summary>
		private IEnumerator BlockInputsForOneFrame()
		{
			ToggleInputsBlocked(true);
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			ToggleInputsBlocked(false);
		}

		private void ToggleInputsBlocked(bool blocked)
		{
			_inputsBlocked = blocked;
		}

		private void OnEnable()
		{
			// Unity runs Awake before OnEnable, so _items and _tutorial already exist here.
			// Without a director, nothing is wired.
			if (_director == null) return;
			
			for (int i = 0; i < _items._editModeButtons.Length; i++)
			{
				_items._editModeButtons[i].EventButtonPressed += ButtonPressed;
			}
			for (int i = 0; i < _items._testModeButtons.Length; i++)
			{
				_items._testModeButtons[i].EventButtonPressed += ButtonPressed;
			}

			// The tips button is wired only with hints on and the extra reset button only with
			// hints off, matching what Awake and SetPanelLayout make visible.
			if (MainConfig.HINTS_ENABLED && _items._tipsButton != null)
				_items._tipsButton.EventButtonPressed += ButtonPressed;
			if (_items._modeButton != null) _items._modeButton.EventButtonPressed += ButtonPressed;
			if (_items._homeButton != null) _items._homeButton.EventButtonPressed += ButtonPressed;

			if (!MainConfig.HINTS_ENABLED && LayoutHelper.IsIphoneX() && _resetButton2 != null)
			{
				Debug.Log("<color=aqua>REGISTERING</color>");
				_resetButton2.EventButtonPressed += ButtonPressed;
			}
			
			_colorSelection.EventColorSelected += HandleColorSelected;
			if (_extraPalettes != null)
			{
				_extraPalettes.EventPaletteSelected += EventPaletteSelected;
				_extraPalettes.EventReadyForSpecialPaletteTutorial += ShowSpecialPaletteTutorial;
			}
			_director.EventMoveCountUpdated += SetCurrentMoveCount;
			_director.EventPuzzleChanged += OnPuzzleChanged;
			_director.EventPuzzleComplete += OnPuzzleComplete;
			_director.EventEditMade += HandleEditMade;
			_director.EventPuzzleLanded += HandlePuzzleLanded;
			_director.EventMoveOverLimitTaken += HandleMoveOverLimitTaken;

			_items._toolsButtons.EventButtonPressed += ButtonPressed;
			_items._removeColorButton.EventButtonPressed += RemoveColorButtonPressed;
			
			if (_tutorial != null)
			{
				_tutorial.InputsBlocked += ToggleInputsBlocked;
				_tutorial.RequestMoveCount += HandleTutorialMoveRequest;
				_tutorial.ReadyForColourSwitch += WaitForColourSwitchTutorial;
			}
		}

		private void OnDisable()
		{
			// Disabling aborts any solver so no finish event arrives while the screen is off.
			DestroySolver();

			if (_items._editModeButtons != null)
			{
				for (int i = 0; i < _items._editModeButtons.Length; i++)
				{
					_items._editModeButtons[i].EventButtonPressed -= ButtonPressed;
				}
			}
			if (_items._testModeButtons != null)
			{
				for (int i = 0; i < _items._testModeButtons.Length; i++)
				{
					_items._testModeButtons[i].EventButtonPressed -= ButtonPressed;
				}
			}

			if (MainConfig.HINTS_ENABLED && _items._tipsButton != null)
				_items._tipsButton.EventButtonPressed -= ButtonPressed;
			if (_items._modeButton != null) _items._modeButton.EventButtonPressed -= ButtonPressed;
			if (_items._homeButton != null) _items._homeButton.EventButtonPressed -= ButtonPressed;


			if (!MainConfig.HINTS_ENABLED && LayoutHelper.IsIphoneX() && _resetButton2 != null)
			{
				_resetButton2.EventButtonPressed -= ButtonPressed;
			}
			
			if (_colorSelection != null)
			{
				_colorSelection.EventColorSelected -= HandleColorSelected;
			}
			if (_extraPalettes != null)
			{
				_extraPalettes.EventPaletteSelected -= EventPaletteSelected;
				_extraPalettes.EventReadyForSpecialPaletteTutorial -= ShowSpecialPaletteTutorial;
			}
			if (_director != null)
			{
				_director.EventMoveCountUpdated -= SetCurrentMoveCount;
				_director.EventPuzzleComplete -= OnPuzzleComplete;
				_director.EventEditMade -= HandleEditMade;
				_director.EventPuzzleLanded -= HandlePuzzleLanded;
				_director.EventMoveOverLimitTaken -= HandleMoveOverLimitTaken;
			}

			_items._toolsButtons.EventButtonPressed -= ButtonPressed;
			_items._removeColorButton.EventButtonPressed -= RemoveColorButtonPressed;
			
			if (_tutorial != null)
			{
				_tutorial.InputsBlocked -= ToggleInputsBlocked;
				_tutorial.RequestMoveCount -= HandleTutorialMoveRequest;
				_tutorial.ReadyForColourSwitch -= WaitForColourSwitchTutorial;
			}
		}

		private void DestroySolver()
		{
			if (_CurrentSolver != null)
			{
				// The handler is unhooked before Abort, so an aborted job can't update the target
				// text.
				_CurrentSolver.EventJobFinished -= OnSolverUpdated;
				_CurrentSolver.Abort();
				_CurrentSolver = null;
			}
		}

		private bool EditMode(LevelPlayMode playMode)
		{
			return playMode == LevelPlayMode.EditOptions || playMode == LevelPlayMode.EditPainting || playMode == LevelPlayMode.EditTest;
		}

		private void ToggleLetterboxing(bool visible, bool onComplete = false)
		{
			// Each bar's running tween is killed first, so quick show and hide calls don't fight.
			// Showing runs slower and with delays. A hide with onComplete set moves the bottom bar
			// after 0.2 s instead of 0.5 s.
			_topBar.DOKill();
			_topBar.DOLocalMoveY(visible ? 971.6f : 1100, visible ? 1f : 0.5f).SetEase(Ease.InQuad);
			
			_topFadeBar.DOKill();
			_topFadeBar.DOFade(visible ? 1f : 0f, visible ? 0.5f : 0.1f).SetDelay(visible ? 0.7f : 0f).SetEase(Ease.InQuad);
			
			_bottomBar.DOKill();
			_bottomBar.DOLocalMoveY(visible ? -39.13f : -44.67f, 0.5f).SetDelay(visible ? 0.3f : onComplete ? 0.2f : 0.5f).SetEase(Ease.InQuad);

			// Hiding in EditOptions also switches the bottom fade off.
			if (_playMode == LevelPlayMode.EditOptions && _bottomFadeBar != null && !visible)
			{
				ToggleBottomFade(visible);
			}
		}
		
		private void ToggleBottomFade(bool visible)
		{
			if (_bottomFadeBar != null)
			{
				_bottomFadeBar.enabled = visible;
			}
		}
	}
}
