/*
 * Settings screen of the home menu. InitialiseValues loads the saved volume, toggles and user name
 * into the widgets, and the back button writes them back, applying graphics and palette changes
 * only when they differ. Login, logout and temporary registration go through OnlineManager popups
 * and ParseUser, with the login result picked up in Update. An info sub-menu opened by the credits
 * button blocks inputs and disables three button colliders until it closes. The public button
 * handlers return early while _inputsBlocked is set or UI input is not allowed.
 */
using UnityEngine;
using UnityEngine.UI;
using KamiYield;
using Parse;

namespace LandeTor
{
	//-------------------------------------------------------------------------
	public class SettingsMenu : HomepageMenu
	{
		//-------------------------------------------------------------------------
		public delegate void LoginEvent();
		/// <summary>
		/// Raised at the end of every LogOut so listeners can refresh their login state.
		/// </summary>
		public event LoginEvent EventRefreshLogin;

		//-------------------------------------------------------------------------
		[SerializeField] private Text _userName;
		[SerializeField] private Slider _volumeSlider;
		[SerializeField] private Toggle _lowPowerToggle;
		[SerializeField] private Toggle _colourBlindToggle;
		[SerializeField] private Toggle _enableMusicToggle;
		[SerializeField] private GameObject _loggedInItems;
		[SerializeField] private GameObject _loggedOutItems;
		[SerializeField] private GameObject _restoreButton;
        [SerializeField] private ColliderButton _creditsButton;
        [SerializeField] private ColliderButton _arButton;
        [SerializeField] private ColliderButton _gcButton;
        [SerializeField] private HomepageMenu _infoMenu;

        [SerializeField] private GameObject _logoutButton;
        [SerializeField] private GameObject _registerButton;

        private BoxCollider2D _creditsButtonCollider;
        private BoxCollider2D _arButtonCollider;
        private CircleCollider2D _musicToggleCollider;

        /// <summary>
        /// Set by LoginComplete and consumed by the next Update.
        /// </summary>
        private bool _loginSuccess;

		//-------------------------------------------------------------------------
		private void Awake()
		{
            // Cached so the info sub-menu can switch these off while it is open.
            _creditsButtonCollider = _creditsButton.GetComponent<BoxCollider2D>();
            _arButtonCollider = _arButton.GetComponent<BoxCollider2D>();
            _musicToggleCollider = _enableMusicToggle.GetComponent<CircleCollider2D>();

			// Restore is shown only for unpaid codes; the HATCH_VERSION branch below and non-iOS
			// player builds then hide it again.
			_restoreButton.SetActive(!CodeManager.Instance.CodeIsPaidFor());
            _gcButton.gameObject.SetActive(!CodeManager.Instance.CodeHideGameCenter());

            //Modify based on the build platform
            if (MainConfig.HATCH_VERSION) 
            {
                //Disable basically everything for hatch, purchasing/social/ar are all disabled
                _restoreButton.SetActive(false);
                _gcButton.gameObject.SetActive(false);
                _arButton.gameObject.SetActive(false);
            }
            else if (Application.platform != RuntimePlatform.IPhonePlayer && !Application.isEditor) 
            {
                _restoreButton.gameObject.SetActive(false);
            }
            
		}
		
		//-------------------------------------------------------------------------
		public override void InitialiseValues()
		{
			// States load before the register buttons are set, and GetSaveStates may itself log
			// out when no user is signed in.
			GetSaveStates();
			ToggleRegisteredButton();
			base.InitialiseValues();
		}
		
		//-------------------------------------------------------------------------
        public override void FadeIn()
        {
            base.FadeIn();
            // Closing the info menu here means each fade-in starts with it hidden and with inputs
            // and colliders re-enabled.
            HandleCreditsMenuClosed(null);
        }

        //-------------------------------------------------------------------------
		public void LogOutButtonPressed()
		{
			if(_inputsBlocked || !InputManager.Instance.InputAllowed(InputType.UI))
			{
				return;
			}
			
			LogOut();
		}
		
		//-------------------------------------------------------------------------
		public void LogInButtonPressed()
		{
			if(_inputsBlocked || !InputManager.Instance.InputAllowed(InputType.UI))
			{
				return;
			}
			
			LogIn();
		}
		
		//-------------------------------------------------------------------------
		public void RegisterButtonPressed()
		{
			if(_inputsBlocked || !InputManager.Instance.InputAllowed(InputType.UI))
			{
				return;
			}
			
			RegisterTemporaryUser();
		}

		public void RestorePurchasesPressed()
		{
			if(_inputsBlocked || !InputManager.Instance.InputAllowed(InputType.UI))
			{
				return;
			}

			// For admins, the full game and palette tiers 1 to 3 are unlocked locally before the
			// store restore runs.
			if(AdminSettings.GetIsAdmin()){
				SaveLoadManager.Instance.UnlockFullGame();
				SaveLoadManager.Instance.UnlockPaletteTier(1);
				SaveLoadManager.Instance.UnlockPaletteTier(2);
				SaveLoadManager.Instance.UnlockPaletteTier(3);
			}

			// Inputs stay blocked behind the connecting overlay for a fixed 5 seconds, whatever
			// the restore returns; a Purchaser must exist in the scene.
			_inputsBlocked = true;
			OverlayManager.Instance.QueueOverlay(new OverlayInfo("KamiPopupConnecting"));
			FindObjectOfType<Purchaser>().RestorePurchases();
			
			// Invoke finds CloseLoading by name, so renaming that method stops the overlay from
			// closing.
			Invoke("CloseLoading", 5f);
		}
		 
