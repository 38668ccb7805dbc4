/*
 * A tile on the daily challenge screen takes one of three roles, set by InitDay, InitTomorrow or
 * InitTimeTravel, and ShowContent switches on the content and heart that match it. For a day,
 * InitDay blanks the stars and score and starts a coroutine that waits for the LevelInfo to finish
 * loading. Only then does it fill in stars, favourite state and score, and ask the photobooth for
 * a screenshot, which comes back through SetImage. Whether the screenshot shows depends on the
 * last requested visibility, the hidden-when-used flag and the tile's role together. A press is
 * reported when the mouse goes down on the tile and comes up over it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace LandeTor
{
	/// <summary>
	/// One tile of the daily challenge screen: a day's puzzle with its screenshot, score, stars
	/// and favourite heart; or the "tomorrow" tile; or the time-travel tile that loads older days.
	/// Pressed through its collider.
	/// </summary>
	public class DailyLevel : MonoBehaviour, IScreenshotHoldable
	{
		public delegate void DailyLevelEvent(DailyLevel level);
		public event DailyLevelEvent EventButtonPressed;

		public delegate void FavouriteEvent(DailyLevel level, bool favourited);
		public event FavouriteEvent EventFavouriteToggled;

		[SerializeField] private Image _image;
		[SerializeField] private ScoreIcon _scoreIcon;
		[SerializeField] private InfoBarHeartEffect _heart;
		[SerializeField] private TextMeshProUGUI _starsText;
		[SerializeField] private GameObject _dayContent;
		[SerializeField] private GameObject _tomorrowContent;
		[SerializeField] private GameObject _timeTravelContent;

		private CanvasGroup _heartCanvas;
		private Photobooth _photobooth;
		private MonoBehaviour _requester;
		/// <summary>
		/// The last visibility asked for, kept so ShowContent and ToggleHideWhenUsed can apply it
		/// again.
		/// </summary>
		private bool _visible = true;
		private bool _hiddenWhenUsed;
		/// <summary>
		/// Set on mouse down and cleared on the matching release, so each press is reported once.
		/// </summary>
		private bool _pressed;
		private bool _favourite;
		/// <summary>
		/// The running wait for the level to load, or null once it has finished.
		/// </summary>
		private Coroutine _loadRoutine;

		public LevelInfo LevelInfo { get; private set; }
		public bool Tomorrow { get; private set; }
		public bool TimeTravel { get; private set; }
		public int Page { get; private set; }
		public bool Favourite { get { return _favourite; } }

		private void Awake()
		{
			// The score icon fades with the two canvas groups above it: its own and the tile's.
			if (GetComponent<CanvasGroup>() == null)
			{
				gameObject.AddComponent<CanvasGroup>();
			}
			if (_scoreIcon != null && _scoreIcon.GetComponent<CanvasGroup>() == null)
			{
				_scoreIcon.gameObject.AddComponent<CanvasGroup>();
			}

			if (_heart != null)
			{
				_heartCanvas = _heart.GetComponent<CanvasGroup>();
				if (_heartCanvas == null)
				{
					_heartCanvas = _heart.gameObject.AddComponent<CanvasGroup>();
				}
			}
		}

		/// <summary>
		/// A tile for one day's puzzle. The info is filled in, and the screenshot asked for, once
		/// the level has loaded.
		/// </summary>
		public void InitDay(int page, LevelInfo levelInfo, Camera camera, Photobooth photobooth, MonoBehaviour requester)
		{
			Page = page;
			LevelInfo = levelInfo;
			Tomorrow = false;
			TimeTravel = false;
			_photobooth = photobooth;
			_requester = requester;

			ShowContent();

			if (_heart != null)
			{
				_heart.Init(camera);
				// Removing before adding keeps a tile that is initialised again from passing each
				// heart toggle on twice.
				_heart.EventFavouriteToggled -= HandleHeartToggled;
				_heart.EventFavouriteToggled += HandleHeartToggled;
			}

			if (_starsText != null)
			{
				_starsText.text = string.Empty;
			}

			// The screenshot stays hidden until SetImage delivers one for this level.
			ToggleScreenshot(false);
			if (_scoreIcon != null)
			{
				_scoreIcon.SetStyle(ScoreIconStyle.Hidden);
			}

			// A tile initialised again stops its earlier wait, so only one wait runs and the
			// screenshot is asked for once.
			if (_loadRoutine != null)
			{
				StopCoroutine(_loadRoutine);
			}
			_loadRoutine = StartCoroutine(WaitForLevelInfo());
		}

		public void InitTomorrow(int page)
		{
			Page = page;
			LevelInfo = null;
			Tomorrow = true;
			TimeTravel = false;
			ShowContent();
		}

		public void InitTimeTravel(int page)
		{
			Page = page;
			LevelInfo = null;
			Tomorrow = false;
			TimeTravel = true;
			ShowContent();
		}

		public void SetPage(int page)
		{
			Page = page;
		}

		private void ShowContent()
		{
			bool day = !Tomorrow && !TimeTravel;

			if (_dayContent != null) _dayContent.SetActive(day);
			if (_tomorrowContent != null) _tomorrowContent.SetActive(Tomorrow);
			if (_timeTravelContent != null) _timeTravelContent.SetActive(TimeTravel);
			// The heart's alpha is set at once here; FadeHeart is the animated path.
			if (_heartCanvas != null) _heartCanvas.alpha = day ? 1f : 0f;
			ToggleScreenshot(_visible);
		}

		private IEnumerator WaitForLevelInfo()
		{
			yield return new WaitForEndOfFrame();

			// The load state is checked once per frame until it leaves Loading.
			while (LevelInfo != null && LevelInfo.IsLoaded == global::LevelInfo.LoadState.Loading)
			{
				yield return new WaitForEndOfFrame();
			}

			_loadRoutine = null;

			// A level that ends in any state but Loaded leaves the tile with blank stars and a
			// hidden score.
			if (LevelInfo == null || LevelInfo.IsLoaded != global::LevelInfo.LoadState.Loaded)
			{
				yield break;
			}

			if (_starsText != null)
			{
				_starsText.text = NumberFormat.Format(LevelInfo.NumStars);
			}

			ToggleFavourite(AbstractSingleton<SaveLoadManager>.Instance.GetIsFavourite(LevelInfo.GUID));
			ScoreHelper.SetScore(_scoreIcon, LevelInfo);

			if (_photobooth != null)
			{
				// Without a requester, the tile itself is passed as the one asking.
				_photobooth.GenerateScreenshot(_requester != null ? _requester : this, this, ScreenshotType.Daily);
			}
		}

		public ScoreIcon GetScoreIcon()
		{
			return _scoreIcon;
		}

		/// <summary>
		/// Shows the favourite state and star count after a change.
		/// </summary>
		public void ToggleFavourite(bool favourited)
		{
			_favourite = favourited;

			if (_heart != null)
			{
				_heart.UpdateFavourite(favourited);
			}

			if (_starsText != null && LevelInfo != null)
			{
				// A negative star count is shown as 0.
				_starsText.text = NumberFormat.Format(Mathf.Max(0, LevelInfo.NumStars));
			}
		}

		/// <summary>
		/// The heart fades out while the puzzle is open.
		/// </summary>
		public void FadeHeart(bool visible)
		{
			if (_heartCanvas == null)
			{
				return;
			}

			_heartCanvas.DOKill();
			// The tomorrow and time-travel tiles fade to 0 even when asked to show the heart,
			// since they never show one.
			_heartCanvas.DOFade(visible && !Tomorrow && !TimeTravel ? 1f : 0f, 0.2f);
		}

		private void HandleHeartToggled(bool favourited)
		{
			// Heart toggles made before the level has loaded are not passed on.
			if (LevelInfo == null || LevelInfo.IsLoaded != global::LevelInfo.LoadState.Loaded)
			{
				return;
			}

			if (EventFavouriteToggled != null)
			{
				EventFavouriteToggled(this, favourited);
			}
		}

		#region IScreenshotHoldable

		public LevelInfo GetLevelInfo()
		{
			return LevelInfo;
		}

		public Sprite GetImage()
		{
			return _image != null ? _image.sprite : null;
		}

		public void SetImage(string GUID, Sprite sprite)
		{
			// An image for another level than the one shown now is dropped.
			if (LevelInfo == null || LevelInfo.GUID != GUID || _image == null)
			{
				return;
			}

			_image.sprite = sprite;
			_image.color = Color.white;
			ToggleScreenshot(true);
		}

		public void EnableImage()
		{
			ToggleScreenshot(true);
		}

		public void ToggleHideWhenUsed(bool hidden)
		{
			_hiddenWhenUsed = hidden;
			ToggleScreenshot(_visible);
		}

		public void ToggleScreenshot(bool visible)
		{
			_visible = visible;

			if (_image != null)
			{
				// The image shows only if all four conditions hold; for example, a day tile with
				// _visible true but hidden when used stays blank.
				_image.enabled = _visible && !_hiddenWhenUsed && !Tomorrow && !TimeTravel;
			}
		}

		#endregion

		private void OnMouseDown()
		{
			_pressed = true;
		}

		private void OnMouseUpAsButton()
		{
			if (!_pressed)
			{
				return;
			}

			_pressed = false;

			if (EventButtonPressed != null)
			{
				EventButtonPressed(this);
			}
		}

		private void OnDestroy()
		{
			if (_heart != null)
			{
				_heart.EventFavouriteToggled -= HandleHeartToggled;
			}
		}
	}
}
