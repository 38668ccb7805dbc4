using System.Collections;
using System.Collections.Generic;
using LandeTor;
using UnityEngine;
using UnityEngine.SceneManagement;
using Vuforia;

/// <summary>
/// AR mode. StartAR leaves the menus through the AR loading scene for the AR scene, where this
/// manager watches the camera's image targets: a target found is the printed puzzle of the same
/// name, which is marked as found and opened for play. Quit leaves through the AR unloading scene
/// for the scene the game was in before AR, and the main menu. The three AR scenes carry no objects
/// of their own, so the work their objects would do is done here when each one loads.
/// </summary>
public class ARPuzzleManager : MonoBehaviour
{
	public const string SCENE_LOADING = "KamiAR_Loading";
	public const string SCENE_AR = "KamiAR";
	public const string SCENE_UNLOADING = "KamiAR_Unloading";

	/// <summary>
	/// PlayerPrefs key prefix, followed by the puzzle's GUID, of a hunt puzzle found in AR.
	/// </summary>
	public const string FOUND_KEY = "ARFndP_";

	private static bool _loading;
	private static string _homeScene;

	/// <summary>
	/// Whether the current AR visit was opened from a link or code rather than the settings menu.
	/// </summary>
	public static bool FromLink { get; private set; }

	private LevelScreen _levelScreen;
	private string _shownName;
	private string _pendingName;
	private LevelInfo _pendingLevel;
	private readonly HashSet<string> _unknownTargets = new HashSet<string>();
	private bool _unloadAsked;
	private bool _quitting;

	/// <summary>
	/// Each start of the game begins outside AR.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void Initialise()
	{
		_loading = false;
		_homeScene = null;
		ListenForScenes();
	}

	private static void ListenForScenes()
	{
		SceneManager.sceneLoaded -= HandleSceneLoaded;
		SceneManager.sceneLoaded += HandleSceneLoaded;
		SceneManager.activeSceneChanged -= HandleActiveSceneChanged;
		SceneManager.activeSceneChanged += HandleActiveSceneChanged;
	}

	/// <summary>
	/// Remembers the scene the game leaves for AR, to come back to it.
	/// </summary>
	private static void HandleActiveSceneChanged(Scene previous, Scene next)
	{
		if (next.name == SCENE_LOADING && previous.IsValid() && !IsARScene(previous))
		{
			_homeScene = previous.name;
		}
		else if (!IsARScene(next))
		{
			_loading = false;
		}
	}

	/// <summary>
	/// The AR scene itself and its loading and unloading scenes.
	/// </summary>
	private static bool IsARScene(Scene scene)
	{
		return scene.IsValid() && scene.name.StartsWith(SCENE_AR);
	}

	public static void StartAR(bool fromLink)
	{
		// One visit at a time: a second request while loading or in an AR scene is ignored.
		if (_loading || IsARScene(SceneManager.GetActiveScene()))
		{
			return;
		}

		ListenForScenes();
		_loading = true;
		FromLink = fromLink;

		AbstractSingleton<AnalyticsManager>.Instance.ModeChanged(AnalyticsManager.ModeOption.AR);
		AbstractSingleton<AnalyticsManager>.Instance.SendEvent("AR_Opened", new Dictionary<string, object> { { "Via", fromLink ? "Link" : "Menu" } });

		SceneManager.LoadScene(SCENE_LOADING, LoadSceneMode.Single);
	}

	private static void HandleSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name == SCENE_LOADING)
		{
			SingletonManager.Instance.StartCoroutine(LoadNextFrame(SCENE_AR));
		}
		else if (scene.name == SCENE_AR)
		{
			_loading = false;
			if (CodeManager.Instance != null)
			{
				CodeManager.Instance.DidOpenAR();
			}
			if (FindObjectOfType<ARPuzzleManager>() == null)
			{
				new GameObject("ARPuzzleManager").AddComponent<ARPuzzleManager>();
			}
		}
		else if (scene.name == SCENE_UNLOADING)
		{
			SingletonManager.Instance.StartCoroutine(ReturnToMenu());
		}
	}

	private static IEnumerator LoadNextFrame(string sceneName)
	{
		yield return new WaitForEndOfFrame();
		SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
	}

	private static IEnumerator ReturnToMenu()
	{
		yield return new WaitForEndOfFrame();
		if (_homeScene != null)
		{
			SceneManager.LoadScene(_homeScene, LoadSceneMode.Single);
			while (SceneManager.GetActiveScene().name != _homeScene)
			{
				yield return new WaitForEndOfFrame();
			}
		}
		AbstractSingleton<AnalyticsManager>.Instance.ModeChanged(AnalyticsManager.ModeOption.MainMenu);
		SObject data = new SObject();
		data.AddInt("startPage", 0);
		AbstractSingleton<MenuManager>.Instance.ClearTrueHistory();
		AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen), TransitionType.SlideFromTop, data, null, null);
	}

	/// <summary>
	/// Leaves AR for the main menu.
	/// </summary>
	public void Quit()
	{
		if (_quitting)
		{
			return;
		}
		_quitting = true;
		SceneManager.LoadScene(SCENE_UNLOADING, LoadSceneMode.Single);
	}

	private void Update()
	{
		if (_quitting)
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Quit();
			return;
		}

		foreach (TrackableBehaviour target in FindObjectsOfType<TrackableBehaviour>())
		{
			string targetName = target.TrackableName;
			if (IsSeen(target.CurrentStatus) && targetName != _shownName && targetName != _pendingName && !_unknownTargets.Contains(targetName))
			{
				Found(targetName);
				break;
			}
		}

		if (_pendingLevel != null)
		{
			ShowPending();
		}
	}

	private static bool IsSeen(TrackableBehaviour.Status status)
	{
		return status == TrackableBehaviour.Status.DETECTED
			|| status == TrackableBehaviour.Status.TRACKED
			|| status == TrackableBehaviour.Status.EXTENDED_TRACKED;
	}

	private void Found(string targetName)
	{
		LevelInfo level = AbstractSingleton<SaveLoadManager>.Instance.GetNamedLevelFromApp(targetName);
		if (level == null)
		{
			Debug.LogWarning("AR target " + targetName + " is no puzzle of the app");
			_unknownTargets.Add(targetName);
			return;
		}

		PlayerPrefs.SetInt(FOUND_KEY + level.GUID, 1);
		PlayerPrefs.Save();
		AbstractSingleton<AnalyticsManager>.Instance.SendEvent("AR_Found", new Dictionary<string, object> { { "Puzzle", targetName } });

		_pendingName = targetName;
		_pendingLevel = level;
		_unloadAsked = false;
	}

	/// <summary>
	/// Opens the pending puzzle once the level screen is free, closing the one shown first.
	/// </summary>
	private void ShowPending()
	{
		if (_levelScreen == null)
		{
			_levelScreen = FindObjectOfType<LevelScreen>();
			if (_levelScreen == null)
			{
				_levelScreen = Instantiate(Resources.Load<GameObject>(typeof(LevelScreen).Name)).GetComponent<LevelScreen>();
			}
		}

		if (_levelScreen.State == LevelScreen.LevelScreenState.Disabled)
		{
			if (_levelScreen.LoadLevel(_pendingLevel, Vector3.zero, Vector3.one, null, null, -1, LevelPlayMode.AR))
			{
				_shownName = _pendingName;
			}
			_pendingName = null;
			_pendingLevel = null;
		}
		else if (!_unloadAsked && _levelScreen.UnloadLevel(Vector3.zero, Vector3.one))
		{
			_unloadAsked = true;
		}
	}
}