		//-------------------------------------------------------------------------
		void CloseLoading()
		{
			// Dismisses whichever overlay is current after the 5 seconds, then unblocks inputs.
			OverlayManager.Instance.DismissCurrentOverlay();
			_inputsBlocked = false;
		}

        #region Protected Methods
        //-------------------------------------------------------------------------
        protected override void HandleBackButtonPressed()
        {
        	if(_inputsBlocked || !InputManager.Instance.InputAllowed(InputType.UI))
			{
				return;
			}
			
            // Settings are saved only on leaving through the back button.
            SetSaveStates() ;

			base.HandleBackButtonPressed();
        }
        #endregion

        #region Private Methods
        //-------------------------------------------------------------------------
        private void LogIn()
        {
        	// The login popup opens only if the connection check succeeds; its result goes to
        	// LoginComplete.
        	OnlineManager.Instance.VerifyConnectionWithPopups(true, (s) => 
        	{
				if(s)
				{
					OnlineManager.Instance.ShowRegisterLoginPopup(LoginComplete);
				}
			});
        }
        
		//-------------------------------------------------------------------------
		private void LoginComplete(bool success)
		{
			_loginSuccess = success;
		}
		
		//-------------------------------------------------------------------------
		private void Update()
		{
			// Only a success is acted on: the account is marked registered, logged-in items are
			// shown with the register button forced off, and the widgets are reloaded. A failure
			// leaves the flag false and changes nothing.
			if(_loginSuccess)
			{
				_loginSuccess = false;

				SaveLoadManager.Instance.SetRegisteredAccount(true);
				SetLoggedInOptions(true,true);
				GetSaveStates();
				

			}
		}
        
        //-------------------------------------------------------------------------
        private void LogOut()
        {
        	// Sign-out is not awaited, and the local UI and tutorial reset below run whether or
        	// not a user existed.
        	if(ParseUser.CurrentUser != null)
			{
				ParseUser.LogOutAsync();
				SaveLoadManager.Instance.SetRegisteredAccount(false);
			}
			
			
			
			SetLoggedInOptions(false);
			// Logging out also marks the username tutorial step unseen and stores a favourite
			// count of 0.
			Tutorial.Instance.SetStepUnseen(TutorialStep.Username);
			SaveLoadManager.Instance.ResetTutorialSeen(TutorialSection.Username);
			SaveLoadManager.Instance.SetLastFavouriteCount(0);
			
			if(EventRefreshLogin != null)
			{
				EventRefreshLogin();
			}
        }
        
		//-------------------------------------------------------------------------
		private void SetLoggedInOptions(bool loggedIn, bool forceSetRegistered = false)
		{
			// The published count is reset on every login-state change, whether in or out.
			SaveLoadManager.Instance.ResetNumPublished();

			// Demo codes hide both item groups, so neither login nor logout options appear;
			// otherwise exactly one group is shown.
			bool demo =  CodeManager.Instance.CodeDemoNoExplore();


			_loggedOutItems.SetActive(!loggedIn && !demo);
			_loggedInItems.SetActive(loggedIn && !demo);

			ToggleRegisteredButton(forceSetRegistered);

		}
		
		//-------------------------------------------------------------------------
		private void RegisterTemporaryUser()
		{	
			OnlineManager.Instance.VerifyConnectionWithPopups(true, (s) => 
        	{
				if(s)
				{
					// Shares LoginComplete with LogIn, so a registered temporary account takes the
					// same success path in Update.
					OnlineManager.Instance.ShowRegisterTempAccountPopup(LoginComplete);
				}
			});
		}

        //-------------------------------------------------------------------------
		private void OnVolumeChanged(float volume)
		{
			// Applies the volume live as the slider moves; it is saved only in SetSaveStates.
			AudioListener.volume = volume;
		}

        //-------------------------------------------------------------------------
        private void GetSaveStates()
        {
            _volumeSlider.value = SaveLoadManager.Instance.GetVolume();
            _lowPowerToggle.SetState(SaveLoadManager.Instance.GetLowPowerMode(), false);
            _colourBlindToggle.SetState(SaveLoadManager.Instance.GetColourBlindMode(), false);
            _enableMusicToggle.SetState(SaveLoadManager.Instance.GetDisableMusicInLevel(), false);
            
			// With no current user this falls through to LogOut, which also raises
			// EventRefreshLogin.
			if(ParseUser.CurrentUser != null)
			{
				_userName.text = ParseUser.CurrentUser.Get<string>("username");
			}
			else
			{
				LogOut();
			}

        }

