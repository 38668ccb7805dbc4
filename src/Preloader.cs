/*
 * Runs the startup loading sequence and the intro animation that plays over it. Start walks
 * through the steps in order: warm up scenes by loading and unloading them, generate a screenshot
 * for each story level through PreloadScreenshot holders whose Done flags it polls, then load
 * prefabs. Next it waits for the blow animation, fades out, notifies the menu and services, and
 * destroys itself. Each frame, Update turns the counters Start writes into a weighted fill
 * estimate; past 0.99 it starts the animation and advances _blowAnimTime. Start's wait loop and
 * the skip button both rely on that timer.
 */
using UnityEngine;
using System.Collections;
using LandeTor;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class Preloader : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key; a nonzero value means story screenshots were generated on an earlier
	/// launch, so this run skips them.
	/// </summary>
	private const string FIRST_LOADED_STORY_SCREEN = "FstLdStSc";
	private const float MUSIC_MAX = 0.3f;
	/// <summary>
	/// Static, so it outlives scene reloads; once Start sets it, any later Preloader fails
	/// ShouldShow and destroys itself at once.
	/// </summary>
	public static bool EVER_LOADED = false;
	[SerializeField]
	private AnyProgressStats _progressFill;
	[SerializeField]
	private Animator _blowAnimation;
	[SerializeField]
	private CanvasGroup _fadeCanvasGroup;
	[SerializeField]
	private CanvasGroup _loadingText;
	[SerializeField]
	private CanvasGroup _playIcon;
	[SerializeField]
	private MainMenuHorizontalScreen _mainMenuScreen;
	[SerializeField]
	private MainMenuRectButton _skipButton;
	[SerializeField]
	private Material _leavesMaterial;
	[SerializeField]
	private string[] _sceneNames;
	[SerializeField]
	private string[] _prefabNames;
	[SerializeField]
	private string _afterLoadScene;
	[SerializeField]
	private GameObject DemoText;

	/// <summary>
	/// Length of the blow animation in seconds; the ratio _blowAnimTime / _blowAnimDuration starts
	/// the wrap intro at 0.88 and ends the animation at 1.
	/// </summary>
	private float _blowAnimDuration = 7.6f;
	private bool _blowAnimStarted = true;
	/// <summary>
	/// Progress counters that Start writes and Update reads every frame to build the fill estimate.
	/// </summary>
	private int _totalPrefabCount;
	private int _totalPrefabDone;
	private int _totalSceneCount;
	private int _totalSceneDone;
	private int _totalStoryCount;
	private int _totalStoryStart;
	private int _totalStoryDone;
	/// <summary>
	/// Progress of the scene currently loading (0 to 1), added to the finished-scene count so the
	/// scene term rises smoothly.
	/// </summary>
	private float _currentPScene;
	private float _blowAnimTime = 0f;
	private bool _doneAnim = false;
	private bool _loadBeforeIntro = false;
	private bool _startedWrap = false;
	private bool _skipLoadingStoryLevels;
	private WrapIntro _wrapIntro;
	private CanvasGroup _skipCanvas;

	private float _lastFillPoint = 0f;

	private IEnumerator Start()
	{
		Notifications.ResetLocalPush();

		_skipCanvas = _skipButton.GetComponent<CanvasGroup>();

		_loadBeforeIntro = true;

		_leavesMaterial.SetFloat("_Fade", 1f);

		// With _loadBeforeIntro set, the animation waits until Update sees the loading estimate
		// pass 0.99.
		_blowAnimStarted = !_loadBeforeIntro;

		// When a Preloader has already run, mark the animation done so Update does nothing, then
		// remove this object.
		if (!ShouldShow())
		{
			_doneAnim = true;
			Destroy(gameObject);

			yield break;
		}

		if (!CodeManager.Instance.CodeDemoWatermarked())
			DemoText.SetActive(false);

		// Creates the persistent rendering object only if none exists, so it is never duplicated.
		AllRendering ar = FindObjectOfType<AllRendering>();
		if (ar == null)
		{
			GameObject RenderingPrefab = Resources.Load<GameObject>("AllRendering");
			GameObject prefabInstance = Instantiate(RenderingPrefab);
			DontDestroyOnLoad(prefabInstance);
		}

		//Initialize any static instances we have that cant wait for unity
		OverlayManager om = SingletonPrefab<OverlayManager>.GetInstance();

		Camera cam = GetComponent<Camera>();
		cam.enabled = true;

		_mainMenuScreen.ToggleInputsBlocked(true);

		//This ensures it is off, its only being found here once scene is cached already loaded!
		_wrapIntro = _mainMenuScreen.TheWrapIntro;
		if (_wrapIntro != null)
			_wrapIntro.gameObject.SetActive(false);

		yield return new WaitForEndOfFrame();

		if (_wrapIntro != null)
			_wrapIntro.gameObject.SetActive(false);

		if (PlayerPrefs.GetInt(FIRST_LOADED_STORY_SCREEN) > 0)
		{
			Debug.Log("_skipLoadingStoryLevels");
			_skipLoadingStoryLevels = true;
		}
		// orthographicSize is half the view height, so multiplying by aspect gives half the width;
		// doubling it spans the full width. For example, size 5 at 16:9 gives a scale of about
		// 17.8.
		float cameraWidth = cam.orthographicSize * cam.aspect;

		_blowAnimation.transform.localScale = new Vector3(cameraWidth * 2, cameraWidth * 2, 1f);

		if (_loadBeforeIntro)
		{
			_blowAnimation.gameObject.SetActive(false);
		}
		else
		{
			AbstractSingleton<SoundProxy>.Instance.PlayIntro(MUSIC_MAX, 0f);
		}

		EVER_LOADED = true;

		if (_sceneNames != null)
		{
			_totalSceneCount = _sceneNames.Length;
		}

		if (_prefabNames != null)
		{
			_totalPrefabCount = _prefabNames.Length;
		}

		_progressFill.SetValues(MUSIC_MAX, true, 0.5f);

		yield return new WaitForSeconds(0.5f);

		AbstractLevelList storyList = AbstractSingleton<SaveLoadManager>.Instance.GetLevelList(new LevelListID(LevelType.Story));

		if (storyList != null)
		{
			_totalStoryCount = storyList.GetTotal();
		}

		if (_sceneNames != null)
		{
			int n = _sceneNames.Length;

			for (int i = 0; i < n; i++)
			{
				string nextName = _sceneNames[i];
				// Each scene is loaded additively and unloaded again just to warm it up, while
				// _currentPScene feeds its progress to Update.
				AsyncOperation operation = SceneManager.LoadSceneAsync(nextName, LoadSceneMode.Additive);
				while (!operation.isDone)
				{
					_currentPScene = operation.progress;

					yield return new WaitForEndOfFrame();
				}
				yield return new WaitForEndOfFrame();

				SceneManager.UnloadSceneAsync(nextName);

				_totalSceneDone++;

				_currentPScene = 0f;

				yield return new WaitForEndOfFrame();

				// Fires once, halfway through the list: with 5 scenes, (int)(5 * 0.5) is 2, so
				// after the third scene the bar moves to 0.45 and a short pause follows.
				if (i == (int)(_sceneNames.Length * .5f))
				{
					_progressFill.SetValues(0.45f, true, MUSIC_MAX);
					yield return new WaitForSeconds(MUSIC_MAX);
				}
			}
		}

		_progressFill.SetValues(0.6f, true, MUSIC_MAX);

		// Allow pass if we played before so we dont have to wait for preloading during
		// a loading we dont want to wait for preload for
		if (!_skipLoadingStoryLevels && storyList != null)
		{
			yield return new WaitForSeconds(MUSIC_MAX);

			// One PreloadScreenshot component per story level is added to this object and handed
			// to the Photobooth; each sets Done when its image arrives.
			PreloadScreenshot[] screenshots = new PreloadScreenshot[_totalStoryCount];
			for (int i = 0; i < _totalStoryCount; i++)
			{
				LevelInfo info = storyList.GetLevel(i, this, null);
				PreloadScreenshot nextSS = gameObject.AddComponent<PreloadScreenshot>();
				screenshots[i] = nextSS;
				nextSS.MyLevelInfo = info;
				AbstractSingleton<Photobooth>.Instance.GenerateScreenshot(this, nextSS, ScreenshotType.Story);

				_totalStoryStart++;
				yield return new WaitForEndOfFrame();
			}

			// Recounts finished screenshots every frame, giving up after 200 frames so a missing
			// image cannot stall loading.
			int timeout = 0;
			_totalStoryDone = 0;
			while ((_totalStoryDone < _totalStoryCount) && (timeout < 200))
			{
				_totalStoryDone = 0;

				for (int d = 0; d < _totalStoryCount; d++)
				{
					if (screenshots[d].Done)
					{
						_totalStoryDone++;
					}
				}

				timeout++;

				yield return new WaitForEndOfFrame();
			}
		}

		AbstractSingleton<AdvertManager>.Instance.RequestInterstitial();
		AbstractSingleton<AdvertManager>.Instance.RequestRewardVideo();

		_progressFill.SetValues(0.8f, true, MUSIC_MAX);

		yield return new WaitForSeconds(MUSIC_MAX);

		// Written only after the story step, so the next launch takes the _skipLoadingStoryLevels
		// path.
		PlayerPrefs.SetInt(FIRST_LOADED_STORY_SCREEN, 1);

		if (_prefabNames != null)
		{
			int n = _prefabNames.Length;
			for (int i = 0; i < n; i++)
			{
				string nextName = _prefabNames[i];
				ResourceRequest loaded = Resources.LoadAsync<GameObject>(nextName);

				while (!loaded.isDone)
				{
					yield return new WaitForEndOfFrame();
				}

				_totalPrefabDone++;

				yield return new WaitForEndOfFrame();
			}
		}

		_progressFill.SetValues(1f, true, 0.5f);

		yield return new WaitForSeconds(0.5f);

		Destroy(_progressFill.gameObject);

		_progressFill = null;

		// Loading can finish before the animation does; this waits until Update or a skip pushes
		// _blowAnimTime to the full duration.
		float videoP = (_blowAnimTime / _blowAnimDuration);

		while (videoP < 1f)
		{
			yield return new WaitForEndOfFrame();

			videoP = (_blowAnimTime / _blowAnimDuration);
		}

		_doneAnim = true;

		PuzzleBackgroundStandard bg = GetComponent<PuzzleBackgroundStandard>();

		float alpha = 1f;

		// Alpha drops by 0.04 per frame, so the background and any fade group reach zero in about
		// 25 frames.
		while (alpha > 0f)
		{
			alpha -= 0.04f;
			float finalAlpha = Mathf.Clamp01(alpha);
			bg.Alpha = finalAlpha;
			if (_fadeCanvasGroup != null)
			{
				_fadeCanvasGroup.alpha = finalAlpha;
			}

			yield return new WaitForEndOfFrame();
		}

		_mainMenuScreen.PreloadComplete();

		AbstractSingleton<AnalyticsManager>.Instance.InformGameStarted();

		Camera camDis = GetComponent<Camera>();

		if (camDis != null)
			camDis.enabled = false;

		SingletonPrefab<OnlineManager>.Instance.CheckForMessages();

		yield return new WaitForSeconds(2.0f);

		ShareLinkManager slm = GameObject.FindObjectOfType<ShareLinkManager>();
		if (slm != null)
		{
			slm.StartBranch();
		}

		if (CodeManager.Instance.CodeDemoResetting())
		{
			AbstractSingleton<KioskManager>.Instance.StartTimer();
		}

		CodeManager.Instance.FullLoadIsDone();

		//Check if we should display sale popup for specialoffer
		if (AbstractSingleton<SaveLoadManager>.Instance.GetStoryLevelsComplete() > 3 &&
			SingletonPrefab<OnlineManager>.Instance.ShowPopupFor50PercentOffer())
		{
			SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("KamiPopupHintSale", new SObject()));
		}

		//Send GameCenter + other authServices achievements
		AuthServicesManager inst = AbstractSingleton<AuthServicesManager>.Instance;
		AbstractSingleton<SaveLoadManager>.Instance.SendAllRanksAsAchievements();

		Destroy(gameObject);
	}

	public static bool ShouldShow()
	{
		bool isTesting = false;

		// True only until the first Preloader reaches the EVER_LOADED assignment in Start.
		return (!EVER_LOADED && !isTesting);
	}

	private void HandleSkipPressed(int index)
	{
		// A skip is accepted only while the blow animation is running and not yet finished.
		if (!_doneAnim && _blowAnimStarted)
		{
			SkipIntro();
		}
	}

	private void SkipIntro()
	{
		// Jumping the timer to the full duration makes videoP reach 1, which ends Update's
		// animation checks and releases Start's wait loop.
		_blowAnimTime = _blowAnimDuration;

		_leavesMaterial.DOFloat(0f, "_Fade", 1f);

		_wrapIntro.gameObject.SetActive(true);

		_wrapIntro.GotoEnd();

		AbstractSingleton<SaveLoadManager>.Instance.SetGameLaunched();

		// Kills running tweens first, so an earlier fade-in cannot fight this fade-out.
		_skipCanvas.DOKill(false);
		_skipCanvas.DOFade(0, 0.5f).SetEase(Ease.InCubic);
	}


	public void Update()
	{
		if (!_doneAnim)
		{
			// Each term is a 0 to 1 ratio. For example, with all scenes and prefabs done and every
			// screenshot started but half finished, storyMag is 0.9 and the estimate is 0.1 + 0.47
			// + 0.43 * 0.9 ≈ 0.957.
			float fullPrefab = (_totalPrefabDone * 1f / _totalPrefabCount * 1f);
			float fullScene = (_totalSceneDone * 1f + _currentPScene) / _totalSceneCount * 1f;
			float storyInit = _totalStoryStart * 1f / _totalStoryCount * 1f;
			float storyDone = _totalStoryDone * 1f / _totalStoryCount * 1f;
			float storyMag = (storyInit * .8f) + (storyDone * .2f);

			float fillEstimate;
			if (_skipLoadingStoryLevels)
			{
				// Without the story step, its weight moves to prefabs and scenes, so those two
				// alone can reach 1.
				fillEstimate = (fullPrefab * .18f) + (fullScene * .82f);
			}
			else
			{
				fillEstimate = (fullPrefab * .1f) + (fullScene * .47f) + (storyMag * .43f);
			}

			if (_blowAnimStarted)
			{
				_blowAnimTime += Time.deltaTime;
			}
			else if (fillEstimate > 0.99f)
			{
				_blowAnimation.gameObject.SetActive(true);

				_blowAnimStarted = true;

				AbstractSingleton<SoundProxy>.Instance.PlayIntro(MUSIC_MAX, 0f);

				// Clearing the fade group here leaves it out of Start's final fade-out.
				_fadeCanvasGroup = null;

				// Returning players get the skip button and play icon; first-time players only see
				// the loading text fade and the skip canvas fade away.
				if (AbstractSingleton<SaveLoadManager>.Instance.HasPlayedBefore())
				{
					_skipCanvas.DOFade(1, .5f).OnComplete(() => { _skipButton.gameObject.SetActive(true); });

					_skipButton.Init(0);

					_loadingText.DOFade(0, 1f).SetDelay(.5f).SetEase(Ease.InCubic);

					_playIcon.DOFade(1, 1f).SetDelay(.25f).SetEase(Ease.InCubic);
				}
				else
				{
					_loadingText.DOFade(0, 1f).SetEase(Ease.InCubic);

					_skipCanvas.DOFade(0, 1f).SetDelay(.5f).SetEase(Ease.InCubic);
				}
			}

			float videoP = (_blowAnimTime / _blowAnimDuration);

			// The wrap intro starts at 88 percent of the animation, about 6.7 of 7.6 seconds.
			if (videoP >= 0.88f && !_startedWrap && _wrapIntro != null)
			{
				_wrapIntro.gameObject.SetActive(true);
				_wrapIntro.PlayFromStart();
				_startedWrap = true;
			}

			if (videoP >= 1f && _wrapIntro != null)
			{
				_doneAnim = true;

				AbstractSingleton<SaveLoadManager>.Instance.SetGameLaunched();

				_skipCanvas.DOFade(0, .5f).SetEase(Ease.InCubic);
			}
		}
	}

	void OnEnable()
	{
		// Subscribed on enable and removed on disable, so an inactive preloader no longer gets
		// skip clicks.
		_skipButton.OnClick += HandleSkipPressed;
	}

	void OnDisable()
	{
		_skipButton.OnClick -= HandleSkipPressed;
	}
}
