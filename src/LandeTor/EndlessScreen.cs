/*
 * Shows one endless-mode puzzle as a single reusable tile, opens it in the shared level screen,
 * and on return reads the endless save data to decide whether the streak goes on. Control runs
 * from LoadPuzzle to WaitForPuzzle, which polls the download and marks the puzzle active. A tile
 * press then goes to OpenLevel and the level screen, and CloseTransitionComplete either loads the
 * next puzzle or leaves the same one on the tile. The input handlers share the _loading,
 * _isLevelUp and _inputsBlocked flags to refuse presses during a download, while a level is open,
 * or once a screen change or rank popup has started.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using I2.Loc;

namespace LandeTor
{
	/// <summary>
	/// Endless (challenge) mode: one online puzzle at a time that the player has not solved yet.
	/// A perfect solve adds to the streak and brings the next puzzle; any other finish ends the
	/// streak and the same puzzle stays. An unfinished puzzle is kept as the active one, so it
	/// comes back next time.
	/// </summary>
	public class EndlessScreen : AbstractScreen
	{
		[SerializeField] private LevelScreen _levelScreen;
		[SerializeField] private ColliderButton _backButton;
		[SerializeField] private ColliderButton _rankButton;
		[SerializeField] private Transform _levelParent;
		[SerializeField] private GameObject _levelPrefab;
		[SerializeField] private TextMeshProUGUI _streakText;
		[SerializeField] private TextMeshProUGUI _bestStreakText;
		[SerializeField] private TextMeshProUGUI _messageText;

		/// <summary>
		/// Static, so one list is shared by every instance of this screen and is created only on
		/// the first load.
		/// </summary>
		private static LevelListOnlineEndless _levelList;

		private AllRendering _puzzleCamera;
		private Photobooth _photobooth;
		private DailyLevel _tile;
		private Vector3 _puzzlePosition;
		/// <summary>
		/// The scale the puzzle opens at; the same value goes back to UnloadLevel so the puzzle
		/// closes to matching size. Awake swaps in a smaller scale on iPhone X layouts.
		/// </summary>
		private Vector3 _puzzleScale = new Vector3(0.786f, 0.77f, 0.786f);
		private bool _inputsBlocked;
		private bool _isLevelUp;
		private bool _contentLoaded;
		private bool _loading;

		public bool IsLevelUp { get { return _isLevelUp; } }

		protected override void Awake()
		{
			_puzzleCamera = FindObjectOfType<AllRendering>();

			if (LayoutHelper.IsIphoneX())
			{
				_puzzleScale = new Vector3(0.739f, 0.724f, 1f);
			}

			OnScreenCreated();
		}

		public override void OnScreenLoaded(SObject data = null)
		{
			base.OnScreenLoaded(data);

			_photobooth = AbstractSingleton<Photobooth>.Instance;
			UpdateStreakTexts();
			LoadPuzzle();
		}

		/// <summary>
		/// Asks the endless list for the puzzle to show: the active one if there is one, else a new
		/// one not yet solved.
		/// </summary>
		private void LoadPuzzle()
		{
			// _loading is true only while WaitForPuzzle is polling, so a load asked for then is
			// dropped rather than starting a second wait.
			if (_loading)
			{
				return;
			}

			if (_levelList == null)
			{
				_levelList = new LevelListOnlineEndless(false);
			}

			LevelInfo[] levels = _levelList.GetLevels(0, 1, this, LevelType.EndlessNormal);
			// A null or empty result counts as no puzzle and ends in the failure overlay below.
			LevelInfo level = levels != null && levels.Length > 0 ? levels[0] : null;

			// The tile is built only once and is reused for every later puzzle. It is built before
			// the null-level check, so a failed load still leaves a tile ready for a retry.
			if (_tile == null)
			{
				// Without a prefab an empty object is used, and the tile component and collider
				// are added to it below.
				GameObject go = _levelPrefab != null ? Instantiate(_levelPrefab) : new GameObject();
				go.name = "EndlessPuzzle";
				go.SetActive(true);
				go.transform.SetParent(_levelParent != null ? _levelParent : transform, false);
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one;

				_tile = go.GetComponent<DailyLevel>();
				if (_tile == null)
				{
					_tile = go.AddComponent<DailyLevel>();
				}
				if (go.GetComponent<Collider2D>() == null)
				{
					BoxCollider2D box = go.AddComponent<BoxCollider2D>();
					box.size = new Vector2(DailyLevelsLayout.DAILY_WIDTH * 0.9f, DailyLevelsLayout.DAILY_WIDTH * 0.9f);
				}

				_tile.EventButtonPressed += HandleTilePressed;
				_tile.EventFavouriteToggled += HandleFavouriteToggled;
			}

			if (level == null)
			{
				ShowLoadFailed();
				return;
			}

			_tile.InitDay(1, level, _puzzleCamera != null ? _puzzleCamera.MenuCamera : null, _photobooth, this);
			StartCoroutine(WaitForPuzzle(level));
		}

		private IEnumerator WaitForPuzzle(LevelInfo level)
		{
			_loading = true;
			SetMessage(ScriptLocalization.Get("_DOWNLOADING"));

			// Any state other than Loading ends the wait, but only Loaded counts as success.
			while (level.IsLoaded == LevelInfo.LoadState.Loading)
			{
				yield return new WaitForEndOfFrame();
			}

			_loading = false;

			if (level.IsLoaded != LevelInfo.LoadState.Loaded)
			{
				ShowLoadFailed();
				yield break;
			}

			SetMessage(string.Empty);
			// Kept as the active puzzle until it is solved, so leaving does not skip it.
			AbstractSingleton<SaveLoadManager>.Instance.EndlessSaveData().SetActivePuzzle(level.GUID);

			// _contentLoaded is never reset, so OnScreenContentLoaded is reported once per screen,
			// whether the first load succeeds or fails.
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				OnScreenContentLoaded();
			}
		}

		private void ShowLoadFailed()
		{
			_loading = false;
			SetMessage(string.Empty);

			if (!_contentLoaded)
			{
				_contentLoaded = true;
				OnScreenContentLoaded();
			}

			// Overlay button 0 retries the load; any other button leaves for the main menu.
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(
				ScriptLocalization.Get("_POPT_NOCONNECTION"),
				ScriptLocalization.Get("_POPM_NOCONNECTION"),
				new[] { ScriptLocalization.Get("_POPB_TRYAGAIN"), ScriptLocalization.Get("_POPB_CLOSE") },
				button =>
				{
					if (button == 0)
					{
						LoadPuzzle();
					}
					else
					{
						GoBack();
					}
				}));
		}

		private void HandleTilePressed(DailyLevel tile)
		{
			// Presses are ignored while a puzzle downloads, while a level is open, or after a
			// screen change or rank popup has blocked input.
			if (_inputsBlocked || _loading || _isLevelUp || tile.LevelInfo == null)
			{
				return;
			}

			if (tile.LevelInfo.IsLoaded != LevelInfo.LoadState.Loaded || !AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				return;
			}

			OpenLevel(tile.LevelInfo);
		}

		private void OpenLevel(LevelInfo levelInfo)
		{
			AbstractSingleton<SoundProxy>.Instance.PlaySFX("paper_pickup", 0.2f, 0, false, false);

			if (AbstractSingleton<SaveLoadManager>.Instance.GetDisableMusicInLevel())
				AbstractSingleton<SoundProxy>.Instance.MuteMusic();
			else
				AbstractSingleton<SoundProxy>.Instance.ToggleInGame(true);

			// Both flags stay set until CloseTransitionComplete clears them.
			_isLevelUp = true;
			_inputsBlocked = true;
			// The tile's position is stored so UnloadLevel can shrink the puzzle back to the same
			// spot.
			_puzzlePosition = _tile.transform.position;
			_tile.FadeHeart(false);

			_levelScreen.LoadLevel(levelInfo, _puzzlePosition, _puzzleScale, _tile, _tile.GetScoreIcon(), -1, LevelPlayMode.Play, LevelLoadComplete, null, CloseTransitionComplete);
		}

		private void LevelLoadComplete()
		{
			StartCoroutine(OneFrameDelayLoadComplete());
		}

		private IEnumerator OneFrameDelayLoadComplete()
		{
			yield return new WaitForEndOfFrame();
			_tile.ToggleHideWhenUsed(true);
			if (_puzzleCamera != null)
			{
				_puzzleCamera.FadeTo(1, 1, 0.1f);
			}
		}

		public void CloseLevel(bool deleted)
		{
			// A close request that arrives while the level screen is still animating in is
			// dropped, not queued; it must be pressed again.
			if (_levelScreen.DirectorAnimatingIn())
			{
				return;
			}

			AbstractSingleton<SoundProxy>.Instance.UnmuteMusic();
			AbstractSingleton<SoundProxy>.Instance.ToggleInGame(false);

			_levelScreen.UnloadLevel(_puzzlePosition, _puzzleScale, deleted);
			if (_puzzleCamera != null)
			{
				_puzzleCamera.FadeTo(0, 1, 0.3f);
			}
		}

		/// <summary>
		/// A perfect solve has been recorded as completed by the level screen; the streak goes on
		/// and the next puzzle comes. A finish short of perfect ends the streak.
		/// </summary>
		private void CloseTransitionComplete(bool wasCompleted)
		{
			_isLevelUp = false;
			_inputsBlocked = false;
			_tile.FadeHeart(true);

			LevelInfo level = _tile.LevelInfo;
			EndlessSaveData saveData = AbstractSingleton<SaveLoadManager>.Instance.EndlessSaveData();
			// Success is read from the save data rather than from wasCompleted. A perfect solve
			// gives completed and solved, so the ad, new streak texts and the next puzzle follow.
			// A finish short of perfect gives completed but not solved, so the streak resets and
			// the same tile returns. Leaving unfinished gives neither, so the streak is kept and
			// the tile returns.
			bool solved = level != null && saveData.HasCompleted(level.GUID);

			if (wasCompleted)
			{
				// The interstitial follows any finish, whether perfect or not.
				AbstractSingleton<AdvertManager>.Instance.ShowInterstitial();
			}

			if (solved)
			{
				UpdateStreakTexts();
				// A newly earned endless rank shows its popup and blocks this screen's input.
				CheckForEndlessRanks();
				// The finished puzzle is toggled off before LoadPuzzle puts the next one on the
				// same tile.
				_levelScreen.TogglePuzzle(false);
				LoadPuzzle();
				return;
			}

			if (wasCompleted)
			{
				saveData.ResetStreak();
				UpdateStreakTexts();
			}

			_levelScreen.TogglePuzzle(false);
			_tile.ToggleHideWhenUsed(false);
		}

		private void CheckForEndlessRanks()
		{
			RankEntry? rank;
			if (AbstractSingleton<SaveLoadManager>.Instance.CheckForEndlessRanks(out rank) && rank.HasValue)
			{
				_inputsBlocked = true;
				new RankAnywhere().Appear(rank.Value, RankPage.Endless);
			}
		}

		private void HandleFavouriteToggled(DailyLevel tile, bool favourited)
		{
			if (_inputsBlocked || tile.LevelInfo == null)
			{
				return;
			}

			// The shown star count moves by one straight away, before the save manager records the
			// favourite.
			tile.LevelInfo.NumStars += favourited ? 1 : -1;
			AbstractSingleton<SaveLoadManager>.Instance.SetIsFavourite(tile.LevelInfo, favourited, true);
			AbstractSingleton<SoundProxy>.Instance.PlaySFX(favourited ? "favourite" : "unfavourite", 0.5f, 0, false, false);
			tile.ToggleFavourite(favourited);
		}

		private void UpdateStreakTexts()
		{
			EndlessSaveData saveData = AbstractSingleton<SaveLoadManager>.Instance.EndlessSaveData();

			if (_streakText != null)
			{
				_streakText.text = NumberFormat.Format(saveData.GetNumComplete());
			}
			if (_bestStreakText != null)
			{
				_bestStreakText.text = NumberFormat.Format(saveData.GetHighestStreak());
			}
		}

		private void SetMessage(string message)
		{
			if (_messageText != null)
			{
				_messageText.text = message;
			}
		}

		private void Update()
		{
			// With a level open, Escape closes it first; a second Escape leaves the screen.
			if (AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI) && Input.GetKeyDown(KeyCode.Escape))
			{
				if (_isLevelUp)
				{
					CloseLevel(false);
				}
				else
				{
					BackButtonPressed();
				}
			}
		}

		private void BackButtonPressed()
		{
			if (_inputsBlocked)
			{
				return;
			}

			AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[1], SoundProxy.BUTTON_VOLUME);
			GoBack();
		}

		private void GoBack()
		{
			// Input stays blocked from here on, so a further press cannot request a second screen.
			_inputsBlocked = true;
			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen), TransitionType.SlideFromTop);
		}

		private void RankButtonPressed()
		{
			if (_inputsBlocked)
			{
				return;
			}

			// The rank screen opens only once an endless rank is held; otherwise the press does
			// nothing.
			if (AbstractSingleton<SaveLoadManager>.Instance.GetHighestEndlessRank().HasValue)
			{
				_inputsBlocked = true;

				SObject data = new SObject();
				data.Add("StartPage", RankPage.Endless);
				AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(RankScreen), TransitionType.SlideFromTop, data);
			}
		}

		private void OnEnable()
		{
			_backButton.EventButtonPressed += BackButtonPressed;
			_rankButton.EventButtonPressed += RankButtonPressed;
			_levelScreen.EventBackButtonPressed += CloseLevel;

			// The tile subscribes when it is created, so removing before adding keeps exactly one
			// subscription per event across enables.
			if (_tile != null)
			{
				_tile.EventButtonPressed -= HandleTilePressed;
				_tile.EventFavouriteToggled -= HandleFavouriteToggled;
				_tile.EventButtonPressed += HandleTilePressed;
				_tile.EventFavouriteToggled += HandleFavouriteToggled;
			}
		}

		private void OnDisable()
		{
			_backButton.EventButtonPressed -= BackButtonPressed;
			_rankButton.EventButtonPressed -= RankButtonPressed;
			_levelScreen.EventBackButtonPressed -= CloseLevel;

			// The tile may not exist yet if the screen is disabled before its first load.
			if (_tile != null)
			{
				_tile.EventButtonPressed -= HandleTilePressed;
				_tile.EventFavouriteToggled -= HandleFavouriteToggled;
			}
		}
	}
}
