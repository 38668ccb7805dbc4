/*
 * Builds and runs a horizontally scrolling main menu of five pages: an intro icon on page 0, then
 * Story, Endless, Daily Challenge and a user-levels page that also carries a smaller Build button
 * and, during a competition, a Competition button. Awake wires up the GenericMultiScroller on the
 * same object and the fixed buttons. The Start coroutine spaces the pages one _gap apart, creates
 * the hexagon buttons with their progress widgets, waits a few frames for layout and then fades
 * the materials and the canvas in. A tap runs through HandleButtonIfAllowed, then CheckForScroll
 * one frame later, then HandleButtonPressed, which acts only when the tapped button belongs to the
 * scroller's current page and then opens the matching screen, often after an online check. The
 * _inputBlocked flag, mirrored into the scroller by ToggleInputsBlocked, gates the press handlers,
 * and the static _lastPage holds the page to start on the next time the menu is built.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using LandeTor;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace LandeTor
{
    /**This class handles the main menu, including generating the mode buttons and displaying their progress.
     It then has functionality relating to changing screens for viewing certain modes */
    public class MainMenuHorizontalScreen : AbstractScreen
    {
        /// <summary>
        /// Passed to MeshHelper.GenerateHexagon as the hexagon size, and reused as the text height
        /// of the competition label.
        /// </summary>
        private const float SCALE = 330f;
        /// <summary>
        /// Local y given to every button parent, including the intro icon parent, so all buttons
        /// sit on one row.
        /// </summary>
        private const float BUTTON_HEIGHT = 350f;
        /// <summary>
        /// Added to half the canvas width to get the spacing between columns. With a 1200-wide
        /// canvas the gap is 600 + 150 = 750, so Daily (column 3) sits at x = 2250.
        /// </summary>
        private const float SIDE_PADDING = 150f;
        /// <summary>
        /// Scale applied to each hexagon's mesh holder when LayoutHelper.IsIphoneX() reports true,
        /// leaving the text and stats at full size.
        /// </summary>
        private const float IPHONE_X_BUTTON_SIZE = 0.96f;

        /// <summary>
        /// The hexagon fill colours are handed to MeshHelper.GenerateHexagon by GenerateIcon, one
        /// per mode.
        /// </summary>
        [Header("Parameters")]
        //MM icon colours
        [Header("Colours")]
        [SerializeField]
        private Color _storyColour = HexToColor.ToColor("B58E5F");

        [SerializeField]
        private Color _dailyColour = HexToColor.ToColor("B58E5F");

        [SerializeField]
        private Color _publicColour = HexToColor.ToColor("B58E5F");

        [SerializeField]
        private Color _editorColour = HexToColor.ToColor("B58E5F");

        [SerializeField]
        private Color _endlessColour = HexToColor.ToColor("B58E5F");

        [SerializeField]
        private Color _competitionColor = HexToColor.ToColor("B58E5F");

        /// <summary>
        /// Text colours are read only through GetColorForButtonText, which replaces their alpha
        /// with 0.9. Story's colour is also the fallback for any mode without its own entry.
        /// </summary>
        [SerializeField]
        private Color _storyTextColour = HexToColor.ToColor("E1FBF4CD");

        [SerializeField]
        private Color _dailyTextColour = HexToColor.ToColor("FBE1E1CD");

        [SerializeField]
        private Color _publicTextColour = HexToColor.ToColor("FBF6E1CD");

        [SerializeField]
        private Color _editorTextColour = HexToColor.ToColor("414141FF");

        [SerializeField]
        private Color _endlessTextColour = HexToColor.ToColor("FBE1E1CD");

        /// <summary>
        /// Its sizeDelta.x drives both the button x positions in GenerateIcon and the _gap passed
        /// to the scroller, so the two must stay in step.
        /// </summary>
        [Header("References")]
        [SerializeField]
        private RectTransform _buttonsCanvas;

        /// <summary>
        /// Every button root is parented here, and the scroller is initialised with this transform
        /// as the content it moves.
        /// </summary>
        [SerializeField]
        private Transform _buttonsParent;

        //container for text for the buttons
        [SerializeField]
        private GameObject _buttonTextPrefab;

        /// <summary>
        /// The progress prefabs are instantiated under the matching button by AddStatsPrefab. A
        /// null prefab simply adds no stats.
        /// </summary>
        [SerializeField]
        private GameObject _storyProgressPrefab;

        [SerializeField]
        private GameObject _dailyProgressPrefab;

        [SerializeField]
        private GameObject _publicProgressPrefab;

        [SerializeField]
        private GameObject _workshopProgressPrefab;

        [SerializeField]
        private GameObject _endlessProgressPrefab;

        [SerializeField]
        private GameObject _logoTextPrefab;

        /// <summary>
        /// Set to 0 in Awake and to 1 only at the end of Start, so the menu stays invisible while
        /// it is being built.
        /// </summary>
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private PageScrollbar _scrollbar;

        /// <summary>
        /// Upper bound handed to each ScrollItemScaler every frame, together with _minButtonSize
        /// and _scaleCurve.
        /// </summary>
        [SerializeField]
        float _maxButtonSize = 1;


        /// <summary>
        /// Curve and minimum size are both passed to the scalers in Update.
        /// </summary>
        [Header("Values")]
        [SerializeField]
        private AnimationCurve _scaleCurve;
        [SerializeField]
        private float _minButtonSize;


        //Buttons and menus
        [Header("Buttons")]
        [SerializeField]
        private KamiRectButton _settingsButton;

        /// <summary>
        /// Admin edit buttons are reparented under the Story and Daily icons for admins, and
        /// destroyed and nulled for everyone else, so later code null-checks them.
        /// </summary>
        [SerializeField]
        private KamiRectButton _adminStoryEditButton;

        [SerializeField]
        private KamiRectButton _adminDailyEditButton;

        /// <summary>
        /// Shown or hidden by CheckToToggleAdButton; a press opens the purchasing popup.
        /// </summary>
        [SerializeField]
        private MainMenuRectButton _removeAdsButton;

        [Header("Menus")]
        [SerializeField]
        private SettingsMenu _settingsMenu;

        [SerializeField]
        private InfoMenu _infoMenu;

        /// <summary>
        /// Layer id for "LevelSelectUI", looked up in Awake and given to this object and to each
        /// generated hexagon.
        /// </summary>
        private int _layer;
        /// <summary>
        /// Cached property id so SetAlphas does not hash the "_Alpha" name for every material.
        /// </summary>
        private int _shaderIdAlpha;

        /// <summary>
        /// Tells the Escape key handler whether to close the settings menu or quit the application.
        /// </summary>
        private bool _insideSettingsMenu;

        /// <summary>
        /// Taken from AddExtraGraphics when the user-levels stats prefab is created, otherwise
        /// found in the scene during Start. It can stay null, for example in the demo build.
        /// </summary>
        private UserLevelStats _userLevelStats;
        private DailyChallengeStats _dailyStats;

        /// <summary>
        /// Refers to the most recently created intro icon.
        /// </summary>
        public WrapIntro TheWrapIntro;

        /// <summary>
        /// Every clickable generated button, including the intro icon, in creation order.
        /// GetButtonWithIndex returns the first match from this list.
        /// </summary>
        private List<MainMenuRectButton> _buttons;
        /// <summary>
        /// Rebuilt empty in GeneratePages and iterated in Update.
        /// </summary>
        private List<ScrollItemScaler> _buttonScalers;

        //store this for later to set values on rebuild
        private float _gap;

        /// <summary>
        /// Per-button material copies. SetAlphas writes to these, so the intro icon, whose material
        /// is never added here, is not faded by it.
        /// </summary>
        private List<Material> _materials;

        /// <summary>
        /// The GenericMultiScroller on this GameObject. It supplies the current page and drag state
        /// used to decide whether a tap counts.
        /// </summary>
        private GenericMultiScroller _scroller;

        /// <summary>
        /// While true, taps, rank presses, fixed buttons and the ads button are all ignored.
        /// </summary>
        private bool _inputBlocked;

        /// <summary>
        /// Parent for the small editor and competition buttons, which are placed relative to it.
        /// </summary>
        private MainMenuRectButton _publicButton;
        private MainMenuRectButton _editorButton;
        /// <summary>
        /// Exist only while a competition is shown. GeneratePages destroys and nulls them, so
        /// ToggleCompetitionOn recreates them.
        /// </summary>
        private MainMenuRectButton _smallEditorButton;
        private MainMenuRectButton _competitionButton;

        /// <summary>
        /// Seconds since this screen started updating. Page-turn sounds play only once it reaches
        /// 1, so focus changes during setup stay silent.
        /// </summary>
        private float _runningTime;

        /// <summary>
        /// Static, so the value outlives this screen instance and becomes the scroller's start page
        /// the next time Start runs.
        /// </summary>
        private static int _lastPage = 0;

        /// <summary>
        /// Only one delayed press check runs at a time: a new tap stops the previous one before
        /// starting its own.
        /// </summary>
        private Coroutine _currentMainButtonPressRoutine;
        
        public MainMenuRectButton ButtonCurrentlyPressed;

        protected override void Awake()
        {
            //create online manager
            SingletonPrefab<OnlineManager>.GetInstance();
            AbstractSingleton<AnalyticsManager>.Instance.ModeChanged(AnalyticsManager.ModeOption.MainMenu);
            // The scroller must be fetched before inputs are toggled, because ToggleInputsBlocked
            // skips the scroller while it is null. This line re-applies any block that was
            // requested earlier.
            _scroller = GetComponent<GenericMultiScroller>();

            _scroller.ToggleInputsBlocked(_inputBlocked);
            _scroller.EventSwipeComplete += HandleSwipeComplete;
            _scroller.PageFocusChanged += HandleFocusChanged;

            //cache layer id as only created when scene loads
            _shaderIdAlpha = Shader.PropertyToID("_Alpha");

            // Must run before GenerateIcon, which copies this layer onto every hexagon.
            _layer = LayerMask.NameToLayer("LevelSelectUI");

            gameObject.layer = _layer;

            _materials = new List<Material>();
            _canvasGroup.alpha = 0;

            _settingsMenu.InitialiseValues();

            // Fixed buttons are initialised and their events registered here, before Start builds
            // the page buttons.
            InitButtons();
            OnScreenCreated();
            CheckUnlockButtonNeeded();

            CheckToToggleAdButton();
        }

        /// <summary>
        /// Both branches end up asking the StoryProgressStats found in the scene to refresh its
        /// values; nothing happens when none exists.
        /// </summary>
        public void CheckUnlockButtonNeeded()
        {
            if (!AbstractSingleton<SaveLoadManager>.Instance.IsFullGameUnlocked())
            {
                HideUnlockButton();
            }
            else
            {
                ShowUnlockButton();
            }
        }

        private void HideUnlockButton()
        {
            StoryProgressStats found = GameObject.FindObjectOfType<StoryProgressStats>();

            if (found != null)
            {
                found.SetValues();
            }
        }

        private void ShowUnlockButton()
        {
            StoryProgressStats found = GameObject.FindObjectOfType<StoryProgressStats>();

            if (found != null)
            {
                found.SetValues();
            }
        }

        private void Update()
        {
            _runningTime += Time.deltaTime;
            // Each scaler gets the curve and the current size limits on every frame, so inspector
            // changes take effect at once.
            foreach (var t in _buttonScalers)
            {
                t.Update(_scaleCurve, _minButtonSize, _maxButtonSize);
            }

            // Escape is also what the Android back button reports, so back closes settings when
            // they are open and quits the app otherwise.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (_insideSettingsMenu)
                {
                    _settingsMenu.FadeOut();
                    _infoMenu.FadeOut();
                    _insideSettingsMenu = false;
                    // Passing null is allowed here, because the back handler ignores its argument.
                    HandleSettingsBackPressed(null);
                }
                else
                {
                    Application.Quit();
                }
            }
        }

        private void HandleFocusChanged(int page)
        {
            if (_runningTime >= 1)
            {
                AbstractSingleton<SoundProxy>.Instance.PlayRandomSoundOnce(Sounds.PAPER_FOLDS, 0.4f);
                AbstractSingleton<SoundProxy>.Instance.PlayRandomSoundOnce(Sounds.PAGE_TURNS, 0.1f);
            }
        }

        /// <summary>
        /// Page 3 holds the daily challenge and page 4 the user-levels and build buttons, so their
        /// stats refresh when swiped to and release focus when left.
        /// </summary>
        private void HandleSwipeComplete(int page)
        {
            if (_dailyStats != null)
            {
                if (page == 3)
                {
                    _dailyStats.Refresh();
                }
                else
                {
                    _dailyStats.FocusLost();
                }
            }

            if (page == 4)
            {
                CheckForBuildRanks();
            }
            else if (_userLevelStats != null)
            {
                _userLevelStats.FocusLost();
            }
        }

        /// <summary>
        /// A "Page" entry runs the press handler at once, which does nothing unless the scroller is
        /// already on that page. A "startPage" entry only takes effect the next time Start reads
        /// _lastPage.
        /// </summary>
        public override void OnScreenLoaded(SObject data = null)
        {
            if (data != null)
            {
                if (data.HasKeyInt("Page"))
                {
                    HandleButtonPressed(data.GetInt("Page"));
                }

                if (data.HasKeyInt("startPage"))
                {
                    _lastPage = data.GetInt("startPage");
                }
            }

            base.OnScreenLoaded(data);
        }

        /// <summary>
        /// The flag is stored even when the scroller is missing, so Awake can hand it over once the
        /// scroller exists.
        /// </summary>
        public void ToggleInputsBlocked(bool blocked)
        {
            _inputBlocked = blocked;

            if (_scroller != null)
            {
                _scroller.ToggleInputsBlocked(blocked);
            }
        }

        /// <summary>
        /// With a SessionHandler in the scene, the long message shows once and the method returns
        /// with input still blocked; it is unblocked later through the handler's invalid-session
        /// flow. Otherwise input is unblocked here.
        /// </summary>
        public void PreloadComplete()
        {
            SessionHandler sesh = FindObjectOfType<SessionHandler>();

            if (sesh != null)
            {
                if (!AbstractSingleton<SaveLoadManager>.Instance.SeenApology())
                {
                    AbstractSingleton<SaveLoadManager>.Instance.SetSeenApology(true);
                    SObject data = new SObject();
                    // A single OK button; whichever index the popup returns, LongMessageSeen
                    // ignores it.
                    data.Add<string[]>("buttons", new[] {ScriptLocalization.Get("_POPB_OKAY")});
                    data.Add<System.Action<int>>("callback", LongMessageSeen);

                    OverlayInfo info = new OverlayInfo("KamiPopupLongMessage", data);
                    SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
                        info,
                        new PopupSettings(PopupAnim.VerticalMoveFade)
                    );
                }
                else
                {
                    LongMessageSeen(0);
                }

                return;
            }

            ToggleInputsBlocked(false);

            //show new mode notice
            if (AbstractSingleton<SaveLoadManager>.Instance.GetLevelsComplete(LevelType.Story) > 78 &&
                AbstractSingleton<SaveLoadManager>.Instance.EndlessSaveData().GetHighestStreak() <= 0)
            {
                SingletonPrefab<Tutorial>.Instance.ShowStep(
                    TutorialStep.NewMode,
                    -SingletonPrefab<Tutorial>.Instance.PuzzleWorldToTutorialWorld(_scroller.GetPositionOfMarker(2)).x
                );
            }
        }

        private void LongMessageSeen(int index)
        {
            SessionHandler sesh = FindObjectOfType<SessionHandler>();

            if (sesh != null)
            {
                // UnblockInputs is the callback that finally releases the input blocked since
                // PreloadComplete.
                sesh.HandleInvalidSession(UnblockInputs);
            }
        }

        /// <summary>
        /// Waits for the end of the frame before changing the block, so anything still handled in
        /// the current frame sees the old value.
        /// </summary>
        private IEnumerator OneFrameDelayToggleInputsBlocked(bool blocked)
        {
            yield return new WaitForEndOfFrame();
            _inputBlocked = blocked;

            _scroller.ToggleInputsBlocked(blocked);
        }

        private void UnblockInputs()
        {
            ToggleInputsBlocked(false);
        }

        public bool IsInputBlocked()
        {
            return _inputBlocked;
        }

        /// <summary>
        /// Layout order matters. The scroller needs _gap before the pages are generated, stats
        /// lookups fall back to a scene search, and two end-of-frame waits let the UI lay out
        /// before OnScreenContentLoaded.
        /// </summary>
        private IEnumerator Start()
        {
            bool madeLogo = false;
            // The same spacing GenerateIcon uses per column, so each scroller page centres exactly
            // one button.
            _gap = ((_buttonsCanvas.sizeDelta.x * 0.5f) + SIDE_PADDING);

            _scroller.Init(_buttonsParent, _gap, _scrollbar, ScrollbarType.MainMenu, true);

            _scroller.LayoutScrollbar(5, ScrollbarType.MainMenu, false, true, true);
            _scroller.SetPageCount(5);
            _scroller.SetStartPage(_lastPage);

            GeneratePages();

            // When the preloader is showing, the intro icon is built at once on the
            // "PreloadAndMenuUI" layer. Otherwise it is built after layout on "LevelSelectUI".
            if (Preloader.ShouldShow())
            {
                GenerateIntroIcon(true);
                madeLogo = true;
            }

            if (_userLevelStats == null)
            {
                _userLevelStats = FindObjectOfType<UserLevelStats>();
            }

            if (_dailyStats == null)
            {
                _dailyStats = FindObjectOfType<DailyChallengeStats>();
            }

            //wait a couple of frames so that the UI can layout and everything works nicely
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            OnScreenContentLoaded();

            yield return new WaitForEndOfFrame();

            if (!madeLogo)
            {
                GenerateIntroIcon(false);
            }

            // Every hexagon material was set to alpha 0 at the end of GeneratePages; this reveals
            // them together with the canvas.
            SetAlphas(1f);
            _canvasGroup.alpha = 1;
            if (_lastPage == 3)
            {
                CheckForBuildRanks();
            }
        }

        /// <summary>
        /// Safe to call again: old buttons are unsubscribed and destroyed first. The editor button
        /// needs no separate destroy because it is a child of the user-levels button. Competition
        /// buttons are destroyed and nulled so they can be rebuilt.
        /// </summary>
        public void GeneratePages(bool introAnim = false)
        {
            if (_buttons != null)
            {
                for (int i = _buttons.Count, j = 0; j < i; j++)
                {
                    MainMenuRectButton button = _buttons[j];
                    button.OnClick -= HandleButtonIfAllowed;
                    Destroy(button.gameObject);
                }
            }

            if (_competitionButton != null)
            {
                _competitionButton.OnClick -= HandleButtonIfAllowed;
                Destroy(_competitionButton.gameObject);
                _competitionButton = null;
            }

            if (_smallEditorButton != null)
            {
                _smallEditorButton.OnClick -= HandleButtonIfAllowed;
                Destroy(_smallEditorButton.gameObject);
                _smallEditorButton = null;
            }

            _buttons = new List<MainMenuRectButton>();
            _buttonScalers = new List<ScrollItemScaler>();


            // The last argument is both the column and the press index. HandleButtonPressed
            // compares that index with MenuState values cast to int, which decides the branch a
            // press takes.
            MainMenuRectButton firstIcon = GenerateIcon(
                MenuState.Story,
                _storyColour,
                ScriptLocalization.Get("_MM_STORY"),
                1
            );
            GenerateIcon(
                MenuState.Endless,
                _endlessColour,
                ScriptLocalization.Get("_MM_ENDLESS"),
                2
            );
            MainMenuRectButton dailyIcon = GenerateIcon(
                MenuState.DailyChallenge,
                _dailyColour,
                ScriptLocalization.Get("_MM_DAILY"),
                3
            );

            if (AdminSettings.GetIsAdmin())
            {
                if (_adminStoryEditButton != null)
                {
                    // Admin edit buttons move with their icon and sit 1000 units below its centre.
                    _adminStoryEditButton.transform.SetParent(firstIcon.transform);
                    _adminStoryEditButton.transform.localPosition = new Vector3(0, -1000, 0);
                }

                if (_adminDailyEditButton != null)
                {
                    _adminDailyEditButton.transform.SetParent(dailyIcon.transform);
                    _adminDailyEditButton.transform.localPosition = new Vector3(0, -1000, 0);
                }
            }
            else
            {
                if (_adminStoryEditButton != null)
                {
                    Destroy(_adminStoryEditButton.gameObject);
                    _adminStoryEditButton = null;
                }

                if (_adminDailyEditButton != null)
                {
                    Destroy(_adminDailyEditButton.gameObject);
                    _adminDailyEditButton = null;
                }
            }

            _publicButton = GenerateIcon(
                MenuState.UserLevels,
                _publicColour,
                ScriptLocalization.Get("_MM_EXPLORE"),
                4
            );
            
            // Index 5 becomes column 4 in GenerateIcon and page 4 in CorrectPageForButtonIndex, so
            // Build shares the user-levels page.
            _editorButton = GenerateIcon(
                MenuState.Workshop,
                _editorColour,
                ScriptLocalization.Get("_MM_BUILD"),
                5
            );
            
            // Reparented under the user-levels button, then shrunk to 0.58 and offset to its upper
            // right, with a flatter normal strength to suit the smaller size.
            _editorButton.transform.SetParent(_publicButton.transform);
            _editorButton.transform.localScale = new Vector3(0.58f, 0.58f, 1f);
            _editorButton.transform.localPosition = new Vector3(283, 162, -2f);
            _editorButton.GetComponentInChildren<MeshRenderer>().material.SetFloat("_NormalStrength", 0.4f);
            _editorButton.GetComponentInChildren<TextMeshProUGUI>().fontSizeMax = 98.7f;

            // The competition layout is applied at the end of each rebuild while the competition
            // is active.
            if (CodeManager.Instance.GetInCompeition())
            {
                ToggleCompetitionOn();
            }

            SetAlphas(0f);
        }

        /// <summary>
        /// Builds the competition button and a smaller duplicate editor button only once, then
        /// swaps the full editor button out for them. Each call after that just toggles visibility.
        /// </summary>
        public void ToggleCompetitionOn()
        {
            if (_competitionButton == null)
            {
                // Index 6 maps to page 4, so a tap is accepted while the user-levels page is
                // centred.
                _competitionButton = GenerateIcon(
                    MenuState.Competition,
                    _competitionColor,
                    CodeManager.Instance.GetCompetitonHomeName().ToUpper(),
                    6
                );
                _competitionButton.transform.SetParent(_publicButton.transform);
                _competitionButton.transform.localScale = new Vector3(0.58f, 0.58f, 1f);
                _competitionButton.transform.localPosition = new Vector3(283, 162, -2f);
                // A wider, shorter rect, and the label widened to 520 by 330 with extra spacing,
                // so the competition name fits.
                _competitionButton.GetComponent<RectTransform>().sizeDelta = new Vector2(520f, 270f);
                TextMeshProUGUI txt = _competitionButton.GetComponentInChildren<TextMeshProUGUI>();
                _competitionButton.GetComponentInChildren<MeshRenderer>().material.SetFloat("_NormalStrength", 0.4f);
                txt.fontSizeMax = 98.7f;
                txt.characterSpacing = 7.42f;
                txt.GetComponent<RectTransform>().sizeDelta = new Vector2(520, SCALE);
            }

            if (_smallEditorButton == null)
            {
                _smallEditorButton = GenerateIcon(
                    MenuState.Workshop,
                    _editorColour,
                    ScriptLocalization.Get("_MM_BUILD"),
                    5
                );
                _smallEditorButton.transform.SetParent(_publicButton.transform);
                // The smaller editor button, scaled 0.39, sits below and to the right of the
                // competition button and keeps press index 5, so it opens the workshop just like
                // the full one.
                _smallEditorButton.transform.localScale = new Vector3(0.39f, 0.39f, 1f);
                _smallEditorButton.transform.localPosition = new Vector3(394, -96, -2f);
                _smallEditorButton.GetComponentInChildren<MeshRenderer>().material.SetFloat("_NormalStrength", 0.4f);
                _smallEditorButton.GetComponentInChildren<TextMeshProUGUI>().fontSizeMax = 98.7f;
            }

            _editorButton.gameObject.SetActive(false);
            _smallEditorButton.gameObject.SetActive(true);
            _competitionButton.gameObject.SetActive(true);
            if (_userLevelStats != null)
            {
                _userLevelStats.ToggleCompetitionOn();
            }
        }

        /// <summary>
        /// Only hides the competition buttons and shows the full editor button. Nothing is
        /// destroyed, so switching back on is cheap.
        /// </summary>
        public void ToggleCompetitionOff()
        {
            _editorButton.gameObject.SetActive(true);

            if (_smallEditorButton != null)
            {
                _smallEditorButton.gameObject.SetActive(false);
            }

            if (_competitionButton != null)
            {
                _competitionButton.gameObject.SetActive(false);
            }

            if (_userLevelStats != null)
            {
                _userLevelStats.ToggleCompetitionOff();
            }
        }

        /// <summary>
        /// The intro button gets press index 0 and no hexagon material, so SetAlphas does not
        /// affect it. It is placed at x 0, the first page.
        /// </summary>
        public void GenerateIntroIcon(bool introAnim)
        {
            GameObject parent = new GameObject("Button Intro Parent");
            RectTransform pRect = parent.AddComponent<RectTransform>();
            pRect.SetParent(_buttonsParent);
            pRect.sizeDelta = new Vector2(660f, 660f);
            pRect.localScale = Vector3.one;
            pRect.localPosition = new Vector3(0f, BUTTON_HEIGHT, 0f);

            GameObject go = new GameObject("Intro Icon");

            WrapIntro introIcon = go.AddComponent<WrapIntro>();

            introIcon.Init(introAnim ? "PreloadAndMenuUI" : "LevelSelectUI");
            go.transform.SetParent(pRect);
            go.transform.transform.localPosition = Vector3.zero;
            // The intro mesh uses a different unit size from the hexagons, so it is scaled up to
            // roughly match their 330 size.
            go.transform.transform.localScale = new Vector3(326.6f, 326.6f, 32.6f);

            MainMenuRectButton mainmenuRectButton = parent.AddComponent<MainMenuRectButton>();
            mainmenuRectButton.Init(0);
            mainmenuRectButton.OnClick += HandleButtonIfAllowed;

            TheWrapIntro = introIcon;
            // Jumps the intro animation straight to its final state.
            TheWrapIntro.GotoEnd();

            _buttons.Add(mainmenuRectButton);
        }

        /// <summary>
        /// Builds one hexagon button: mesh, material copy, text, optional stats and click wiring,
        /// placed at its column. It registers the button and its material for later rebuilds, alpha
        /// changes and lookups.
        /// </summary>
        private MainMenuRectButton

            GenerateIcon(
                MenuState type,
                Color color,
                string title,
                int index,
                int overrideButtonIndex = -1
            )
        {
            int layer = _layer;

            if (type == MenuState.MainMenu)
            {
                layer = LayerMask.NameToLayer("PreloadAndMenuUI");
            }

            MeshRenderer mesh = MeshHelper.GenerateHexagon(
                transform,
                layer,
                color,
                SCALE
            );
            // Low power mode picks a prelit material. The workshop always uses its own prelit
            // material, whatever the power setting.
            string matName = AbstractSingleton<SaveLoadManager>.Instance.GetLowPowerMode() ? "ScorePaperPrelitMenu" : "ScorePaperMenu";

            if (type == MenuState.Workshop)
            {
                matName = "ScorePaperPrelitWS";
            }

            // A copy of the loaded asset, so alpha and pressed-state changes on one button leave
            // the shared resource untouched.
            Material mat = new Material(
                Resources.Load("Materials/" + matName) as Material
            );
            mesh.material = mat;

            // GenerateHexagon returns the renderer, and its parent is the holder that gets moved
            // under the button root.
            GameObject meshHolder = mesh.transform.parent.gameObject;

            GameObject parent = new GameObject("Button" + type + "Parent");
            int buttonIndex = index;

            // Indices above 4 shift down one column. For example, Workshop (5) lands in column 4
            // with user levels and Competition (6) in column 5, before both are reparented
            // elsewhere.
            if (buttonIndex > 4)
            {
                buttonIndex--;
            }

            RectTransform parentRect = parent.AddComponent<RectTransform>();
            parentRect.SetParent(_buttonsParent);
            parentRect.sizeDelta = new Vector2(660f, 660f);
            parentRect.localScale = Vector3.one;
            // For column 2 with a 1200-wide canvas: 2 × 600 + 150 × 2 = 1500, which equals 2 ×
            // _gap.
            parentRect.localPosition = new Vector3(
                buttonIndex * (_buttonsCanvas.sizeDelta.x * 0.5f) + (SIDE_PADDING * buttonIndex),
                BUTTON_HEIGHT,
                0f
            );
            meshHolder.transform.SetParent(parentRect);
            meshHolder.transform.localPosition = Vector3.zero;
            meshHolder.transform.localScale = Vector3.one;

            //add container for text
            GameObject textHolder = Instantiate(_buttonTextPrefab);

            textHolder.transform.SetParent(parentRect);
            textHolder.transform.localPosition = Vector3.zero;
            textHolder.transform.localScale = Vector3.one;
            
            
            TextMeshProUGUI tmp = textHolder.GetComponent<TextMeshProUGUI>();
            tmp.text = title;
            tmp.color = GetColorForButtonText(type);

            //handle button text for user level (narrower)
            if (type == MenuState.UserLevels)
            {
                tmp.fontSizeMax = 61.3f;
            }

            //add extra graphics
            AddExtraGraphics(type, parentRect);

            MainMenuRectButton mainmenuRectButton = parent.AddComponent<MainMenuRectButton>();
            // An override of -1 means the column index doubles as the press index.
            mainmenuRectButton.Init(
                overrideButtonIndex == -1 ? index : overrideButtonIndex
            );
            mainmenuRectButton.OnClick += HandleButtonIfAllowed;

            //add the logo
            if (type == MenuState.MainMenu)
            {
                GameObject logo = Instantiate(_logoTextPrefab);
                logo.transform.SetParent(parentRect);
                logo.transform.Reset();
            }

            //iphone X fix
            if (LayoutHelper.IsIphoneX())
            {
                meshHolder.transform.localScale = new Vector3(IPHONE_X_BUTTON_SIZE, IPHONE_X_BUTTON_SIZE, 1);
            }

            // A button is added here even when callers later reparent it, so GeneratePages and
            // UnregisterButtonEvents reach every generated button.
            _buttons.Add(mainmenuRectButton);
            _materials.Add(mesh.material);

            return mainmenuRectButton;
        }

        /// <summary>
        /// Restarts the delayed press check, so only the latest tap counts if several come in
        /// quickly.
        /// </summary>
        private void HandleButtonIfAllowed(int index)
        {
            if (_inputBlocked)
            {
                return;
            }

            if (!AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
            {
                return;
            }
            
            if (_currentMainButtonPressRoutine != null)
            {
                StopCoroutine(_currentMainButtonPressRoutine);
            }
            
            _currentMainButtonPressRoutine = StartCoroutine(CheckForScroll(index));
        }

        /// <summary>
        /// Waiting until the end of the frame lets the scroller report whether this touch turned
        /// into a drag or swipe. Only a tap made while nothing is moving is passed on.
        /// </summary>
        private IEnumerator CheckForScroll(int index)
        {
            yield return new WaitForEndOfFrame();
            if (_inputBlocked)
            {
                yield break;
            }

            if (IsNotScrolling())
            {
                if (IsCorrectPageForIndex(index))
                {
                    // Sets the flag directly rather than through ToggleInputsBlocked, so it blocks
                    // other buttons during the 0.26 s press animation while the scroller itself
                    // stays usable.
                    _inputBlocked = true;
                    
                    StartCoroutine(AnimateMMButton(index));
                    
                    yield return new WaitForSeconds(0.26f);
             
                    //launch sequence now
                    _inputBlocked = false;
                }
                
                
                // Also called for buttons on other pages, where HandleButtonPressed returns at
                // once because of the page check.
                HandleButtonPressed(index);
            }
        }

        /// <summary>
        /// True only when the scroller is centred on a page, not being dragged and not cycling.
        /// </summary>
        public bool IsNotScrolling()
        {
            return !_scroller.OffCentre() &&
                   !_scroller.Dragging && !_scroller.Cycling;
        }


        public bool IsCorrectPageForIndex(int index)
        {
            int current = _scroller.CurrentPage;
            int newIndex = CorrectPageForButtonIndex(index);
            return current == newIndex;
        }


        /// <summary>
        /// Indices 4, 5 and 6 (user levels, editor, competition) all live on page 4. Every other
        /// index is its own page number.
        /// </summary>
        private int CorrectPageForButtonIndex(int index)
        {
            int newIndex = index;

            switch (index)
            {
                case 4:
                case 5:
                case 6:
                    newIndex = 4;
                    break;
            }

            return newIndex;
        }

        /// <summary>
        /// The page check comes before the block check, so taps on other pages are dropped whatever
        /// the block state. Each branch that waits on a callback blocks input first, and the
        /// callback unblocks it on success or failure alike.
        /// </summary>
        private void HandleButtonPressed(int index)
        {
            int current = _scroller.CurrentPage;
            int newIndex = CorrectPageForButtonIndex(index);
            if (current != newIndex)
            {
                return;
            }

            if (_inputBlocked)
            {
                return;
            }

            // Recorded before navigating, so returning to the menu starts on the page of the mode
            // that was opened.
            _lastPage = newIndex;
            
            SObject data = new SObject();

            if (index == (int) MenuState.MainMenu)
            {
                _scroller.MoveToPage(1);
            }
            else if (index == (int) MenuState.Story)
            {
                ToggleInputsBlocked(true);
                data.Add<LevelSelectMode>("Mode", LevelSelectMode.Default);
                // The story screen starts on the page one less than the earliest incomplete story
                // page reported by SaveLoadManager.
                data.AddInt("Page", AbstractSingleton<SaveLoadManager>.Instance.GetStoryPageEarliestIncomplete() - 1);
                AbstractSingleton<MenuManager>.Instance.RequestScreen(
                    typeof(StoryScreen),
                    TransitionType.SlideFromBottom,
                    data,
                    null,
                    null,
                    1f
                );
            }
            else if (index == (int) MenuState.Endless)
            {
                ToggleInputsBlocked(true);
                //requires connection
                SingletonPrefab<OnlineManager>.Instance.VerifyConnectionWithPopups(
                    false,
                    (success) =>
                    {
                        ToggleInputsBlocked(false);

                        if (success)
                        {
                            AbstractSingleton<MenuManager>.Instance.RequestScreen(
                                typeof(EndlessScreen),
                                TransitionType.SlideFromBottom,
                                data,
                                null,
                                null,
                                1f
                            );
                        }
                    }
                );
            }
            else if (index == (int) MenuState.DailyChallenge)
            {
                ToggleInputsBlocked(true);
                // The daily screen opens only when the callback reports a day number above zero
                // and a non-null list. Any other result just unblocks input.
                SingletonPrefab<OnlineManager>.Instance.GetDailyChallenge(
                    (num, list) =>
                    {
                        ToggleInputsBlocked(false);

                        if (num > 0 && list != null)
                        {
                            data.AddBool("FromMenu", true);
                            data.AddInt("DayNumber", num);
                            data.Add<AbstractLevelList>("List", list);
                            AbstractSingleton<MenuManager>.Instance.RequestScreen(
                                typeof(DailyChallengeScreen),
                                TransitionType.SlideFromBottom,
                                data,
                                null,
                                null,
                                1f
                            );
                        }
                    }
                );
            }
            else if (index == (int) MenuState.UserLevels)
            {
                // In the demo build a notice popup appears instead, and input is never blocked.
                if (CodeManager.Instance.CodeDemoNoExplore())
                {
                    SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
                        new OverlayInfo(ScriptLocalization.Get("_MM_EXPLORE"), ScriptLocalization.Get("_DEMO_FEATURE"),
                            new[] {ScriptLocalization.Get("_POPB_OKAY")})
                    );
                }
                else
                {
                    ToggleInputsBlocked(true);
                    //requires connection
                    SingletonPrefab<OnlineManager>.Instance.VerifyConnectionWithPopups(
                        false,
                        (success) =>
                        {
                            ToggleInputsBlocked(false);

                            if (success)
                            {
                                data.Add<LevelSelectMode>("Mode", LevelSelectMode.OnlinePopular);

                                AbstractSingleton<MenuManager>.Instance.RequestScreen(
                                    typeof(UserLevelsScreen),
                                    TransitionType.SlideFromBottom,
                                    data,
                                    null,
                                    null,
                                    1f
                                );
                            }
                        }
                    );
                }
            }
            else if (index == (int) MenuState.Workshop)
            {
                ToggleInputsBlocked(true);

                // The builder stays locked while fewer than 2 story pages are complete, unless the
                // player is an admin or the builder is forced open. The lock popup's callback
                // releases the block set just above.
                if (AbstractSingleton<SaveLoadManager>.Instance.GetPagesComplete(LevelType.Story) < 2 &&
                    !AdminSettings.GetIsAdmin() && !CodeManager.Instance.CodeBuilderForcedOpen())
                {
                    SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
                        new OverlayInfo(ScriptLocalization.Get("_POPT_BUILDERLOCKED"),
                            ScriptLocalization.Get("_POPM_BUILDERLOCKED"), new[] {ScriptLocalization.Get("_POPB_OKAY")},
                            AcceptLockedEditorCallback),
                        new PopupSettings(PopupAnim.VerticalMoveFade, true)
                    );
                }
                else
                {
                    data.Add<LevelSelectMode>("Mode", LevelSelectMode.Private);

                    AbstractSingleton<MenuManager>.Instance.RequestScreen(
                        typeof(WorkshopScreen),
                        TransitionType.SlideFromBottom,
                        data,
                        null,
                        null,
                        1f
                    );
                }
            }
            else if (index == (int) MenuState.Competition)
            {
                if (CodeManager.Instance.CodeDemoNoExplore())
                {
                    SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
                        new OverlayInfo(ScriptLocalization.Get("_MM_EXPLORE"), ScriptLocalization.Get("_DEMO_FEATURE"),
                            new[] {ScriptLocalization.Get("_POPB_OKAY")})
                    );
                }
                else
                {
                    ToggleInputsBlocked(true);
                    //requires connection
                    SingletonPrefab<OnlineManager>.Instance.VerifyConnectionWithPopups(
                        false,
                        (success) =>
                        {
                            ToggleInputsBlocked(false);

                            if (success)
                            {
                                AbstractSingleton<MenuManager>.Instance.RequestScreen(
                                    typeof(CompetitionLevelsScreen),
                                    TransitionType.SlideFromBottom,
                                    data,
                                    null,
                                    null,
                                    1f
                                );
                            }
                        }
                    );
                }
            }
        }

        private void AcceptLockedEditorCallback(int button)
        {
            ToggleInputsBlocked(false);
        }

        /// <summary>
        /// Admin buttons are initialised and subscribed only for admins. For others they are
        /// destroyed later in GeneratePages.
        /// </summary>
        private void InitButtons()
        {
            _settingsButton.Init((int) MenuState.Settings);

            if (_adminStoryEditButton != null && AdminSettings.GetIsAdmin())
            {
                _adminStoryEditButton.Init((int) MenuState.StoryAdmin);
            }

            if (_adminDailyEditButton != null && AdminSettings.GetIsAdmin())
            {
                _adminDailyEditButton.Init((int) MenuState.DailyAdmin);
            }

            RegisterButtonEvents();
        }

        private void HandleLoginRefreshed()
        {
            if (_userLevelStats != null)
            {
                _userLevelStats.Refresh();
            }
        }

        private void OnDestroy()
        {
            UnregisterButtonEvents();
        }

        private void CheckToToggleAdButton()
        {
            // The button shows only if an ad was ever shown and the advert manager reports
            // interstitials for this player.
            bool visible = AbstractSingleton<SaveLoadManager>.Instance.GetDidEverShowAd() &&
                           AbstractSingleton<AdvertManager>.Instance.DoesGetInterstitials();
            _removeAdsButton.gameObject.SetActive(visible);
        }

        private void HandleRemoveAdsPressed(int index)
        {
            if (_inputBlocked)
            {
                return;
            }

            ShowRemoveAdsPopup();
        }

        private void ShowRemoveAdsPopup()
        {
            SObject details = new SObject();
            details.AddString("message", ScriptLocalization.Get("_ADHINT_TIP"));
            details.Add<System.Action<int>>("callback", HintPurchaseSuccess);
            details.Add<HintArrivalType>("via", HintArrivalType.Settings);

            SingletonPrefab<OverlayManager>.Instance.QueueOverlay(
                new OverlayInfo("HintsPurchasingPopup", details),
                new PopupSettings(PopupAnim.VerticalMoveFade)
            );
        }

        /// <summary>
        /// Runs when the purchasing popup calls back, whatever index it passes, so the button hides
        /// once interstitials are no longer served.
        /// </summary>
        private void HintPurchaseSuccess(int index)
        {
            CheckToToggleAdButton();
        }

        private void RegisterButtonEvents()
        {
            _settingsButton.OnClick += HandleFixedButtonPressed;

            if (_adminStoryEditButton != null && AdminSettings.GetIsAdmin())
            {
                _adminStoryEditButton.OnClick += HandleFixedButtonPressed;
            }

            if (_adminDailyEditButton != null && AdminSettings.GetIsAdmin())
            {
                _adminDailyEditButton.OnClick += HandleFixedButtonPressed;
            }

            _settingsMenu.EventBackButtonPressed += HandleSettingsBackPressed;
            _settingsMenu.EventRefreshLogin += HandleLoginRefreshed;
            _removeAdsButton.OnClick += HandleRemoveAdsPressed;
        }

        /// <summary>
        /// Admin buttons are unsubscribed whenever they still exist, without an admin check.
        /// Removing a handler that was never added has no effect in C#.
        /// </summary>
        private void UnregisterButtonEvents()
        {
            _settingsButton.OnClick -= HandleFixedButtonPressed;

            if (_adminStoryEditButton != null)
            {
                _adminStoryEditButton.OnClick -= HandleFixedButtonPressed;
            }

            if (_adminDailyEditButton != null)
            {
                _adminDailyEditButton.OnClick -= HandleFixedButtonPressed;
            }

            _settingsMenu.EventBackButtonPressed -= HandleSettingsBackPressed;
            _settingsMenu.EventRefreshLogin -= HandleLoginRefreshed;
            _removeAdsButton.OnClick -= HandleRemoveAdsPressed;

            if (_buttons != null)
            {
                for (int i = 0; i < _buttons.Count; i++)
                {
                    _buttons[i].OnClick -= HandleButtonIfAllowed;
                }
            }
        }

        private void HandleFixedButtonPressed(int index)
        {
            if (_inputBlocked)
            {
                return;
            }

            SObject data;

            // Opening settings blocks both the scroller and the settings button itself, and marks
            // the settings menu as open for the Escape key.
            if (index == (int) MenuState.Settings)
            {
                ToggleInputsBlocked(true);
                _settingsMenu.InitialiseValues();
                _settingsMenu.FadeIn();
                _settingsButton.ToggleInputsBlocked(true);
                _insideSettingsMenu = true;
            }
            else if (index == (int) MenuState.StoryAdmin)
            {
                data = new SObject();
                AbstractSingleton<MenuManager>.Instance.RequestScreen(
                    typeof(AdminEditScreen),
                    TransitionType.SlideFromBottom,
                    data,
                    null,
                    null,
                    1f
                );
            }
            else if (index == (int) MenuState.DailyAdmin)
            {
                // The admin daily level list is marked invalid in SaveLoadManager before its
                // screen opens.
                AbstractSingleton<SaveLoadManager>.Instance.InvalidateLevelList(
                       new LevelListID(LevelType.AdminDailyChallenge)
                );
                
                data = new SObject();
                AbstractSingleton<MenuManager>.Instance.RequestScreen(
                    typeof(AdminDailyChallengeScreen),
                    TransitionType.SlideFromBottom,
                    data,
                    null,
                    null,
                    1f
                );
            }
        }

        /// <summary>
        /// The menu argument is not read, so the Escape path passes null. The page buttons are
        /// unblocked one frame later and the settings button after three end-of-frame waits, so the
        /// closing tap cannot trigger either.
        /// </summary>
        private void HandleSettingsBackPressed(HomepageMenu menu)
        {
            StartCoroutine(OneFrameDelayToggleInputsBlocked(false));
            StartCoroutine(OneFrameDelayUnblockSettingsButton());
            _settingsMenu.FadeOut();

            _insideSettingsMenu = false;
        }

        private Color GetColorForButtonText(MenuState state)
        {
            // Story's text colour is the fallback for every state not listed, including
            // Competition.
            Color retCol = _storyTextColour;

            switch (state)
            {
                case MenuState.DailyChallenge:
                    retCol = _dailyTextColour;
                    break;
                case MenuState.UserLevels:
                    retCol = _publicTextColour;
                    break;
                case MenuState.Workshop:
                    retCol = _editorTextColour;
                    break;
                case MenuState.Endless:
                    retCol = _endlessTextColour;
                    break;
            }

            // The serialized alpha is discarded; every label is drawn at 0.9 opacity.
            return new Color(retCol.r, retCol.g, retCol.b, 0.9f);
        }

        private IEnumerator OneFrameDelayUnblockSettingsButton()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            _settingsButton.ToggleInputsBlocked(false);
        }

        /// <summary>
        /// Writes the alpha to every hexagon material copy, but not to the intro icon or to objects
        /// such as stats and text.
        /// </summary>
        public void SetAlphas(float alpha)
        {
            if (_materials != null)
            {
                for (int i = 0; i < _materials.Count; i++)
                {
                    _materials[i].SetFloat(_shaderIdAlpha, alpha);
                }
            }
        }

        /// <summary>
        /// Only the user-levels stats are kept, as _userLevelStats, because swipe and competition
        /// handling call into them later.
        /// </summary>
        private void AddExtraGraphics(MenuState type, Transform parent)
        {
            switch (type)
            {
                case MenuState.Story:
                    AddStatsPrefab(_storyProgressPrefab, parent);
                    break;
                case MenuState.UserLevels:
                    //demo- don't need this
                    if (!CodeManager.Instance.CodeDemoNoExplore())
                    {
                        GenericProgressStats stats =
                            AddStatsPrefab(_publicProgressPrefab, parent);
                        if (stats != null)
                        {
                            _userLevelStats = (UserLevelStats) stats;
                        }
                    }

                    break;
                case MenuState.Workshop:
                    AddStatsPrefab(_workshopProgressPrefab, parent);
                    break;
                case MenuState.DailyChallenge:
                    AddStatsPrefab(_dailyProgressPrefab, parent);
                    break;
                case MenuState.Endless:
                    AddStatsPrefab(_endlessProgressPrefab, parent);
                    break;
            }
        }

        /// <summary>
        /// The stats component is searched in the prefab's children, and its rank button is routed
        /// to HandleRankButtonPressed. A missing prefab or component returns null.
        /// </summary>
        private GenericProgressStats AddStatsPrefab(GameObject prefab, Transform parent)
        {
            if (prefab != null)
            {
                GameObject storyStatsObject = Instantiate(prefab);
                storyStatsObject.transform.SetParent(parent);
                storyStatsObject.transform.localPosition = Vector3.zero;
                storyStatsObject.transform.localScale = Vector3.one;

                GenericProgressStats progressStats = storyStatsObject.GetComponentInChildren<GenericProgressStats>();

                if (progressStats != null)
                {
                    progressStats.EventButtonPressed += HandleRankButtonPressed;
                }

                return progressStats;
            }

            return null;
        }

        /// <summary>
        /// The rank page is turned into the menu page to come back to: Story 1, Endless 2, Daily 3,
        /// and any other page 4.
        /// </summary>
        private void HandleRankButtonPressed(int index, RankPage page)
        {
            if (_inputBlocked)
            {
                return;
            }

            if (page == RankPage.Story)
            {
                _lastPage = 1;
            }
            else if (page == RankPage.Endless)
            {
                _lastPage = 2;
            }
            else if (page == RankPage.Daily)
            {
                _lastPage = 3;
            }
            else
            {
                _lastPage = 4;
            }

            ToggleInputsBlocked(true);
            SObject data = new SObject();
            data.Add<RankPage>("StartPage", page);
            AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(RankScreen), TransitionType.SlideFromTop, data);
        }

        /// <summary>
        /// Kills running tweens on the material, tweens "_Pressed" to 1 over 0.06 s and then back
        /// to 0 over 0.11 s. That is 0.17 s in all, finishing inside the 0.26 s wait in
        /// CheckForScroll.
        /// </summary>
        private IEnumerator AnimateMMButton(int index)
        {
            MainMenuRectButton foundButton = GetButtonWithIndex(index);

            if (foundButton != null)
            {
                MeshRenderer mr = foundButton.GetComponentInChildren<MeshRenderer>();
                if (mr != null)
                {
                    mr.material.DOKill();
                    mr.material.DOFloat(1f, "_Pressed", 0.06f);
                    yield return new WaitForSeconds(0.06f);
                    mr.material.DOFloat(0f, "_Pressed", 0.11f);
                }
            }
        }

        /// <summary>
        /// A linear search that returns the first button with this press index in creation order,
        /// or null when none matches.
        /// </summary>
        private MainMenuRectButton GetButtonWithIndex(int index)
        {
            for (int i = _buttons.Count, j = 0; j < i; j++)
            {
                if (_buttons[j].Index == index)
                {
                    return _buttons[j];
                }
            }

            return null;
        }

        /// <summary>
        /// Called when page 4 is reached and at startup when the start page is 3. It does nothing
        /// when no user-levels stats exist.
        /// </summary>
        private void CheckForBuildRanks()
        {
            if (_userLevelStats != null)
            {
                _userLevelStats.Refresh();
            }
        }
    }
}
