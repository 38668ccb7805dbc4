/*
 * Drives the workshop level-select screen, which switches between the player's local workshop
 * levels in Private mode and their own online levels in Published mode. Awake may lock the screen
 * behind a demo overlay until the full game is unlocked. Loading the screen and changing mode
 * refresh the user info bar, which also moves the mode buttons and level layout. Level-info
 * buttons lead to duplicate, delete, publish or delete-published flows, most of which act in
 * overlay callbacks. Coroutines set the shared _inputsBlocked flag to freeze input during timed
 * transitions.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Parse;
using I2.Loc;

namespace LandeTor
{
	public class WorkshopScreen : AbstractLevelSelectScreen
	{
		[SerializeField] private UIButton _editButton;
		[SerializeField] private UserInfoBar _userInfoBar;
		[SerializeField] private Transform _modeButtonsParent;
		[SerializeField] private GameObject _resetLine;
		[SerializeField] private Sprite _homeSprite;
		[SerializeField] private Sprite _backSprite;
		[SerializeField] private Image _backButtonImage;
		[SerializeField] private GameObject _emptyPublishedText;

		/// <summary>
		/// Whether the active pages layout is in edit mode. The edit button flips it, and pressing
		/// a level button resets it to false.
		/// </summary>
		private bool _editMode;

		/// <summary>
		/// Both IDs are created lazily in GetLevelListID and then reused. The published ID keeps
		/// the user ID that was present when it was first built, or none if nobody was logged in.
		/// </summary>
		private LevelListID _userLevelListID;
		private LevelListID _workshopLevelListID;

		private LockedLevelsOverlay _lockedOverlay;
		/// <summary>
		/// Set by the LoginSuccess callback and consumed by Update, which clears it and applies the
		/// registration.
		/// </summary>
		private bool _loginSuccess;

		protected override void Awake()
		{
			base.Awake();

			AbstractSingleton<AnalyticsManager>.Instance.ModeChanged(AnalyticsManager.ModeOption.Editor);

			// The screen is locked only when the full game is not unlocked and the demo config
			// excludes the workshop. The overlay then reports an unlock through
			// HandleFullGameUnlocked.
			if(!AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked() && !DemoConfig.WORKSHOP_INCLUDED)
			{
				_levelsLocked = true;

				_lockedOverlay = new LockedLevelsOverlay();
				_lockedOverlay.Init(_layoutParent.parent, 0f);
				_lockedOverlay.ToggleOverlay(LockedOverlayType.DemoGame, true, 1f);
				_lockedOverlay.EventFullGameUnlocked += HandleFullGameUnlocked;

				Transform overlay = _lockedOverlay.GetOverlay().transform;
				// The logged-in offset is about 120 units lower. This matches the shift
				// ConfigureUserInfoBar applies to the level layout when the info bar is shown.
				overlay.localPosition = new Vector3(0f, SingletonPrefab<OnlineManager>.Instance.CurrentlyLoggedIn ? -162.2f : -42.6f, -5f);
			}

			_transitioner.InitBackButton(_homeSprite, _backSprite, _backButtonImage);
		}

		protected override void Update()
		{
			base.Update();

			// The flag is cleared first, so marking the account registered and showing the
			// username run once per successful login.
			if(_loginSuccess)
			{
				_loginSuccess = false;

				AbstractSingleton<SaveLoadManager>.Instance.SetRegisteredAccount(true);
				_userInfoBar.SetUsername( ParseUser.CurrentUser.Get<string>("username" ), true );
			}
		}

		/// <summary>
		/// Clears the lock so mode changes and the edit button work again, then offers any pending
		/// tutorial.
		/// </summary>
		private void HandleFullGameUnlocked()
		{
			_levelsLocked = false;

			ShowTutorials();
		}

		public override void OnScreenLoaded(SObject data = null)
		{
			base.OnScreenLoaded(data);

			ConfigureUserInfoBar();

			// A locked screen skips tutorials here and shows them from HandleFullGameUnlocked
			// instead.
			if(AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked())
				ShowTutorials();
		}

		private void ShowTutorials()
		{
			// At most one tutorial starts. The workshop step takes priority, and the palette step
			// is checked only when the workshop step is not due.
			if(SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.WorkshopOpenPuzzle))
				StartCoroutine(ShowOpenLevelTutorial(TutorialStep.WorkshopOpenPuzzle));
			else if(SingletonPrefab<Tutorial>.Instance.ShouldShowStep(TutorialStep.PaletteOpenPuzzle))
				StartCoroutine(ShowOpenLevelTutorial(TutorialStep.PaletteOpenPuzzle));
		}

		protected override LevelType GetLevelType()
		{
			return LevelType.LocalWorkshop;
		}

		protected override void OpenLevel(LevelInfo levelInfo, LevelPlayMode playMode = LevelPlayMode.Play)
		{
			base.OpenLevel(levelInfo, playMode);
			// The reset line is visible only when the opened level is one of the user's own online
			// levels.
			_resetLine.SetActive(levelInfo.Type == LevelType.OnlineSelf);
		}

		public override LevelListID GetLevelListID()
		{
			// Published mode lists the current user's online levels, keyed by the user's object ID
			// when someone is logged in. Every other mode uses the local workshop list.
			if(_mode == LevelSelectMode.Published)
			{
				if(_userLevelListID == null)
				{
					SObject lvlListData = new SObject();
					if(ParseUser.CurrentUser != null)
						lvlListData.AddString("user", ParseUser.CurrentUser.ObjectId);
						
					_userLevelListID = new LevelListID(LevelType.OnlineSelf, lvlListData);
				}

				return _userLevelListID;
			}

			if(_workshopLevelListID == null)
			{
				_workshopLevelListID = new LevelListID(LevelType.LocalWorkshop);
			}
			return _workshopLevelListID;
		}

		protected override void HandleModeChanged(LevelSelectMode mode, bool overrideInputs)
		{
			// Ignores a switch to the current mode. It also ignores any switch while inputs are
			// blocked or levels are locked, unless overrideInputs is true.
			if(_mode == mode || (_inputsBlocked && !overrideInputs) || (_levelsLocked && !overrideInputs))
				return;

			// In the no-explore demo, a mode change that passes the checks above is refused with
			// an information overlay.
			if(CodeManager.Instance.CodeDemoNoExplore())
			{
				SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
					new OverlayInfo(ScriptLocalization.Get("_SECT_PUBLISHED"), 
					ScriptLocalization.Get("_DEMO_FEATURE"), 
					new string[] {ScriptLocalization.Get("_POPB_OKAY")}));
				return;
			}
			
			base.HandleModeChanged( mode, overrideInputs );
			ConfigureUserInfoBar();
		}

		protected override void ToggleCorrectModeButton(LevelSelectMode mode)
		{
			base.ToggleCorrectModeButton(mode);
			
			// The edit button shows only in Private mode, and any mode other than Published hides
			// the empty-published notice.
			ToggleEditButton(mode == LevelSelectMode.Private);

			if(mode != LevelSelectMode.Published)
				_emptyPublishedText.SetActive(false);
		}

		protected override void AddPagesLayoutComponent(GameObject levelLayout)
		{
			// Replaces the layout array with one editable pages layout added to the given object.
			_pagesLayouts = new IPagesLayout[] { levelLayout.AddComponent<EditablePagesLayout>() };
		}

		protected override void HandleLevelButtonPressed(LevelSelectButton button)
		{
			base.HandleLevelButtonPressed( button );

			// Pressing any level button leaves edit mode on the active layout.
			_editMode = false;
			(_activeLayout as PagesLayout).ToggleEditMode(_editMode);
		}

		protected override void NumLevelsSet(int numLevels)
		{
			// Published mode never turns the edit button on.
			if(_mode == LevelSelectMode.Published)
				return;

			// The button shows only when numLevels is at least 3. For example, 3 gives 2 >= 2 and
			// shows it, while 2 gives 1 and hides it.
			ToggleEditButton( (numLevels - 1) >= 2) ;
		}

		private IEnumerator ShowOpenLevelTutorial(TutorialStep step)
		{
			// Inputs stay blocked for 1.5 seconds before the tutorial points at the first puzzle.
			_inputsBlocked = true;

			yield return new WaitForSeconds(1.5f);
			_inputsBlocked = false;

			PagesLayout layout = _activeLayout as PagesLayout;
			// The first button's position goes from menu-camera world space to screen space, then
			// into the tutorial camera's world space. The negated x of that point is passed to
			// ShowStep.
			Vector3 puzzlePosition = layout.GetButton(0,0).transform.position;
			puzzlePosition = FindObjectOfType<AllRendering>().MenuCamera.WorldToScreenPoint(puzzlePosition);
			puzzlePosition = SingletonPrefab<Tutorial>.Instance.GetCamera().ScreenToWorldPoint(puzzlePosition);

			SingletonPrefab<Tutorial>.Instance.ShowStep(step, -puzzlePosition.x);
		}

		private void ConfigureUserInfoBar()
		{
			if(SingletonPrefab<OnlineManager>.Instance.CurrentlyLoggedIn)
			{
				_userInfoBar.gameObject.SetActive(true);
				// Logged-in layout puts the mode buttons 165 units lower (589 versus 754) and the
				// level layout 120 units lower (-97 versus 23), making room for the info bar.
				_modeButtonsParent.transform.localPosition = new Vector3( 0f, 589f, 0f );
				_layoutParent.transform.localPosition = new Vector3( 0f, -97f, 0f );

				var rank =  AbstractSingleton<SaveLoadManager>.Instance.GetActiveRank();
				
				string username = string.Empty;
				// The level count comes from the online-latest list and favourites from the last
				// stored count, both formatted for display.
				string levels = NumberFormat.Format(AbstractSingleton<SaveLoadManager>.Instance.GetLevelsComplete(LevelType.OnlineLatest));
				string favourites = NumberFormat.Format(AbstractSingleton<SaveLoadManager>.Instance.GetLastFavouritesCount());
				
				ParseUser.CurrentUser.TryGetValue<string>( "username", out username );
				
				_userInfoBar.SetUserInfo( username, levels, favourites, rank );
				_userInfoBar.AssignButtonCallback( UserButtonPressed );
			}
			else
			{
				_userInfoBar.gameObject.SetActive(false);
				_modeButtonsParent.transform.localPosition = new Vector3( 0f, 754f, 0f );
				_layoutParent.transform.localPosition = new Vector3( 0f, 23f, 0f );
			}
		}

		private void UserButtonPressed(OnlineUserCache user)
		{
			// Only an unregistered account is offered the register popup, and only after the
			// connection check reports success. Registered accounts get no response here.
			if(!AbstractSingleton<SaveLoadManager>.Instance.IsAccountRegistered())
			{
				SingletonPrefab<OnlineManager>.Instance.VerifyConnectionWithPopups(true, s => 
				{
					if(s)
						SingletonPrefab<OnlineManager>.Instance.ShowRegisterTempAccountPopup(LoginSuccess);

				}, false, true );
			}
		}

		private void LoginSuccess(bool success)
		{
			_loginSuccess = success;
		}

		private void HandleEditButtonPressed()
		{
			// The edit toggle is ignored while a level is in focus or the screen is locked.
			if(_focusMode || _levelsLocked) 
				return;

			ToggleEditMode();
		}

		private void ToggleEditMode()
		{
			_editMode = !_editMode;
			(_activeLayout as PagesLayout).ToggleEditMode(_editMode);
		}

		private void ToggleEditButton(bool enabled)
		{
			_editButton.gameObject.SetActive(enabled);
		}

		/// <summary>
		/// Runs when the level screen raises its publish-complete event, subscribed in
		/// RegisterEvents.
		/// </summary>
		private void PublishLevel()
		{
			StartCoroutine(DelayPublish());
		}

		private IEnumerator DelayPublish()
		{
			// Inputs stay blocked for the whole return to the published list, including the
			// tutorial delay.
			_inputsBlocked = true;

			_emptyPublishedText.SetActive(false);

			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();

			 // Restores the menu and its camera. It switches to Published with the override,
			 // because inputs are blocked here and the change would otherwise be ignored. Then it
			 // leaves focus and unloads the level back to the position and scale it opened from.
			 _menuContent.SetActive(true);
			 _puzzleCamera.SetMenuActive(true);
			 _puzzleCamera.FadeTo(0f, 1, 0.3f);
			 HandleModeChanged(LevelSelectMode.Published, true);
			 Unfocus();
			 _levelScreen.UnloadLevel(_lastPosition, _lastScale, true);

			yield return new WaitForSeconds(1f);

			// Exactly one published level counts as a first publish, which shows the username
			// tutorial after a further half second.
			int numLevels = AbstractSingleton<SaveLoadManager>.Instance.GetTotal(_userLevelListID);
			if(numLevels == 1)
			{
				yield return new WaitForSeconds(0.5f);
				SingletonPrefab<Tutorial>.Instance.ShowStep(TutorialStep.Username);
			}
			_inputsBlocked = false;
		}

		protected override void HandleLevelInfoButtonPressed(LevelInfoButton button)
		{
			// The base class handles the button first. Each case below acts only while a level is
			// in focus.
			base.HandleLevelInfoButtonPressed( button );

			switch(button)
			{
			case LevelInfoButton.Duplicate:
				if(_focusMode && LevelInFocus != null)
				{
					// Published levels are copied into the workshop by a coroutine that switches
					// modes. Private levels are duplicated in the current layout after leaving
					// focus.
					if(_mode == LevelSelectMode.Published)
						StartCoroutine(DuplicatePublishedRoutine());
					else
					{
						//duplicate
						HandleHomeButtonPressed(false);
						(_activeLayout as PagesLayout).DuplicateLevel(_buttonInFocus);
					}
				}
				break;

			case LevelInfoButton.Delete:
				// Asks for confirmation. Only button index 0, Delete, removes the focused level.
				if(_focusMode && LevelInFocus != null && LevelInFocus != null)
				{
					SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
						new OverlayInfo(ScriptLocalization.Get("_POPT_DELETEWARN"), 
							ScriptLocalization.Get("_POPM_DELETEWARN"), 
							new string[] {ScriptLocalization.Get("_POPB_DELETE"), ScriptLocalization.Get("_POPB_CANCEL")},
							delegate(int y) { if(y == 0) DeleteFocusLevel(); 
						}));
				}
				break;

			case LevelInfoButton.Publish:
				if(_focusMode && LevelInFocus != null && LevelInFocus != null) //publish
				{
					if(CodeManager.Instance.CodeDemoNoExplore())
					{
						SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPB_PUBLISH"), ScriptLocalization.Get("_DEMO_FEATURE"), new string[] {ScriptLocalization.Get("_POPB_OKAY")}));
						return;
					}

					// Local workshop levels go through the upload limit and readiness checks,
					// while admin-edit levels open in Proof mode directly. Other level types do
					// nothing.
					if(LevelInFocus.Type == LevelType.LocalWorkshop)
					{
						// Count stays 0 when no user is logged in or the user has no LevelsCount
						// value. Reaching MainConfig.MAXIMUM_UPLOADS blocks the publish.
						int count = 0;
						if( ParseUser.CurrentUser != null && !ParseUser.CurrentUser.TryGetValue<int>( "LevelsCount", out count) )
							count = 0;

						if(count >= MainConfig.MAXIMUM_UPLOADS)
						{
							//Show overlay for number of puzzles reached
							SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
								new OverlayInfo(ScriptLocalization.Get("_POPT_PUBLIMIT"), 
									ScriptLocalization.Get("_POPM_PUBLIMIT"), 
									new string[] { ScriptLocalization.Get("_POPB_OKAY") } ));
							return;
						}
					
						if(LevelInFocus.CheckReadyForPublish())
						{
							// Analytics records the publish start whether or not the connection
							// succeeds. Only when connected does the confirm overlay appear, where
							// button 1 opens the level in Proof mode to set a score.
							SingletonPrefab<OnlineManager>.Instance.VerifyConnectionWithPopups(true, connected => 
							{
								AbstractSingleton<AnalyticsManager>.Instance.PublishStarted();
								if(connected)
								{
									SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
										new OverlayInfo(ScriptLocalization.Get("_LS_PUBLISH"), 
											ScriptLocalization.Get("_POPM_SETSCORE"), 
											new string[] {ScriptLocalization.Get("_POPB_CANCEL"), ScriptLocalization.Get("_POPB_SETSCORE")},
											delegate(int u) { if(u == 1 && LevelInFocus != null) OpenLevel(LevelInFocus, LevelPlayMode.Proof); 
										}));
								}
								
							}, false, true);
						}
					}
					else if(LevelInFocus.Type == LevelType.AdminEdit)
						OpenLevel(LevelInFocus, LevelPlayMode.Proof);
				}
				break;
			case LevelInfoButton.DeletePublished:
				if(_focusMode && LevelInFocus != null && LevelInFocus != null)
				{
					// After confirmation the level is deleted online. On success this only sets
					// _deleteFocusLevel.
					SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
						new OverlayInfo(ScriptLocalization.Get("_POPT_DELETEPUBWARN"), 
							ScriptLocalization.Get("_POPM_DELETEPUBWARN"), 
							new string[] {ScriptLocalization.Get("_POPB_DELETE"), ScriptLocalization.Get("_POPB_CANCEL")},
							delegate(int y) { if(y == 0) SingletonPrefab<OnlineManager>.Instance.DeletePublishedLevel(LevelInFocus.GUID, s => { if(s) _deleteFocusLevel = true; }); 
						}));
				}
				break;
			}
		}

		private IEnumerator DuplicatePublishedRoutine()
		{
			// The clone is taken before leaving focus, while _buttonInFocus still holds the
			// published level.
			LevelInfo levelToCopy = _buttonInFocus.LevelInfo.CloneForWorkshop();

			HandleHomeButtonPressed(false);

			_inputsBlocked = true;

			// Waits for the unfocus, switches to Private, waits again, then adds the copy to the
			// workshop layout.
			yield return new WaitForSeconds(0.5f);
			
			//switch to workshop
			HandleModeChanged(LevelSelectMode.Private);

			yield return new WaitForSeconds(0.2f);

			(_activeLayout as PagesLayout).AddLevel(levelToCopy);

			_inputsBlocked = false;
		}

		private void HandleNumPuzzlesUpdated(int numPuzzles)
		{
			// The empty notice shows only when the published list reports zero puzzles.
			_emptyPublishedText.SetActive(numPuzzles == 0);
		}

		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			_editButton.onClick.AddListener(HandleEditButtonPressed);
			// Completing a publish in the level screen leads to DelayPublish through PublishLevel.
			_levelScreen.EventPublishComplete += PublishLevel;

			(_activeLayout as PagesLayout).EventNumPuzzlesUpdated += HandleNumPuzzlesUpdated;
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			_editButton.onClick.RemoveListener(HandleEditButtonPressed);
			_levelScreen.EventPublishComplete -= PublishLevel;

			// The unlock handler exists only when Awake created the locked overlay.
			if(_lockedOverlay != null)
				_lockedOverlay.EventFullGameUnlocked -= HandleFullGameUnlocked;

			(_activeLayout as PagesLayout).EventNumPuzzlesUpdated -= HandleNumPuzzlesUpdated;
		}
	}
}
