/*
 * Shows the details panel for a single level: its screenshot, its star count, the author's info
 * bar, and a set of action buttons that depends on where the level came from. SetMode picks which
 * button groups are visible, and Populate then fills the panel from a LevelInfo. Because Populate
 * checks whether the user bar is active, SetMode must run first. Each button click goes through
 * one guarded path, FireButtonEvent, which raises EventButtonPressed and then handles the report,
 * user, favourite and admin actions itself. The panel is faded in and out with DOTween on its
 * CanvasGroup and turns off its GameObject once a fade-out ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;
using Parse;
using I2.Loc;

namespace LandeTor
{
    public class LevelInfoOverlay : MonoBehaviour
    {
        [Header("General Refs")]
        [SerializeField]
        private Image _levelScreenshot;
        [SerializeField]
        private Image _scoreSlot;
        [SerializeField]
        private TextMeshProUGUI _levelStarsText;
        [SerializeField]
        private Color _spriteDefaultColor;
        [SerializeField]
        private GameObject _loadingSpinner;
        [SerializeField]
        private GameObject _levelInfoBar;
        [SerializeField]
        private UserInfoBar _userInfoBar;

        [Header("Button Groups")]
        [SerializeField]
        private GameObject _groupPrivate;
        [SerializeField]
        private GameObject _groupPublic;

        [Header("Buttons")]
        [SerializeField]
        private UIButton _levelButton;
        [SerializeField]
        private UIButton _shareButton;
        [SerializeField]
        private UIButton _copyButton;
        [SerializeField]
        private UIButton _reportButton;
        [SerializeField]
        private UIButton _deleteButton;
        [SerializeField]
        private UIButton _publishButton;
        [SerializeField]
        private UIButton _duplicateButton;
        [SerializeField]
        private UIButton _deletePublishedButton;
        [SerializeField]
        private UIButton _copyPublishedButton;
        [SerializeField]
        private UIButton _sharePublishedButton;

        [Header("Admin Controls")]
        [SerializeField]
        private UIButton _adminDeleteButton;
        [SerializeField]
        private UIButton _adminPlusStarButton;
        [SerializeField]
        private UIButton _adminSubStarButton;
        [SerializeField]
        private UIButton _adminDailyQueueButton;
        [SerializeField]
        private UIButton _adminResetReportsButton;
        [SerializeField]
        private KamiPopupTextField _adminLevelName;

        /// <summary>
        /// Listeners get only the button kind, not the level, so they read the current level from
        /// their own state.
        /// </summary>
        public delegate void LevelInfoEvent(LevelInfoButton button);
        public event LevelInfoEvent EventButtonPressed;

        /// <summary>
        /// Raised with the requested favourite state, which is the opposite of the current
        /// _favourite flag.
        /// </summary>
        public delegate void FavouriteEvent(LevelInfo levelInfo, bool favourited);
        public event FavouriteEvent EventFavouriteUpdated;

        /// <summary>
        /// Read by other code to tell whether a button on this panel was just clicked;
        /// ButtonCooldownSequence keeps it true for two end-of-frame waits after each accepted
        /// click.
        /// </summary>
        public bool ButtonPressed = false;

        /// <summary>
        /// Whether the shown level is a favourite, first read from SaveLoadManager in Populate and
        /// changed only by UpdateFavourite.
        /// </summary>
        bool _favourite = false;

        private CanvasGroup _canvasGroup;

        private LevelInfo _levelInfo;
        private OnlineUserCache _onlineUser;

        /// <summary>
        /// Set by ToggleOverlay at the start of a fade, not at its end, so clicks are refused for
        /// the whole fade-out. Also cleared after jumping to a user's page.
        /// </summary>
        private bool _enabled = false;
        /// <summary>
        /// While true, FireButtonEvent and UpdateFavourite ignore all input.
        /// </summary>
        private bool _inputsBlocked = false;

        /// <summary>
        /// Needs a CanvasGroup on the same GameObject; GetComponent would return null without one
        /// and the next line would throw.
        /// </summary>
        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            // Starts fully transparent, so the panel stays hidden until ToggleOverlay(true) fades
            // it in.
            _canvasGroup.alpha = 0f;

            RegisterEvents();

            // The private share button is only kept on WebGL builds. SetMode never turns it back
            // on, so it stays hidden on every other platform.
            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                _shareButton.gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            UnregisterEvents();
        }

        /// <summary>
        /// Every optional element is reset to its default before the switch, so switching between
        /// modes never leaves buttons from the previous mode showing. Example: OnlineOther turns on
        /// the user bar and the report button, and a later call with LocalWorkshop hides both
        /// again.
        /// </summary>
        public void SetMode(LevelInfoOverlayMode mode)
        {
            _groupPublic.SetActive(false);
            _groupPrivate.SetActive(false);
            _userInfoBar.gameObject.SetActive(false);
            _copyButton.gameObject.SetActive(false);
            _reportButton.gameObject.SetActive(false);
            _deletePublishedButton.gameObject.SetActive(false);
            _scoreSlot.gameObject.SetActive(true);

            // The published copy and share buttons are optional references, so each use of them is
            // null-checked.
            if (_copyPublishedButton != null)
            {
                _copyPublishedButton.gameObject.SetActive(false);
            }

            if (_sharePublishedButton != null)
            {
                _sharePublishedButton.gameObject.SetActive(false);
            }

            switch (mode)
            {
                case LevelInfoOverlayMode.None:
                    break;
                case LevelInfoOverlayMode.LocalWorkshop:
                    _groupPrivate.SetActive(true);
                    break;
                case LevelInfoOverlayMode.AdminEdit:
                    _groupPrivate.SetActive(true);
                    break;
                case LevelInfoOverlayMode.OnlineSelf:
                    _groupPublic.SetActive(true);
                    if (_copyPublishedButton != null)
                    {
                        _copyPublishedButton.gameObject.SetActive(true);
                    }
                    // Published share is shown only on WebGL, which matches the private share
                    // button hidden in Awake.
                    if (_sharePublishedButton != null && Application.platform == RuntimePlatform.WebGLPlayer)
                    {
                        _sharePublishedButton.gameObject.SetActive(true);
                    }
                    _deletePublishedButton.gameObject.SetActive(true);
                    // Only OnlineSelf hides the score slot; every other mode shows it.
                    _scoreSlot.gameObject.SetActive(false);
                    break;
                case LevelInfoOverlayMode.OnlineOther:
                    _groupPublic.SetActive(true);
                    _userInfoBar.gameObject.SetActive(true);
                    _reportButton.gameObject.SetActive(true);
                    break;
                case LevelInfoOverlayMode.OnlineProfile:
                    _groupPublic.SetActive(true);
                    _userInfoBar.gameObject.SetActive(false);
                    _reportButton.gameObject.SetActive(true);
                    break;
            }

            // Admin buttons are hidden only outside the three online modes. In the online modes
            // they are left in whatever state the scene set.
            if (AdminSettings.GetIsAdmin())
            {
                if (mode != LevelInfoOverlayMode.OnlineOther &&
                    mode != LevelInfoOverlayMode.OnlineSelf &&
                    mode != LevelInfoOverlayMode.OnlineProfile)
                {
                    _adminDeleteButton.gameObject.SetActive(false);
                    _adminPlusStarButton.gameObject.SetActive(false);
                    _adminSubStarButton.gameObject.SetActive(false);
                    if (_adminDailyQueueButton != null) _adminDailyQueueButton.gameObject.SetActive(false);

                    if (_adminResetReportsButton != null)
                    {
                        _adminResetReportsButton.gameObject.SetActive(false);
                    }
                }

                // The level name field is editable only in AdminEdit, which pairs with the check
                // in HandleAdminLevelNameChange.
                if (mode == LevelInfoOverlayMode.AdminEdit)
                {
                    _adminLevelName.InputEnabled = true;
                }
                else
                {
                    _adminLevelName.InputEnabled = false;
                }
            }
        }

        /// <summary>
        /// DOKill stops any running fade first, so a quick hide and show does not leave two tweens
        /// fighting over the alpha.
        /// </summary>
        public void ToggleOverlay(bool enabled)
        {
            _canvasGroup.DOKill();

            if (enabled)
            {
                // The fade-in waits 0.3 s before a 0.3 s fade, so the panel is fully visible about
                // 0.6 s after the call.
                _canvasGroup.DOFade(1.0f, 0.3f).SetDelay(0.3f);

                transform.localPosition = Vector3.zero;
            }
            else
            {
                // When the fade-out finishes, FadeOutComplete deactivates the GameObject. Showing
                // the panel again later requires it to be active, because this method does not
                // reactivate it.
                _canvasGroup.DOFade(0.0f, 0.3f).OnComplete(FadeOutComplete);
            }
            _enabled = enabled;
        }

        public void ToggleInputsBlocked(bool blocked)
        {
            _inputsBlocked = blocked;
        }

        private void FadeOutComplete()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Call SetMode first: whether author info is fetched depends on the user bar's active
        /// state, which SetMode sets.
        /// </summary>
        public void Populate(LevelInfo levelInfo)
        {
            _levelInfo = levelInfo;

            if (_userInfoBar.gameObject.activeSelf)
            {
                // The callback passed here sends the author button back into FireButtonEvent as
                // LevelInfoButton.User.
                _userInfoBar.PullUserInfo(levelInfo.UserGUID, UserButtonPressed);
            }
            else
            {
                _userInfoBar.SetBlankInfo();
            }

            // The saved flag is stored before UpdateFavourite runs. Since the same value is then
            // passed in, UpdateFavourite sees no change and does not adjust the favourite count.
            _favourite = SaveLoadManager.Instance.GetIsFavourite(levelInfo.GUID);
            UpdateFavourite(_levelInfo.NumStars, _favourite, false);
            RefreshStarText();

        }

        /// <summary>
        /// The cache argument is not used; the User case later reads the user from the info bar
        /// instead.
        /// </summary>
        void UserButtonPressed(OnlineUserCache cache)
        {
            FireButtonEvent(LevelInfoButton.User);
        }

        /// <summary>
        /// Hides the loading spinner once a screenshot arrives; nothing else turns the spinner off.
        /// </summary>
        public void SetImage(Sprite levelScreenshot)
        {
            _levelScreenshot.sprite = levelScreenshot;
            _loadingSpinner.SetActive(false);
        }

        /// <summary>
        /// Asks for confirmation in a popup. Index 0 is the localized Report button, and only that
        /// choice marks the level as reported. Cancel does nothing.
        /// </summary>
        private void ToggleReportLevel()
        {
            OverlayManager.Instance.QueueOverlay(new OverlayInfo(ScriptLocalization.Get("_POPT_REPORT"),
                                                 ScriptLocalization.Get("_POPM_REPORT"),
                                                new string[] { ScriptLocalization.Get("_POPB_REPORT"), ScriptLocalization.Get("_POPB_CANCEL") },
                                                (b) =>
                                                {
                                                    if (b == 0)
                                                    {
                                                        SaveLoadManager.Instance.SetReported(_levelInfo);
                                                    }
                                                }));
        }

        /// <summary>
        /// Only a real change of state moves the count: true after false adds one to the info bar's
        /// favourites, false after true subtracts one, and a repeated value does nothing. Nothing
        /// happens when no level is set, the panel is disabled or inputs are blocked.
        /// </summary>
        public void UpdateFavourite(int numFavs, bool favourite, bool animate = true)
        {
            if(_levelInfo == null || !_enabled || _inputsBlocked)
            {
                return;
            }

            if(_favourite != favourite)
            {
                _userInfoBar.AddFavourites(favourite ? 1 : -1);

                RefreshStarText();

                // The flag is stored after the count update, so the comparison above always uses
                // the previous state.
                _favourite = favourite;
            }
        }

        /// <summary>
        /// Clamps a negative star count to zero on the LevelInfo itself before showing it. Example:
        /// zero stars and one admin subtract gives -1, which is stored and shown as 0. Needs
        /// _levelInfo to be set.
        /// </summary>
        void RefreshStarText()
        {
            if (_levelInfo.NumStars < 0)
            {
                _levelInfo.NumStars = 0;
            }

            _levelStarsText.text = _levelInfo.NumStars.ToString();
        }

        /// <summary>
        /// Two end-of-frame waits keep ButtonPressed true through the rest of the click's frame and
        /// the end of the next one.
        /// </summary>
        IEnumerator ButtonCooldownSequence()
        {
            ButtonPressed = true;

            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            ButtonPressed = false;
        }

        /// <summary>
        /// Clicks are dropped while the panel is disabled, inputs are blocked, or the level is not
        /// fully loaded. Accepted clicks start the cooldown and notify listeners before any case
        /// below runs.
        /// </summary>
        private void FireButtonEvent(LevelInfoButton button)
        {
            if (!_enabled || _inputsBlocked)
            {
                return;
            }

            // Dereferences _levelInfo, so a click before Populate has set a level would throw
            // here.
            if (_levelInfo.IsLoaded != LevelInfo.LoadState.Loaded)
            {
                return;
            }

            StartCoroutine(ButtonCooldownSequence());

            // Raised for every accepted button, including those that have no local handling below,
            // such as Level, Share, Duplicate, Delete and Publish.
            if (EventButtonPressed != null)
            {
                EventButtonPressed(button);
            }

            switch (button)
            {
                case LevelInfoButton.Level:
                    break;
                case LevelInfoButton.Share:
                    break;
                case LevelInfoButton.Duplicate:
                    break;
                // The overlay does not change _favourite here; it only reports the requested
                // opposite state to listeners.
                case LevelInfoButton.Favourite:

                    if(EventFavouriteUpdated != null)
                    {
                        EventFavouriteUpdated(_levelInfo, !_favourite);
                    }

                    break;
                case LevelInfoButton.Report:
                    ToggleReportLevel();
                    break;
                case LevelInfoButton.User:
                    // The jump only happens when the info bar has a loaded user and a level select
                    // screen exists in the scene. Only then is the panel disabled, so a failed
                    // lookup leaves it usable.
                    OnlineUserCache user = _userInfoBar.GetUser();
                    if (user != null)
                    {
                        AbstractLevelSelectScreen screen = FindObjectOfType<AbstractLevelSelectScreen>();
                        if (screen != null)
                        {
                            screen.GotoUserFromHere(user);
                            _enabled = false;
                        }

                        
                    }
                    break;
                // The star count is raised locally and on the author bar right away, without
                // waiting for the server. The cloud result is only logged and never rolls back the
                // local change.
                case LevelInfoButton.AdminPlusStar:
                    Dictionary<string, object> args = new Dictionary<string, object>();
                    args.Add("puzzle", _levelInfo.GUID);
                    args.Add("adminPassword", AdminSettings.AdminPassword);

                    _levelInfo.NumStars++;
                    _userInfoBar.AddFavourites(1);
                    RefreshStarText();

                    ParseCloud.CallFunctionAsync<string>("incrementStarsAdmin", args).ContinueWith(r =>
                    {
                        Debug.Log("inc stars result: " + r.Result);
                    });
                    break;
                case LevelInfoButton.AdminSubStar:
                    Dictionary<string, object> args2 = new Dictionary<string, object>();
                    args2.Add("puzzle", _levelInfo.GUID);
                    args2.Add("adminPassword", AdminSettings.AdminPassword);

                    // A decrement below zero is clamped to zero on screen by RefreshStarText,
                    // although the author bar still receives -1.
                    _levelInfo.NumStars--;
                    _userInfoBar.AddFavourites(-1);
                    RefreshStarText();

                    ParseCloud.CallFunctionAsync<string>("decrementStarsAdmin", args2).ContinueWith(r =>
                    {
                        Debug.Log("inc stars result: " + r.Result);
                    });
                    break;
                // Button index 0 is QUEUE. A success popup appears only when the callback reports
                // true; a failure shows nothing.
                case LevelInfoButton.AdminDailyQueue:

                    OverlayManager.Instance.QueueOverlay(new OverlayInfo("ADMIN QUEUE", "Do you want to queue this level?",
                                                new string[] { "QUEUE", "CANCEL" },
                                                (y) =>
                                                {
                                                    if (y == 0)
                                                    {
                                                        OnlineManager.Instance.AdminAddToDailyChallengeLevel(_levelInfo.GUID, (s) =>
                                                        {
                                                            if (s)
                                                            {
                                                                OverlayManager.Instance.QueueOverlay(new OverlayInfo("QUEUED", "Queued for daily challenge",
                                                                                                     new string[] { ScriptLocalization.Get("_POPB_OKAY") },                                                         
                                                                                                     null));
                                                            }
                                                        });
                                                    }
                                                }));

                    break;
                case LevelInfoButton.AdminResetReports:
                    break;
            }

           
        }

        /// <summary>
        /// Called once from Awake. Each button forwards to FireButtonEvent with its kind. Copy,
        /// duplicate and copy-published all send Duplicate, and both share buttons send Share.
        /// </summary>
        private void RegisterEvents()
        {
            _levelButton.onClick.AddListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Level);
            });

            _shareButton.onClick.AddListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Share);
            });

            _copyButton.onClick.AddListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Duplicate);
            });

            _reportButton.onClick.AddListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Report);
            });
            _deleteButton.onClick.AddListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Delete);
            });
            _publishButton.onClick.AddListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Publish);
            });

            _duplicateButton.onClick.AddListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Duplicate);
            });

            _deletePublishedButton.onClick.AddListener(() =>
            {
                FireButtonEvent(LevelInfoButton.DeletePublished);
            });

            if (_copyPublishedButton != null)
            {
                _copyPublishedButton.onClick.AddListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.Duplicate);
                });
            }

            if (_sharePublishedButton != null)
            {
                _sharePublishedButton.onClick.AddListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.Share);
                });
            }

            // Admin listeners and the level name change handler are wired only if the admin check
            // passes at Awake time.
            if (AdminSettings.GetIsAdmin())
            {
                _adminDeleteButton.onClick.AddListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.AdminDelete);
                });

                _adminPlusStarButton.onClick.AddListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.AdminPlusStar);
                });

                _adminSubStarButton.onClick.AddListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.AdminSubStar);
                });

                if (_adminResetReportsButton != null)
                {
                    _adminResetReportsButton.onClick.AddListener(() =>
                    {
                        FireButtonEvent(LevelInfoButton.AdminResetReports);
                    });
                }

                if (_adminDailyQueueButton != null)
                {
                    _adminDailyQueueButton.onClick.AddListener(() =>
                    {
                        FireButtonEvent(LevelInfoButton.AdminDailyQueue);
                    });
                }

                _adminLevelName.OnChange += HandleAdminLevelNameChange;
            }
        }

        /// <summary>
        /// Runs from OnDestroy and mirrors the wiring in RegisterEvents, including the admin-only
        /// section.
        /// </summary>
        private void UnregisterEvents()
        {
            _levelButton.onClick.RemoveListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Level);
            });

            _shareButton.onClick.RemoveListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Share);
            });

            _copyButton.onClick.RemoveListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Duplicate);
            });

            _reportButton.onClick.RemoveListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Report);
            });
            _deleteButton.onClick.RemoveListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Delete);
            });
            _publishButton.onClick.RemoveListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Publish);
            });

            _duplicateButton.onClick.RemoveListener(() =>
            {
                FireButtonEvent(LevelInfoButton.Duplicate);
            });

            _deletePublishedButton.onClick.RemoveListener(() =>
            {
                FireButtonEvent(LevelInfoButton.DeletePublished);
            });

            if (_copyPublishedButton != null)
            {
                _copyPublishedButton.onClick.RemoveListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.Duplicate);
                });
            }

            if (_sharePublishedButton != null)
            {
                _sharePublishedButton.onClick.RemoveListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.Share);
                });
            }

            if (AdminSettings.GetIsAdmin())
            {
                _adminDeleteButton.onClick.RemoveListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.AdminDelete);
                });

                _adminPlusStarButton.onClick.RemoveListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.AdminPlusStar);
                });

                _adminSubStarButton.onClick.RemoveListener(() =>
                {
                    FireButtonEvent(LevelInfoButton.AdminSubStar);
                });

                if (_adminResetReportsButton != null)
                {
                    _adminResetReportsButton.onClick.RemoveListener(() =>
                    {
                        FireButtonEvent(LevelInfoButton.AdminResetReports);
                    });
                }

                if (_adminDailyQueueButton != null)
                {
                    _adminDailyQueueButton.onClick.RemoveListener(() =>
                    {
                        FireButtonEvent(LevelInfoButton.AdminDailyQueue);
                    });
                }

                _adminLevelName.OnChange -= HandleAdminLevelNameChange;
            }
        }

        /// <summary>
        /// Renames the level file to the field's text on each change, but only when a level is set,
        /// the user is an admin, and the level's type is AdminEdit.
        /// </summary>
        void HandleAdminLevelNameChange()
        {
            if (_levelInfo == null) return;

            if (AdminSettings.GetIsAdmin() == true && _levelInfo.Type == LevelType.AdminEdit)
            {
                _levelInfo.RenameFile(_adminLevelName.String);
            }
        }

        /// <summary>
        /// Maps the source list of a level to a panel mode. Example: LevelType.Favourites falls in
        /// the shared group and gives OnlineOther, so the author bar and report button are shown.
        /// Any type not listed falls through to None, which shows no button group.
        /// </summary>
        public static LevelInfoOverlayMode GetOverlayModeForType(LevelType type)
        {
            switch (type)
            {
                case LevelType.LocalWorkshop:
                    return LevelInfoOverlayMode.LocalWorkshop;
                case LevelType.AdminEdit:
                    return LevelInfoOverlayMode.AdminEdit;
                case LevelType.OnlineLatest:
                case LevelType.OnlinePopular:
                case LevelType.Favourites:
                case LevelType.AdminDailyChallenge:
                case LevelType.AdminPalette:
                case LevelType.Username:
                case LevelType.AdminMoves:
                case LevelType.AdminAllTime:
                case LevelType.AdminQuality:
                case LevelType.AdminReports:
                case LevelType.AdminEndless:
                    return LevelInfoOverlayMode.OnlineOther;
                case LevelType.OnlineUser:
                    return LevelInfoOverlayMode.OnlineProfile;
                case LevelType.OnlineSelf:
                    return LevelInfoOverlayMode.OnlineSelf;
            }

            return LevelInfoOverlayMode.None;
        }
    }
}
