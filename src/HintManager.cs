/*
 * Sells and displays hint moves for the current puzzle level. Bought hint counts are stored per
 * level GUID, and credits are stored through SaveLoadManager; each purchase removes
 * HINT_COST_IN_CREDITS, while admin-edit and local-workshop levels skip payment and treat every
 * hint as owned. Selected hints become a queue of move indexes, which coroutines show one at a
 * time after the puzzle's transition queue empties. The puzzle's hint-mode callback,
 * CurrentHintComplete, moves on to the next queued index or offers a mini popup for the following
 * hint. When earlier hints cannot be shown in the current puzzle state, a reset overlay restarts
 * the level first; SetMoves must come before Init, which reads the move count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using KamiHints;
using KamiModel;
using LandeTor;

public class HintManager : MonoBehaviour {
	/// <summary>
	/// Number of hint moves on offer, taken at Init from the trimmed move list.
	/// </summary>
	public int HintsPossible { get; private set; }
	/// <summary>
	/// Hints bought for this level; it is reloaded from storage by GetNumHintsUsed and raised by
	/// one per purchase.
	/// </summary>
	public int HintsAvailable { get; private set; }
	public int Credits { get; private set; }

	[Header("References")]
	[SerializeField] private Transform _hintsGraphicParent = null;
	[SerializeField] private GameObject _hintTargetPrefab = null;
	[SerializeField] private GameObject _hintLinePrefab = null;
	[SerializeField] private GameObject _hintArrowPrefab = null;
	[SerializeField] private Camera _uiCamera = null;

	private HintDisplay _hintDisplay;
	private LevelDirector _levelDirector;
	private LevelScreen _levelScreen;
	/// <summary>
	/// Move being shown now; its location and color drive the puzzle's hint mode and the display.
	/// </summary>
	private TakenMove _activeHint;
	private PaletteController _paletteController;
	/// <summary>
	/// Hint moves in order, capped at MAXIMUM_HINTS; null until SetMoves, which is what HasMoves
	/// reports.
	/// </summary>
	private List<TakenMove> _hints;
	private LevelInfo _currentLevelInfo;
	/// <summary>
	/// Indexes still to be shown, consumed from the front.
	/// </summary>
	private List<int> _hintQueue;
	private List<Coroutine> _hintRoutines;
	/// <summary>
	/// Index of the hint most recently shown or about to be shown; -1 before any.
	/// </summary>
	private int _hintIndex = -1;

	/// <summary>
	/// Set once a hint has been shown since the last Reset; ShowHintRange uses it to decide whether
	/// a reset is needed.
	/// </summary>
	private bool _seenHint;
	/// <summary>
	/// Guard that keeps two queued-hint coroutines from starting together; it is cleared 0.1 s
	/// after a hint starts, or by CancelHints.
	/// </summary>
	private bool _waitingToShow;
	/// <summary>
	/// How many hints, counted from index 0, to queue after a reset.
	/// </summary>
	private int _maxHintToShow;
	/// <summary>
	/// Purchases waiting for AddMultipleHintsForThisLevel, which zeroes it after running.
	/// </summary>
	private int _queuedHintsToAdd;

	/// <summary>
	/// Builds the HintDisplay child at load so that SetPuzzle and the show routines can use it.
	/// </summary>
	private void Awake() {
		GameObject hintDisplay = new GameObject("HintDisplay");
		hintDisplay.transform.SetParent(transform);
		_hintDisplay = hintDisplay.AddComponent<HintDisplay>();

		_hintDisplay.Init(_hintsGraphicParent, _hintTargetPrefab, _hintLinePrefab, _hintArrowPrefab, _uiCamera);
	}

	public void Init() {
		Credits = GetCredits();
		HintsAvailable = GetNumHintsUsed();
		HintsPossible = GetPossibleHints();
	}

	public bool HasMoves() {
		return _hints != null;
	}

	public void CancelHints() {
		StopAllCoroutines();
		_waitingToShow = false;
		HideHint();
	}

	public void SetMoves(List<TakenMove> moves) {
		// Moves beyond MAXIMUM_HINTS are dropped.
		_hints = moves.Take(MainConfig.MAXIMUM_HINTS).ToList();
	}

	public void SetPuzzle(LevelDirector director, PaletteController paletteController, ColorSelection colorSelection, LevelInfo levelInfo, LevelScreen levelScreen) {
		_levelDirector = director;
		_currentLevelInfo = levelInfo;
		_levelScreen = levelScreen;
		_paletteController = paletteController;
		_hintDisplay.SetPuzzle(director, colorSelection);
	}

	private void ShowQueuedHint() {
		if (_hintQueue == null || _hintQueue.Count == 0) {
			return;
		}
		StartCoroutine(WaitForWaveToShowQueuedHint());
	}

	/// <summary>
	/// A call made while another is waiting exits at once. Otherwise the routine polls each frame
	/// until no transition is active, pops the front index, and starts ShowHint for it with a fresh
	/// routine list.
	/// </summary>
	private IEnumerator WaitForWaveToShowQueuedHint() {
		if (_waitingToShow) {
			yield break;
		}
		_waitingToShow = true;

		PuzzleModel puzzle = _levelDirector.GetPuzzle();
		while (puzzle.TransitionManager.ActiveQueue.Count > 0) {
			yield return new WaitForEndOfFrame();
		}

		_hintIndex = _hintQueue[0];
		_activeHint = _hints[_hintIndex];
		_seenHint = true;
		_hintQueue.RemoveAt(0);

		_hintRoutines = new List<Coroutine>();
		_hintRoutines.Add(StartCoroutine(ShowHint(_hintIndex)));

		// The guard stays set for 0.1 s after the hint starts, so a call in that window is
		// ignored.
		yield return new WaitForSeconds(0.1f);
		_waitingToShow = false;
	}

	/// <summary>
	/// An index at or past the owned count is a purchase: it is refused with callback(0) when
	/// credits are below 1, and otherwise bought and reported to analytics. An owned index is shown
	/// again, alone for a Mini arrival or together with all hints before it, and the callback gets
	/// 1.
	/// </summary>
	public void HintSelected(int index, HintArrivalType arrivalType, System.Action<int> callback = null) {
		//if they didn't go through the purchase overlay, but still don't have enough credits to buy, just don't do anything
		if (AbstractSingleton<SaveLoadManager>.Instance.GetCredits() < 1 && index >= GetNumHintsUsed()) {
			Debug.LogWarning("<color=red>GET SOME CREDITS, SUCKA</color>");
			if (callback != null) {
				callback(0);
			}
			return;
		}

		if (index >= GetNumHintsUsed()) {
			ShowNewHint(index);
			AbstractSingleton<AnalyticsManager>.Instance.HintUsed(index, arrivalType, _currentLevelInfo);
		} else {
			ShowHintRange(index, arrivalType == HintArrivalType.Mini);
		}

		if (callback != null) {
			callback(1);
		}
	}

	/// <summary>
	/// Always resets the level first, then buys what is missing and shows hints 0 through index.
	/// For example, index 3 with 2 owned sets _maxHintToShow to 4 and _queuedHintsToAdd to 2. Only
	/// the credit balance is checked here.
	/// </summary>
	public void ResetThenHintSelected(int index, HintArrivalType arrivalType, System.Action<int> callback = null) {
		//if they didn't go through the purchase overlay, but still don't have enough credits to buy, just don't do anything
		if (AbstractSingleton<SaveLoadManager>.Instance.GetCredits() < 1) {
			Debug.LogWarning("<color=red>GET SOME CREDITS, SUCKA</color>");
			if (callback != null) {
				callback(0);
			}
			return;
		}

		AbstractSingleton<AnalyticsManager>.Instance.HintUsed(index, arrivalType, _currentLevelInfo);
		_maxHintToShow = index + 1;
		_queuedHintsToAdd = _maxHintToShow - HintsAvailable;
		ResetAndShow();

		SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, null);
		if (callback != null) {
			callback(1);
		}
	}

	public void ShowHintsAfterReset() {
		ShowNewHint(_hintIndex);
	}

	/// <summary>
	/// Works out how many hints to buy (index 4 with 2 used means 3), then picks one of three paths
	/// by how far the puzzle has progressed.
	/// </summary>
	private void ShowNewHint(int index) {
		_queuedHintsToAdd = index + 1 - GetNumHintsUsed();
		PuzzleModel puzzle = _levelDirector.GetPuzzle();
		int lastSeenHint = puzzle.GetLastSeenHint();
		if (puzzle.IsReadyForHint(index)) {
			//all previous hints have been shown, so just add all the new ones and show them one-by-one
			AddMultipleHintsForThisLevel();
			// After buying, only the newest owned hint is queued; with the counts above,
			// HintsAvailable becomes 5 and hint 4 is queued.
			SetHintQueue(HintsAvailable - 1, 1);
			ShowQueuedHint();
			SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, null);
		} else if (index > lastSeenHint && puzzle.IsReadyForHint(lastSeenHint + 1)) {
			//we are in a wave after one that had hints, so show the first one we haven't, and then all new ones
			AddMultipleHintsForThisLevel();
			// The unpaid hints through index are bought; the queue runs from the first unseen
			// hint through index.
			SetHintQueue(lastSeenHint + 1, index - lastSeenHint);
			ShowQueuedHint();
			SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, null);
		} else {
			//reset, plus add all new ones
			_maxHintToShow = index + 1;
			// No purchase happens yet; the pending count is spent by ResetCompleteAddAndShowAll,
			// which is handed to the reset overlay.
			_queuedHintsToAdd = _maxHintToShow - HintsAvailable;

			ShowResetOverlay(ResetCompleteAddAndShowAll);
			SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, null);
		}
	}

	private void ShowHintRange(int index, bool justOne = false) {
		//queue hints up to and including this one
		if (justOne) {
			SetHintQueue(index, 1);
		} else {
			SetHintQueue(0, index + 1);
		}

		//show hints
		PuzzleModel puzzle = _levelDirector.GetPuzzle();
		// Hints are shown straight away only when the puzzle is ready for the first unseen hint
		// and either no hint has been seen since Reset, a single hint was asked for, or the level
		// is an editor level.
		if (puzzle.IsReadyForHint(puzzle.GetLastSeenHint() + 1) && (!_seenHint || justOne || EditorAIHints())) {
			//they have no more steps to hints they've already seen, so just show them as they've been added
			//OR this is a mini popup, so just show that one even if not all previous have been seen
			ShowQueuedHint();
		} else {
			//not all previous hints have been seen. So ask them if they want to reset and see them all
			ShowResetOverlay(ShowQueuedHint);
		}

		//dismiss purchase overlay
		SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, null);
	}

	/// <summary>
	/// Replaces any earlier queue with the consecutive indexes startIndex through startIndex +
	/// count - 1; a count of 0 or less leaves it empty.
	/// </summary>
	private void SetHintQueue(int startIndex, int count) {
		_hintQueue = new List<int>();
		for (int i = startIndex; i < startIndex + count; i++) {
			_hintQueue.Add(i);
		}
	}

	public int GetCredits() {
		// Editor and workshop levels report -1 and do not read storage.
		if (EditorAIHints()) {
			return -1;
		}

		Credits = AbstractSingleton<SaveLoadManager>.Instance.GetCredits();
		return Credits;
	}

	public int GetNumHintsUsed() {
		if (EditorAIHints()) {
			// Editor and workshop levels count every hint as already owned, so selecting one never
			// charges.
			return GetPossibleHints();
		}

		if (_currentLevelInfo == null) {
			return 0;
		}

		HintsAvailable = AbstractSingleton<SaveLoadManager>.Instance.GetNumHintsForLevel(_currentLevelInfo.GUID);
		return HintsAvailable;
	}

	public int GetPossibleHints() {
		return _hints.Count;
	}

	public void AddCredits(int credits) {
		AbstractSingleton<SaveLoadManager>.Instance.AddCredits(credits);
	}

	public void RemoveCredits(int creditsToRemove) {
		AbstractSingleton<SaveLoadManager>.Instance.RemoveCredits(creditsToRemove);
	}

	public int GetActiveColour() {
		return _paletteController.ActiveColor;
	}

	public void Reset() {
		if (_levelDirector.WaitingToComplete) {
			_levelDirector.CancelCompletion();
		}
		_seenHint = false;
		CancelHints();
	}

	public bool LevelCompleting() {
		if (_levelDirector == null) {
			return false;
		}
		return _levelDirector.WaitingToComplete;
	}

	/// <summary>
	/// Makes _queuedHintsToAdd purchases whatever from is, since from only shifts the loop range;
	/// the total is saved once and the count is zeroed. A count of 0 or less buys nothing but still
	/// saves.
	/// </summary>
	private void AddMultipleHintsForThisLevel(int from = 0) {
		for (int i = from; i < from + _queuedHintsToAdd; i++) {
			AddHint();
		}

		SaveHints();
		_queuedHintsToAdd = 0;
	}

	private void AddHint() {
		// Each purchase costs HINT_COST_IN_CREDITS and adds one owned hint.
		RemoveCredits(MainConfig.HINT_COST_IN_CREDITS);
		HintsAvailable++;
	}

	private void SaveHints() {
		AbstractSingleton<SaveLoadManager>.Instance.SaveHintsForLevel(_currentLevelInfo.GUID, HintsAvailable);
	}

	/// <summary>
	/// Reset callback: buys the pending hints, then queues indexes 0 through _maxHintToShow - 1 to
	/// be shown in order.
	/// </summary>
	private void ResetCompleteAddAndShowAll() {
		AddMultipleHintsForThisLevel(HintsAvailable);
		SetHintQueue(0, _maxHintToShow);
		ShowQueuedHint();
	}

	private void ShowAllHints() {
		SetHintQueue(0, HintsAvailable);
		ShowQueuedHint();
	}

	/// <summary>
	/// Puts the puzzle into hint mode for this move, with CurrentHintComplete as its completion
	/// callback, then plays the step display followed by the tile flash. Both routines are recorded
	/// so that CancelHintRoutines can stop them.
	/// </summary>
	private IEnumerator ShowHint(int index) {
		_levelDirector.GetPuzzle().SetHintMode(_activeHint.Location, _activeHint.Color, index, CurrentHintComplete);

		var step = StartCoroutine(_hintDisplay.ShowStep(_activeHint, index));
		_hintRoutines.Add(step);
		yield return step;

		var tileFlash = StartCoroutine(_hintDisplay.FlashTile(_activeHint));
		_hintRoutines.Add(tileFlash);
		yield return tileFlash;

		_hintRoutines.Clear();
	}

	private void CancelHintRoutines() {
		if (_hintRoutines != null) {
			for (int i = 0; i < _hintRoutines.Count; i++) {
				if (_hintRoutines[i] != null) {
					StopCoroutine(_hintRoutines[i]);
				}
			}
		}

		if (_activeHint != null && _hintDisplay != null) {
			_hintDisplay.CancelFlash(_activeHint);
		}
	}

	private void HideHint() {
		if (_hintDisplay != null) {
			_hintDisplay.HideHint();
		}
	}

	/// <summary>
	/// Clears the display and running routines. If indexes remain queued, it waits out the
	/// transitions and shows the next one. With an empty queue, it offers the next hint through a
	/// mini popup when more hints exist, nothing is waiting, and the level has at least
	/// MIN_MOVE_COUNT_BEFORE_MINI_HINT_PROMPT moves.
	/// </summary>
	private void CurrentHintComplete() {
		HideHint();
		CancelHintRoutines();

		if (_hintQueue.Count > 0) {
			// Peeks without removing; WaitForWaveToShowQueuedHint pops it.
			_hintIndex = _hintQueue[0];
			StartCoroutine(WaitForWave(ShowQueuedHint, _hintIndex));
		} else if (_hintIndex + 1 < _hints.Count && !_waitingToShow && _hints.Count >= MainConfig.MIN_MOVE_COUNT_BEFORE_MINI_HINT_PROMPT) {
			StartCoroutine(WaitForWave(ShowMiniPopup, _hintIndex + 1));
		}
	}

	private void ShowMiniPopup() {
		// Skipped while a queued hint is about to be shown; the popup receives the next index
		// under "hint".
		if (_waitingToShow) {
			return;
		}
		SObject popupData = new SObject();
		popupData.AddInt("hint", _hintIndex + 1);
		SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("MiniNextHintsPopup", popupData), new PopupSettings(PopupAnim.Fade, false, true));
	}

	/// <summary>
	/// Waits one frame, then polls until transitions finish; if the puzzle stops being ready for
	/// nextHint during that wait, the callback is dropped. When no transition is active, the
	/// callback runs without a readiness check.
	/// </summary>
	private IEnumerator WaitForWave(System.Action callback, int nextHint) {
		yield return new WaitForEndOfFrame();

		PuzzleModel puzzle = _levelDirector.GetPuzzle();
		while (puzzle.TransitionManager.ActiveQueue.Count > 0) {
			if (!puzzle.IsReadyForHint(nextHint)) {
				//if the next wave is going to loss or us the animation for our next before we get there, then just stop
				//the shows don't matter anymore
				yield break;
			}

			yield return new WaitForEndOfFrame();
		}

		callback();
	}

	private void ShowResetOverlay(System.Action callback) {
		OverlayInfo overlayInfo = new OverlayInfo(ScriptLocalization.Get("_POPT_RESETPUZ"),
												  ScriptLocalization.Get("_POPM_RESETPUZ"),
												  new string[] { ScriptLocalization.Get("_POPB_RESETPUZ"), ScriptLocalization.Get("_POPB_CANCEL") },
												  (int story) => {
													  // Button 0 is the reset choice; any other choice
													  // closes with no action. On reset, callback is
													  // passed to ResetLevel.
													  if (story == 0) {
														  Reset();
														  _levelScreen.ResetLevel(callback);
													  }
												  });
		SingletonPrefab<OverlayManager>.Instance.QueueOverlay(overlayInfo, new PopupSettings(PopupAnim.VerticalMoveFade));
	}

	private void ResetAndShow() {
		Reset();
		_levelScreen.ResetLevel(ResetCompleteAddAndShowAll);
	}

	public bool EditorAIHints() {
		// For admin-edit and local-workshop levels, credits read as -1 and all hints count as
		// owned.
		if (_currentLevelInfo != null && (_currentLevelInfo.Type == LevelType.AdminEdit || _currentLevelInfo.Type == LevelType.LocalWorkshop)) {
			return true;
		}
		return false;
	}

	public void PurchasingPopup(string message, string body, System.Action<int> callback, HintArrivalType via, int hintIndex = -1) {
		SObject popupData = new SObject();
		popupData.AddString("body", body);
		popupData.Add<System.Action<int>>("callback", callback);
		popupData.AddString("message", message);
		popupData.Add<HintArrivalType>("via", via);
		popupData.Add<LevelInfo>("level", _currentLevelInfo);
		// A hint index is included only when one is given (0 or above).
		if (hintIndex > -1) {
			popupData.AddInt("hint", hintIndex);
		}
		// Any open overlay is dismissed before the purchase popup is queued.
		SingletonPrefab<OverlayManager>.Instance.DismissCurrentOverlay(true, null);
		SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("HintsPurchasingPopup", popupData), new PopupSettings(PopupAnim.VerticalMoveFade, false));

	}
}