		//-------------------------------------------------------------------------
        private void SetSaveStates()
        {
			SaveLoadManager.Instance.SaveVolume(_volumeSlider.value);

			bool newColourBlind = _colourBlindToggle.GetState();
			// Palettes and screenshots are cleared only when the mode actually changes, before the
			// new mode is saved.
			if (SaveLoadManager.Instance.GetColourBlindMode() != newColourBlind) 
			{
                ResourceUtils.ClearLoadedPalettes();
                ScreenshotUtils.DeleteAllScreenshots();
				SaveLoadManager.Instance.SaveColourBlindMode(newColourBlind);
			}

			bool newLowPower = _lowPowerToggle.GetState();
			// The graphics refresh runs only on a real change. Quality level 1 is used for low
			// power and 0 otherwise, then live rendering and the shared puzzle view are refreshed
			// if present.
			if (SaveLoadManager.Instance.GetLowPowerMode() != newLowPower)
			{
				SaveLoadManager.Instance.SaveLowPowerMode(newLowPower);

                Application.targetFrameRate = newLowPower ? 30 : 30;
                int qualityLevel = newLowPower ? 1 : 0;
                QualitySettings.SetQualityLevel(qualityLevel, true);

				AllRendering rendering = FindObjectOfType<AllRendering>();
				if (rendering != null) 
				{
					rendering.RefreshQuality();
				}

				PuzzleView sharedPuzzleView = PoolManager.Instance.GetSharedPuzzleView();
				if (sharedPuzzleView != null) 
				{
					sharedPuzzleView.GraphicsModeChanged();
				}

                // If a main menu screen exists, its pages and intro icon are regenerated and shown
                // at full alpha.
                MainMenuHorizontalScreen horizontalMenu = FindObjectOfType<MainMenuHorizontalScreen>();
                if (horizontalMenu != null)
                {
                    horizontalMenu.GeneratePages(false);
                    horizontalMenu.GenerateIntroIcon(false);
                    horizontalMenu.SetAlphas(1.0f);

                }

			}

			// Music is saved only when the toggle differs from the stored value.
			bool newmusic = _enableMusicToggle.GetState();
			if (SaveLoadManager.Instance.GetDisableMusicInLevel() != newmusic) 
			{
				SaveLoadManager.Instance.SavePlayMusicInLevel(newmusic);
			}
        }
		
		//-------------------------------------------------------------------------
		private void HandleCreditsMenuOpened()
		{
			if(_inputsBlocked || !InputManager.Instance.InputAllowed(InputType.UI))
			{
				return;
			}

			_infoMenu.FadeIn();
			// While the info menu is open, _inputsBlocked makes every gated handler here, the back
			// button included, ignore input.
			_inputsBlocked = true;
            _creditsButtonCollider.enabled = false;
            _arButtonCollider.enabled = false;
            _musicToggleCollider.enabled = false; //Prevents the toggle from being turned on/off, which results in the user leaving this settings menu without exiting it
		}

		//-------------------------------------------------------------------------
		private void HandleCreditsMenuClosed(HomepageMenu menu)
		{
			_infoMenu.FadeOut();
			// The menu argument is not used; FadeIn passes null.
			_inputsBlocked = false;
            _creditsButtonCollider.enabled = true;
            _arButtonCollider.enabled = true;
            _musicToggleCollider.enabled = true;
		}

		//-------------------------------------------------------------------------
		private void ToggleRegisteredButton(bool forceSetRegistered = false)
		{
            // forceSetRegistered shows Logout even if the saved flag still reads unregistered.
            bool registered = SaveLoadManager.Instance.IsAccountRegistered() || forceSetRegistered;
			
			_logoutButton.SetActive(registered);
			_registerButton.SetActive(!registered);
		}
        #endregion

		//-------------------------------------------------------------------------
		protected override void RegisterEvents()
		{
			base.RegisterEvents();

			// Each subscription here has a matching removal in UnregisterEvents; keep the two
			// lists paired.
			_volumeSlider.onValueChanged.AddListener(OnVolumeChanged);
            _creditsButton.EventButtonPressed += HandleCreditsMenuOpened;
            _infoMenu.EventBackButtonPressed += HandleCreditsMenuClosed;
            _arButton.EventButtonPressed += StartAR;
            _gcButton.EventButtonPressed += HandleAchievementClicked;
            
		}
        
		//-------------------------------------------------------------------------
		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();

			_volumeSlider.onValueChanged.RemoveListener(OnVolumeChanged);
            _creditsButton.EventButtonPressed -= HandleCreditsMenuOpened;
            _infoMenu.EventBackButtonPressed -= HandleCreditsMenuClosed;
			_arButton.EventButtonPressed -= StartAR;
            _gcButton.EventButtonPressed -= HandleAchievementClicked;
		}

		private void HandleAchievementClicked()
		{
			AbstractSingleton<AuthServicesManager>.Instance.AchievementManager.ShowAchievementUI();
		}
        
		//-------------------------------------------------------------------------
		private void StartAR()
		{
            ARPuzzleManager.StartAR(false);
		}
	}
}
