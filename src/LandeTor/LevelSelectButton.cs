/*
 * Drives one tile in a level-select grid: it takes a LevelInfo through SetLevel and shows a
 * spinner until the level's data and thumbnail arrive, then fills in the info bar, score icon and
 * admin labels. SetLevel starts the WaitForLevelInfo coroutine, which polls LevelInfo.IsLoaded
 * every frame and raises EventLevelDataLoaded or EventLevelIsInvalid. It then waits for SetImage
 * to set _imageLoaded before calling LevelInfoReload. The thumbnail is drawn with a per-instance
 * copy of a fade material whose "_Fade" float is tweened by DOTween for the fade-in and the
 * disabled dim. Presses from the collider, move buttons, favourite heart and endless button are
 * passed on as this class's events, with child subscriptions added in OnEnable and removed in
 * OnDisable.
 */
using System;
using System.Collections;

using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace LandeTor {
	public class LevelSelectButton : MonoBehaviour, IScreenshotHoldable {
		public delegate void ButtonEvent(LevelSelectButton button);
		public event ButtonEvent EventButtonPressed;
		public event ButtonEvent EventDeleteButtonPressed;
		public event ButtonEvent EventLevelDataLoaded;
		public event ButtonEvent EventLevelIsInvalid;
		public event ButtonEvent EventMoveLeftPressed;
		public event ButtonEvent EventMoveRightPressed;
		public event ButtonEvent EventImageLoaded;
		public delegate void FavouriteEvent(LevelSelectButton button, bool favourited);
		public event FavouriteEvent EventFavouriteToggled;
		
		/// <summary>
		/// The state comes from the endless button; SetupLevelInfoBar and the blank-level path use
		/// 0 when the level has no endless id.
		/// </summary>
		public delegate void ButtonCycleEvent(LevelSelectButton button, int state);
		public event ButtonCycleEvent EventEndlessChanged;

		public LevelInfo LevelInfo { get; private set; }

		/// <summary>
		/// This is false while LevelInfo is null, so an empty tile is not reported as a new-level
		/// button.
		/// </summary>
		public bool NewLevelButton {
			get { return LevelInfo != null && LevelInfo.BlankLevel; }
		}

		/// <summary>
		/// Set only by ToggleDisabled; OnMouseDown ignores presses while it is true, and SetImage
		/// skips its fade-in so the dimmed value is kept.
		/// </summary>
		public bool Disabled { get; private set; }
		
		// Reference to icons shown based on score
		public ScoreIcon ScoreIcon;

		// References
		[Header("References")]
		[SerializeField] private GameObject _moveButtons;
		[SerializeField] private Image _plus;
		[SerializeField] Image _loadingSpinner;
		[SerializeField] Image _borderOutline;
		[SerializeField] GameObject _infoBar;
		[SerializeField] TextMeshProUGUI _starsText;

		/// <summary>
		/// Local Y positions for the score icon and the score holder; the bar/info-bar variants
		/// apply when _infoBar is active and the others when it is not.
		/// </summary>
		private const float SCORE_ICON_HEIGHT = 22;
		private const float SCORE_ICON_BAR_HEIGHT = -27;
		private const float SCORE_NORMAL_HEIGHT = -344;
		private const float SCORE_INFO_BAR_HEIGHT = -352;
		private const float SCORE_NORMAL_SCALE = 1;

		/// <summary>
		/// Used by FocusElements, which picks the iPhone X value when LayoutHelper.IsIphoneX() is
		/// true.
		/// </summary>
		private const float SCORE_FOCUS_HEIGHT = -412.5f;
		private const float SCORE_FOCUS_HEIGHT_IPHONE_X = -371.7f;
		private const float SCORE_FOCUS_SCALE = 1.1f;
		public static readonly float LEVEL_INFO_FOCUS_SCALE = 1.6f;
		public static readonly float LEVEL_INFO_FOCUS_Y = 35;
		public static readonly float LEVEL_INFO_FOCUS_LOCAL_Y = -69;
		public static readonly float LEVEL_INFO_FOCUS_Z = -0.5f;
		
		private const float EMPTY_ICON_INFO_BAR_HEIGHT = -27;
		
		[SerializeField] ColliderButton _moveLeftButton;
		[SerializeField] ColliderButton _moveRightButton;
		[SerializeField] ColliderButton _deleteButton;

		[SerializeField] Material _sharedMaterial;
		[SerializeField] Material _activeLevelMaterial;

		[SerializeField] Image _emptyScoreIcon;
		[SerializeField] RectTransform _scoreHolderTransform;
		
		[SerializeField] GameObject _dailyChallengeAward;

		// Sprites
		[Header("Sprites")]
		[SerializeField] private Sprite _blankLevelSprite;
		[SerializeField] private Sprite _noneSprite;
		[SerializeField] private Sprite _failSprite;
		[SerializeField] private Sprite _okSprite;
		[SerializeField] private Sprite _perfectSprite;
		
		// Material for texture fading
		[SerializeField] Material _thumbMaterial;
		[SerializeField] Material _thumbMaterialLowPower;
		/// <summary>
		/// Awake caches this id for "_Fade" so SetFloat calls avoid a name lookup; the DOFloat
		/// tweens still pass the name string.
		/// </summary>
		private int ID_Fade;
		
		// Admin Labels
		[SerializeField] TextMeshProUGUI _moveCountText;
		[SerializeField] TextMeshProUGUI _adminRating;
		[SerializeField] TextMeshProUGUI _adminCompletes;
		[SerializeField] TextMeshProUGUI _adminMoveCount;
		[SerializeField] TextMeshProUGUI _adminQualityNum;
		[SerializeField] TextMeshProUGUI _adminDCDay;
		[SerializeField] TextMeshProUGUI _adminDCDayOld;

		[SerializeField] InfoBarHeartEffect _favourite;
		
		[SerializeField] InfoBarMultiPressButton _endlessButton;
		
		Image _image;
		/// <summary>
		/// Set by SetImage and cleared by Clear; WaitForLevelInfo will not call LevelInfoReload
		/// until it is true.
		/// </summary>
		bool _imageLoaded;
		/// <summary>
		/// True only for a press that began while the tile was enabled; OnMouseUpAsButton fires
		/// EventButtonPressed only when it is set.
		/// </summary>
		bool _mousedDown;
		CanvasGroup _canvasGroup;
		CanvasGroup _endlessCanvas;

		[SerializeField] private Collider2D _collider;

		/// <summary>
		/// Kept so that Clear can stop a coroutine that is still waiting on the previous level.
		/// </summary>
		IEnumerator _waitForLevelRoutine;

		/// <summary>
		/// Per-instance copy made in Awake, so fading one tile does not change other tiles that use
		/// the same material asset.
		/// </summary>
		Material _fadeMaterial;
		
		/// <summary>
		/// Set in LevelInfoReload for admin levels with no moves or that are deleted; SetImage uses
		/// it to keep _plus visible as a rotated X.
		/// </summary>
		bool _adminBigX;
		/// <summary>
		/// When true, ToggleEditMode refuses to show the move buttons.
		/// </summary>
		bool _blankLevel;
		bool _visible;
		/// <summary>
		/// The image is enabled only when _visible is true and this is false; see ToggleScreenshot.
		/// </summary>
		bool _hiddenWhenUsed;
		/// <summary>
		/// Holds the last daily-challenge day drawn by Update, so the labels are rebuilt only when
		/// LevelInfo.DailyChallengeDay changes; it starts at 0, so a day value of 0 is never drawn.
		/// </summary>
		private int _dailyChallengeDrawn;

		void Awake() {
			ID_Fade = Shader.PropertyToID("_Fade");
			_image = GetComponent<Image>();
			_canvasGroup = GetComponent<CanvasGroup>();
			_endlessCanvas = _endlessButton == null ? null : _endlessButton.GetComponent<CanvasGroup>();
			

			// FindObjectOfType needs an AllRendering in the scene; its menu camera is handed to
			// the favourite and endless buttons.
			var allRender = FindObjectOfType<AllRendering>();
			var camera = allRender.MenuCamera;

			if (_favourite != null) {
				_favourite.Init(camera);
			}
			
			if (_endlessButton != null) {
				_endlessButton.Init(camera);
			}

			// Instantiate gives this tile its own material, so its "_Fade" value is independent of
			// other tiles.
			if (AbstractSingleton<SaveLoadManager>.Instance.GetLowPowerMode()) {
				_fadeMaterial = Instantiate(_thumbMaterialLowPower);
			}
			else {
				_fadeMaterial = Instantiate(_thumbMaterial);
			}


			// The texture is copied from the image's current material before that material is
			// replaced.
			_fadeMaterial.mainTexture = _image.material.mainTexture;
			_image.material = _fadeMaterial;

			if (_plus != null) {
				_plus.enabled = false;
			}

			if (_dailyChallengeAward != null) {
				_dailyChallengeAward.SetActive(false);
			}

			if (_emptyScoreIcon != null) {
				// The empty score icon starts fully transparent; SetupLevelInfoBar fades it in for
				// levels that are neither LocalWorkshop nor OnlineSelf.
				_emptyScoreIcon.color = new Color(_emptyScoreIcon.color.r, _emptyScoreIcon.color.g, _emptyScoreIcon.color.b, 0f);
			}
		    
			// Admins keep the labels hidden until LevelInfoReload turns them on; for everyone else
			// they are destroyed, and destroyed Unity objects then compare equal to null, so the
			// later null checks skip them.
			if ( AdminSettings.IsAdmin) {
				if ( _adminRating != null ) _adminRating.transform.gameObject.SetActive(false);
				if ( _adminCompletes != null ) _adminCompletes.transform.gameObject.SetActive(false);
				if ( _adminMoveCount != null ) _adminMoveCount.transform.gameObject.SetActive(false);
			}
			else {
				if ( _adminMoveCount != null && _adminMoveCount.gameObject != null ) Destroy(_adminMoveCount.gameObject);
				if ( _adminRating != null && _adminRating.gameObject != null ) Destroy(_adminRating.gameObject);
				if ( _adminCompletes != null && _adminCompletes.gameObject != null ) Destroy(_adminCompletes.gameObject);
			}
		}

		void OnDestroy() {
			if (_image != null && _image.sprite != null) {
				Destroy(_image);
				_image = null;
			}
		}

		public void EnableImage() {
			// This goes through ToggleScreenshot, so it does nothing for null or blank levels and
			// still honours hide-when-used.
			ToggleScreenshot(true);
		}

		public void ToggleDisabled(bool disabled, bool animate = false) {
			Disabled = disabled;

			// Fade 0.5 dims the thumbnail and 1 shows it fully.
			float newValue = (disabled) ? 0.5f : 1f;

			// DOKill first, so a fade-in started by SetImage cannot overwrite the new value.
			_fadeMaterial.DOKill();

			if (animate) {
				_fadeMaterial.DOFloat(newValue, "_Fade", 0.25f);
			}
			else {
				_fadeMaterial.SetFloat(ID_Fade, newValue);
			}
		}

		public void FocusElements(float speed = 0.30f, float delay = 0.1f)
		{
			// Stopping earlier tweens keeps a focus move and an unfocus move from running at the
			// same time.
			_scoreHolderTransform.transform.DOKill();
			
            _scoreHolderTransform.transform
                .DOLocalMoveY(LayoutHelper.IsIphoneX() ? SCORE_FOCUS_HEIGHT_IPHONE_X : SCORE_FOCUS_HEIGHT, speed)
                .SetEase(Ease.OutCubic).SetDelay(delay);
		}

		public void UnfocusElements(float speed = 0.16f)
		{
			_scoreHolderTransform.transform.DOKill();
			
			// _infoBar is read here without a null check, so it has to be assigned for this call.
			_scoreHolderTransform.transform
				.DOLocalMoveY(_infoBar.activeSelf ? SCORE_INFO_BAR_HEIGHT : SCORE_NORMAL_HEIGHT, speed)
				.SetEase(Ease.OutCubic);
		}

		public void SetLevel(LevelInfo level, bool forceSame = false) {
			// A repeat call for the same GUID is ignored unless forceSame is set. level must not
			// be null, because level.GUID and LevelInfo.Type are read without checks.
			if (!forceSame && LevelInfo != null && LevelInfo.GUID == level.GUID) {
				return;
			}

			if ( _adminQualityNum != null ) {
				_adminQualityNum.gameObject.SetActive(false);
			}
			
			LevelInfo = level;
			_adminBigX = false;

			// Clearing the sprite lets ToggleLoadingSpinner show the spinner and lets SetImage
			// accept the new thumbnail, since it rejects a sprite when one is already set.
			_image.sprite = null;

			if (_moveCountText != null) {
				_moveCountText.text = string.Empty;
			}

			ToggleLoadingSpinner(true);
			ToggleScreenshot(false);

			
			if ( ScoreIcon != null ) ScoreIcon.SetStyle(ScoreIconStyle.Hidden);

			bool arHunt = LevelInfo.Type == LevelType.ARHuntA;
			bool arHuntLoaded = false;

			if ( arHunt ) {
				// An AR hunt level counts as found when this PlayerPrefs int is positive, or
				// always for admins; a missing key reads as 0, so the tile shows the plus instead
				// of loading.
				string key = "ARFndP_" + LevelInfo.GUID;
				var value = PlayerPrefs.GetInt(key);
				arHuntLoaded = value > 0;

				if ( AdminSettings.GetIsAdmin()) {
					arHuntLoaded = true;
				}
			}

			if ( arHunt &&!arHuntLoaded ) {
				ToggleLoadingSpinner(false);
				ToggleBorderOutline(true);
				ToggleEditMode(false);
				ToggleScreenshot(false);

				if (_plus != null) {
					_plus.enabled = true;
					_plus.transform.localRotation = Quaternion.identity;
				}
			}
			else if (LevelInfo != null && !LevelInfo.BlankLevel && isActiveAndEnabled) {
				_blankLevel = false;
				// Load additional info
				_waitForLevelRoutine = WaitForLevelInfo();
				StartCoroutine(_waitForLevelRoutine);
			}
			else {
				_blankLevel = true;
				ToggleLoadingSpinner(false);
				ToggleBorderOutline(true);
				ToggleEditMode(false);
				ToggleScreenshot(false);
				if (_favourite != null) {
					_favourite.UpdateFavourite(false);
				}
				if ( _endlessButton != null ) _endlessButton.SetState(0);
				if (_plus != null) {
					_plus.enabled = true;
					_plus.transform.localRotation = Quaternion.identity;
					_plus.transform.localScale = Vector3.one;
				}
			}
		}

		public void Clear() {
			// The routine is stopped first so it cannot touch LevelInfo after it is set to null
			// below.
			if (_waitForLevelRoutine != null) {
				StopCoroutine(_waitForLevelRoutine);
			}

			LevelInfo = null;
			_image.enabled = false;
			_visible = false;
			_hiddenWhenUsed = false;
			_imageLoaded = false;

			if (_plus != null) {
				_plus.enabled = false;
			}

			if (_moveCountText != null) {
				_moveCountText.text = string.Empty;
			}

			_fadeMaterial.DOKill();
			_fadeMaterial.SetFloat(ID_Fade, 0f);

			// The sprite is not cleared here, so if one is still set, ToggleLoadingSpinner keeps
			// the spinner hidden.
			ToggleLoadingSpinner(true);
			ToggleBorderOutline(true);
			if ( _starsText != null ) _starsText.text = "?";
		}

		public LevelInfo GetLevelInfo()
		{
			return LevelInfo;
		}
		
		public void SetToBlankWorkshop()
		{
			// This sets only the placeholder data; the visual reset that SetLevel does is not run
			// here.
			LevelInfo = global::LevelInfo.EmptyWorkshop();
			LevelInfo.BlankLevel = true;
			_blankLevel = true;
		}

		public void ToggleHideWhenUsed(bool hidden) {
			_hiddenWhenUsed = hidden;
			ToggleScreenshot(_visible);
		}

		public void ToggleScreenshot(bool visible) {
			if (LevelInfo == null|| LevelInfo.BlankLevel || _image == null) {
				return;
			}

			// _visible is stored even while the tile is hidden, so ToggleHideWhenUsed can apply it
			// later; with visible true and hidden true the image is off, and it comes back on once
			// hidden is cleared.
			_visible = visible;
			_image.enabled = _visible && !_hiddenWhenUsed;
		}
		
		public void ToggleInfoBar(bool visible) {
			
			if (_infoBar != null) {
				_infoBar.SetActive(visible);
			}
		}

		public void ToggleSharedMaterial(bool shared) {
			// Switching back to _fadeMaterial keeps its own fade value, because the shared
			// material never changes it.
			SetMaterial(shared ? _sharedMaterial : _fadeMaterial);
		}

		public void ToggleIgnoreParentCanvas(bool ignore) {
			_canvasGroup.ignoreParentGroups = ignore;
		}

		public void FadeOut(TweenCallback onComplete) {
			_fadeMaterial.DOFloat(0f, "_Fade", 0.3f).SetEase(Ease.OutCubic);
			// onComplete is attached only to the canvas-group tween; both tweens run for 0.3s.
			_canvasGroup.DOFade(0f, 0.3f).SetEase(Ease.OutCubic).OnComplete(onComplete);
		}

		IEnumerator WaitForLevelInfo() {
			// The first yield always waits one frame before LevelInfo.IsLoaded is read.
			yield return new WaitForEndOfFrame();

			while (LevelInfo.IsLoaded == global::LevelInfo.LoadState.Loading) {
				yield return new WaitForEndOfFrame();
			}

			// On failure the spinner is hidden and listeners are told, and the routine ends before
			// the info bar or image wait.
			if (LevelInfo.IsLoaded == global::LevelInfo.LoadState.Failed) {
				ToggleLoadingSpinner(false);

				if (EventLevelIsInvalid != null) {
					EventLevelIsInvalid(this);
				}

				yield break;
			}
			
			if (EventLevelDataLoaded != null) {
				EventLevelDataLoaded(this);
			}

			SetupLevelInfoBar();

			if ( ScoreIcon != null ) {
				ScoreIcon.transform.localPosition = new Vector3(ScoreIcon.transform.localPosition.x, _infoBar != null && _infoBar.activeSelf ? SCORE_ICON_BAR_HEIGHT : SCORE_ICON_HEIGHT, ScoreIcon.transform.localPosition.z);
			}

			if (_moveCountText != null) {
				// The move count is left blank for LocalWorkshop and OnlineSelf levels.
				if ( LevelInfo.Type != LevelType.LocalWorkshop && LevelInfo.Type != LevelType.OnlineSelf ) {
					this._moveCountText.text = LevelInfo.MoveCount.ToString();	
				}
				else {
					this._moveCountText.text = string.Empty;	
				}
			}
			
			// The routine stays here until SetImage accepts a sprite for this GUID;
			// LevelInfoReload runs only after that.
			while (!_imageLoaded) {
				yield return new WaitForEndOfFrame();
			}

			LevelInfoReload();
		}

		/// <summary>
		/// This is public, so it can be called again to refresh the score and admin labels after
		/// LevelInfo changes.
		/// </summary>
		public void LevelInfoReload() {
			if (LevelInfo.ShowScore()) {
				ScoreHelper.SetScore(ScoreIcon, LevelInfo);
			}

			
			
			//verify admin
			if ( _endlessButton != null && _endlessCanvas != null)
			{
				if ( !AdminSettings.GetIsAdmin())
				{
					_endlessButton.gameObject.SetActive(false);
					_endlessCanvas.alpha = 0f;
				}
				else
				{
					_endlessButton.gameObject.SetActive(true);
					_endlessCanvas.alpha = 1f;
				}
			}
			
			if (LevelInfo.Type != LevelType.LocalWorkshop) {
				if ( AdminSettings.GetIsAdmin() ) {
					// A level counts as having no moves only when MoveCount is 0 and Moves is null
					// or empty.
					bool hasNoMoves = LevelInfo.MoveCount == 0 && (LevelInfo.Moves == null || LevelInfo.Moves.Count == 0) ;
					bool isDeleted = LevelInfo.Deleted;

					if ( hasNoMoves || isDeleted ) {
						_adminBigX = true;
						if ( _plus != null) {
							_plus.enabled = true;
							// Rotating the plus by 45° turns it into an X; it is doubled in size,
							// or scaled 5 times for deleted levels.
							_plus.transform.localRotation = Quaternion.Euler(new Vector3(0,0,45));
							_plus.transform.localScale =new Vector3 (2,2,2);
                        
							if ( isDeleted) {
								_plus.transform.localScale = new Vector3(5, 5, 5);
							}
						}
					}
					if (LevelInfo.Type != LevelType.DailyChallenge) {

						// The rating is Resets / Completes / MoveCount, and 0 when either divisor
						// is not positive. Example: 30 resets, 10 completes, 3 moves gives 1,
						// shown as "R1"; 0.4567 is rounded to "R0.46".
						float rating = LevelInfo.Completes <= 0 || LevelInfo.MoveCount <=0 ? 0 : (LevelInfo.Resets * 1f) / (LevelInfo.Completes * 1f) / (LevelInfo.MoveCount*1f);
						int completes = LevelInfo.Completes;
                    
						if ( _emptyScoreIcon != null ) _emptyScoreIcon.enabled = false;
                    
						if ( ScoreIcon != null ) {
							ScoreIcon.transform.localPosition = new Vector3(100, ScoreIcon.transform.localPosition.y, ScoreIcon.transform.localPosition.z);
							ScoreIcon.transform.localScale = new Vector3(.5f, .5f, .5f);
						}
						if ( _moveCountText != null ) {
							_moveCountText.transform.localPosition = new Vector3(0, 82.5f, 0);
							_moveCountText.fontSizeMax = 51.8f;
						}
						if ( _adminRating != null ) {
							_adminRating.transform.gameObject.SetActive(true);
							_adminRating.text = "R" + Mathf.Round(rating * 100) / 100;
						}
                    
						if ( _adminCompletes != null ) {
							_adminCompletes.transform.gameObject.SetActive(true);
							_adminCompletes.text = "C" + completes;
						}
                    
						if ( _adminMoveCount != null ) {
							_adminMoveCount.transform.gameObject.SetActive(true);
							_adminMoveCount.text = "M" + LevelInfo.MoveCount;
						}
					}
				}
			}
			
			if ( LevelInfo.Type == LevelType.AdminDailyChallenge) {
				// The score icons are destroyed and their fields nulled, so later calls skip them;
				// nothing here recreates them.
				if ( ScoreIcon != null ) {
					Destroy(ScoreIcon.gameObject);
					ScoreIcon = null;
				}
				if ( _emptyScoreIcon != null ) {
					Destroy(_emptyScoreIcon.gameObject);
					_emptyScoreIcon = null;
				}
			}
			
			if (AdminSettings.IsAdmin && LevelInfo.Type != LevelType.DailyChallenge && LevelInfo.Type != LevelType.LocalWorkshop) {
				SetQuality(LevelInfo.Quality);
			}
		}

		public void UpdateFavourite(int numStars, bool favourited) {
			// _starsText and _favourite are used without null checks, so both must be assigned.
			_starsText.text = NumberFormat.Format(numStars);	
			
			_favourite.UpdateFavourite(favourited);

		}

		public void UpdateEndless(int state) {
			_endlessButton.SetState(state);
		}
		
		Sprite DebugLoadDefault() {
			string fileLocation = Application.persistentDataPath + "/Screenshots/default.png";

			if (string.IsNullOrEmpty(fileLocation)) {
				return null;
			}

			if (!System.IO.File.Exists(fileLocation)) {
				return null;
			}

			Texture2D texture = new Texture2D(2, 2);
			var bytes = System.IO.File.ReadAllBytes(fileLocation);
			texture.LoadImage(bytes);
			
			return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
		
		

		public void SetImage(string GUID, Sprite sprite = null) {
			// A sprite for a different GUID is dropped, which stops a late thumbnail from landing
			// on a tile that now shows another level.
			if (GetLevelInfo() != null && GetLevelInfo().GUID != GUID) {
				return;
			}

			// Once a sprite is set, only LocalWorkshop levels accept a replacement; when LevelInfo
			// is null, any sprite is accepted.
			if (LevelInfo != null && (LevelInfo.Type != LevelType.LocalWorkshop && _image.sprite != null)) {
				return;
			}

			if (_plus != null) {
				_plus.enabled = _adminBigX;
			}

			ToggleLoadingSpinner(false);
			ToggleBorderOutline(false);

			_image.sprite = sprite;
			// This prepares the image's current material, which is the shared one if
			// ToggleSharedMaterial(true) was called last.
			SetupMaterial(_image.material);

			if (!Disabled) {
				_fadeMaterial.DOKill();
				// The fade restarts from 0 and rises to 1 over 0.5s, unless the tile is disabled
				// and keeps its dim value.
				_fadeMaterial.SetFloat(ID_Fade, 0f);
				_fadeMaterial.DOFloat(1f, "_Fade", 0.5f);
			}

			_image.color = Color.white;

			// Setting this releases WaitForLevelInfo, which then calls LevelInfoReload.
			_imageLoaded = true;

			if (EventImageLoaded != null) {
				EventImageLoaded(this);
			}
		}

		public void SetFade(float fade) {
			_fadeMaterial.DOKill();
			_fadeMaterial.SetFloat(ID_Fade, fade);
		}

		public Sprite GetImage() {
			if (_image != null && _image.sprite != null) {
				return _image.sprite;
			}

			return null;
		}

		public void ToggleEditMode(bool enabled) {
			// Blank levels never enter edit mode, whatever the caller asks.
			enabled = enabled && !_blankLevel;
			
			// Killing the old tweens also drops a pending OnComplete from an earlier close, so a
			// quick close-then-open does not deactivate _moveButtons.
			_moveLeftButton.transform.DOKill();
			_moveRightButton.transform.DOKill();

			if (enabled) {
				// The tile collider is off while the move buttons show, so taps reach those
				// buttons instead of the tile.
				if ( _collider != null ) _collider.enabled = false;
				_moveButtons.SetActive(true);

				_moveLeftButton.transform.localScale = Vector3.zero;
				_moveRightButton.transform.localScale = Vector3.zero;

				_moveLeftButton.transform.DOScale(enabled ? 1 : 0, 0.1f).SetEase(Ease.InBack);
			}
			else {
				if ( _collider != null ) _collider.enabled = true;
				// _moveButtons is deactivated only after the left button has finished shrinking.
				_moveLeftButton.transform.DOScale(enabled ? 1 : 0, 0.1f).SetEase(Ease.OutBack).OnComplete(() => _moveButtons.SetActive(false));
			}

			_moveRightButton.transform.DOScale(enabled ? 1 : 0, 0.1f).SetEase(enabled ? Ease.InBack : Ease.OutBack);
		}

		public void DeleteButtonPressed() {
			if (EventDeleteButtonPressed != null) {
				EventDeleteButtonPressed(this);
			}
		}

		/// <summary>
		/// Unity mouse callbacks on the collider: a press counts only if it started while enabled
		/// and was released over the same collider.
		/// </summary>
		void OnMouseDown() {
			if (Disabled) {
				return;
			}
			_mousedDown = true;
		}

		void OnMouseUpAsButton() {
			if (_mousedDown) {
				if (EventButtonPressed != null) {
					EventButtonPressed(this);
				}

				_mousedDown = false;
			}
		}

		void Update() {
			if (_mousedDown) {
				// Touch platforms check for active touches and others check mouse button 0, so a
				// release anywhere cancels the pending press.
				if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
					if (Input.touchCount == 0) {
						_mousedDown = false;
					}
				} else {
					if (!Input.GetMouseButton(0)) {
						_mousedDown = false;
					}
				}
			}

			if ( LevelInfo != null && _dailyChallengeDrawn != LevelInfo.DailyChallengeDay ) {
				if ( LevelInfo.IsLoaded == global::LevelInfo.LoadState.Loaded ) {
					if ( LevelInfo.Type == LevelType.AdminDailyChallenge && AdminSettings.GetIsAdmin()) {
						if ( _adminDCDay != null && _adminDCDayOld != null ) {
							int nextDay = LevelInfo.DailyChallengeDay;
							int prevDay = LevelInfo.DailyChallengeDayOriginal;

							// prevDay 0 means there is no original day. Example: original 5 and
							// current 7 shows both labels; original 5 and current 0 shows
							// "DELETED".
							bool dayChanged = prevDay > 0 && prevDay != nextDay;

							_dailyChallengeDrawn = nextDay;

							if ( dayChanged) {
								_adminDCDayOld.gameObject.SetActive(true);
								_adminDCDayOld.text = DailyDateString(prevDay);
								_adminDCDay.text = DailyDateString(nextDay);
								if (nextDay <= 0) {
									_adminDCDay.text = "DELETED";
								}
							}
							else {
								_adminDCDayOld.gameObject.SetActive(false);
								_adminDCDay.text = DailyDateString(nextDay);
							}
						} 
					}
				}
			} 
		}

		private static string DailyDateString(int day) {
			DateTime startDateTime = new DateTime(2016, 12, 1);
			// The day number is added to a fixed start date and formatted as day/abbreviated
			// month; days up to one past the current daily day are wrapped in "**".
			startDateTime = startDateTime.AddDays(day);
			string finalDate = startDateTime.ToString("dd/MMM");
			bool visible = day <= SingletonPrefab<OnlineManager>.Instance.CurrentDailyDay+1;
			if ( visible ) {
				finalDate = "**" + finalDate + "**";
			}

			return finalDate;
		}

		void MoveLeftPressed() {
			if (EventMoveLeftPressed != null) {
				EventMoveLeftPressed(this);
			}
		}

		void MoveRightPressed() {
			if (EventMoveRightPressed != null) {
				EventMoveRightPressed(this);
			}
		}

		void HandleFavouriteToggled(bool favourited) {
			// Toggles are ignored until the level has loaded, so listeners always receive a loaded
			// LevelInfo; HandleEndlessChanged below follows the same rule.
			if (LevelInfo == null || LevelInfo.IsLoaded != global::LevelInfo.LoadState.Loaded) {
				return;
			}

			if (EventFavouriteToggled != null) {
				EventFavouriteToggled(this, favourited);	
			}
		}
		
		public void HandleEndlessChanged(int state) {
			if (LevelInfo == null || LevelInfo.IsLoaded != global::LevelInfo.LoadState.Loaded) {
				return;
			}

			if ( EventEndlessChanged != null) {
				EventEndlessChanged(this, state);
			}
		}

		public int GetEndlessState() {
			// _endlessButton is read without a null check.
			return _endlessButton.State;
		}

		void SetupLevelInfoBar() {
			if (LevelInfo.ShowInfoBar()) {
				ToggleInfoBar(true);

				if (_starsText != null) {
					this._starsText.text = NumberFormat.Format(LevelInfo.NumStars);
				}

				if (_emptyScoreIcon != null) {
					_emptyScoreIcon.transform.localPosition = new Vector3(_emptyScoreIcon.transform.localPosition.x, EMPTY_ICON_INFO_BAR_HEIGHT, _emptyScoreIcon.transform.localPosition.z);
				}

				if (_favourite != null) {
					_favourite.UpdateFavourite(AbstractSingleton<SaveLoadManager>.Instance.GetIsFavourite(LevelInfo.GUID));
				}
				
				if (_endlessButton != null) {
					int state = 0;
					// A non-empty EndlessId uses the endless difficulty, with 0 raised to 1 so an
					// endless level never shows the off state; with no id the state is 0.
					if ( LevelInfo.EndlessId != null && LevelInfo.EndlessId.Length != 0 ) {
						state = LevelInfo.EndlessDifficulty;
						if ( state == 0 ) state = 1;
					}
					_endlessButton.SetState(state );
				}
			} 
			
			if ( LevelInfo.Type != LevelType.LocalWorkshop && LevelInfo.Type != LevelType.OnlineSelf ) {
				// _emptyScoreIcon is used here without a null check.
				_emptyScoreIcon.DOFade(1, .2f);
			}
		}

		void OnEnable() {
			// Each subscription added here is removed in OnDisable, so a disabled tile raises no
			// events.
			_moveLeftButton.EventButtonPressed += MoveLeftPressed;
			_moveRightButton.EventButtonPressed += MoveRightPressed;

			if (_deleteButton != null) {
				_deleteButton.EventButtonPressed += DeleteButtonPressed;
			}

			if (_favourite != null) {
				_favourite.EventFavouriteToggled += HandleFavouriteToggled;
			}
			
			if ( _endlessButton != null ) {
				_endlessButton.EventStateChanged += HandleEndlessChanged;
			}
		}

		void OnDisable() {
			_moveLeftButton.EventButtonPressed -= MoveLeftPressed;
			_moveRightButton.EventButtonPressed -= MoveRightPressed;

			if (_deleteButton != null) {
				_deleteButton.EventButtonPressed -= DeleteButtonPressed;
			}

			if (_favourite != null) {
				_favourite.EventFavouriteToggled -= HandleFavouriteToggled;
			}
			
			if ( _endlessButton != null ) {
				_endlessButton.EventStateChanged -= HandleEndlessChanged;
			}
		}

		public Vector3 GetLevelAnimCenter() {
			// The point 1.1 local units below the pivot is converted to world space, with z
			// flattened to 0.
			Vector3 newPos = transform.TransformPoint(new Vector3(0f, -1.1f, 0f));
			newPos.z = 0f;

			return newPos;
		}

		public Vector3 GetLevelAnimScale() {
			float scaleA = 0.45f;
			float scaleB = transform.localScale.y;
			// Example: with a local Y scale of 2 the result is 0.9 on X and Y.
			float scale = scaleA * scaleB;

			return new Vector3(scale, scale, 1f);
		}

		void SetMaterial(Material material) {
			SetupMaterial(material);
			_image.material = material;
		}

		void SetupMaterial(Material material) {
			// Devices without non-power-of-two texture support get a fixed partial scale and
			// offset on _MainTex; all others use the full texture.
			if (SystemInfo.npotSupport == NPOTSupport.None) {
				material.SetTextureScale("_MainTex", new Vector2(0.5625f, 1f));
				material.SetTextureOffset("_MainTex", new Vector2(0.22f, 0f));
			}
			else {
				material.SetTextureScale("_MainTex", new Vector2(1f, 1f));
				material.SetTextureOffset("_MainTex", new Vector2(0f, 0f));
			}
		}

		void ToggleLoadingSpinner(bool enabled) {
			// The spinner stays hidden whenever a sprite is present, whatever is requested; only
			// the alpha changes.
			if (_image.sprite != null) {
				enabled = false;
			}
			_loadingSpinner.color = new Color(0.73f, 0.80f, 0.80f, enabled ? 1f : 0f);
		}

		void ToggleBorderOutline(bool enabled) {
			_borderOutline.color = new Color(0.6f, 0.72f, 0.71f, enabled ? 1f : 0f);
		}

		public void SetQuality(float quality) {
			// Values above 1 have 60 subtracted before display, for example 75 becomes 15, while
			// 0.8 is shown unchanged. The label appears only for admins.
			if (quality > 1f) {
				quality = quality - 60;
			}
            
			if ( AdminSettings.IsAdmin && _adminQualityNum != null) {
				_adminQualityNum.gameObject.SetActive(true);
				_adminQualityNum.text = quality + "";
			}
		}
	}
}
