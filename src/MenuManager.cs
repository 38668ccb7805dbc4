using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using KamiYield;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Moves between screens. A request loads the scene named after the screen's type next to the
/// current one, hands the new screen its data, waits for its content, slides it in as the old one
/// slides out, then unloads the old one. Requests made while a transition runs wait for it; only
/// the latest waiting request is kept. Every forward move records the screen left behind, so
/// RequestBack can return to it with the reverse slide.
/// </summary>
public class MenuManager : SingletonBehaviour<MenuManager>
{
	public const float DEFAULT_TRANSITION_TIME = 0.6f;

	private const float SCREEN_WAIT_TIMEOUT = 5f;
	private const float CONTENT_WAIT_TIMEOUT = 10f;
	private const int MAX_HISTORY = 32;

	private class Request
	{
		public Type ScreenType;
		public TransitionType Transition;
		public SObject Data;
		public Action OnTransitionComplete;
		public Action<AbstractScreen> OnScreenLoaded;
		public float Duration;
	}

	private struct HistoryEntry
	{
		public Type ScreenType;
		public TransitionType LeftWith;
		public SObject Data;
	}

	private readonly List<HistoryEntry> _history = new List<HistoryEntry>();
	private readonly Dictionary<AbstractScreen, Scene> _loadedScenes = new Dictionary<AbstractScreen, Scene>();

	private AbstractScreen _currentScreen;
	private SObject _currentData;
	private Type _loadingType;
	private AbstractScreen _loadingScreen;
	private Request _waiting;
	private bool _transitioning;

	public void RequestScreen(Type screenType, TransitionType transition, SObject data = null, Action onTransitionComplete = null, Action<AbstractScreen> onScreenLoaded = null, float duration = DEFAULT_TRANSITION_TIME)
	{
		if (screenType == null)
		{
			return;
		}

		// Going to a screen already in the history goes back to that point of it; any other move
		// remembers the screen being left.
		int index = _history.FindLastIndex(h => h.ScreenType == screenType);
		if (index >= 0)
		{
			_history.RemoveRange(index, _history.Count - index);
		}
		else if (_currentScreen != null && _currentScreen.GetType() != screenType)
		{
			HistoryEntry entry = new HistoryEntry();
			entry.ScreenType = _currentScreen.GetType();
			entry.LeftWith = transition;
			entry.Data = _currentData;
			_history.Add(entry);
			if (_history.Count > MAX_HISTORY)
			{
				_history.RemoveAt(0);
			}
		}

		Submit(screenType, transition, data, onTransitionComplete, onScreenLoaded, duration);
	}

	/// <summary>
	/// Returns to the previous screen with the reverse of the slide that left it, opened again with
	/// the data it was opened with unless other data are given, or to the fallback screen when
	/// there is no history.
	/// </summary>
	public void RequestBack(SObject data = null, Type fallbackScreen = null, Action onTransitionComplete = null, TransitionType? transition = null)
	{
		Type target = fallbackScreen;
		TransitionType slide = TransitionType.SlideFromTop;

		if (_history.Count > 0)
		{
			HistoryEntry entry = _history[_history.Count - 1];
			_history.RemoveAt(_history.Count - 1);
			target = entry.ScreenType;
			slide = Reverse(entry.LeftWith);
			data = data ?? entry.Data;
		}

		if (target == null)
		{
			return;
		}

		Submit(target, transition ?? slide, data, onTransitionComplete, null, DEFAULT_TRANSITION_TIME);
	}

	public Type PreviousSceneType()
	{
		return _history.Count > 0 ? _history[_history.Count - 1].ScreenType : null;
	}

	public void ClearTrueHistory()
	{
		_history.Clear();
	}

	public bool Transitioning()
	{
		return _transitioning || _waiting != null;
	}

	/// <summary>
	/// Called by every screen as it is created. The screen a request is loading is picked up
	/// here; a screen that shows up with nothing on screen yet, like the first scene's, becomes the
	/// current one.
	/// </summary>
	public void ScreenCreated(AbstractScreen screen)
	{
		if (_loadingType != null && _loadingScreen == null && screen.GetType() == _loadingType)
		{
			_loadingScreen = screen;
			return;
		}

		if (_currentScreen == null && !_transitioning)
		{
			_currentScreen = screen;
			_currentData = null;
			StartCoroutine(AdoptScreen(screen));
		}
	}

	private void Submit(Type screenType, TransitionType transition, SObject data, Action onTransitionComplete, Action<AbstractScreen> onScreenLoaded, float duration)
	{
		Request request = new Request();
		request.ScreenType = screenType;
		request.Transition = transition;
		request.Data = data;
		request.OnTransitionComplete = onTransitionComplete;
		request.OnScreenLoaded = onScreenLoaded;
		request.Duration = duration;

		if (_transitioning)
		{
			_waiting = request;
			return;
		}

		StartCoroutine(DoRequest(request));
	}

	private IEnumerator AdoptScreen(AbstractScreen screen)
	{
		// Waits a frame so the screen has finished its own Awake.
		yield return new WaitForFrames(1);

		if (screen == null)
		{
			yield break;
		}

		screen.OnScreenLoaded(null);
		float waited = 0f;
		while (screen != null && !screen.IsContentLoaded && waited < CONTENT_WAIT_TIMEOUT)
		{
			waited += Time.unscaledDeltaTime;
			yield return null;
		}

		if (screen != null)
		{
			screen.OnTransitionComplete();
		}
	}

	private IEnumerator DoRequest(Request request)
	{
		_transitioning = true;

		AbstractScreen oldScreen = _currentScreen;
		string sceneName = SceneHelper.ScreenTypeToName(request.ScreenType);

		_loadingType = request.ScreenType;
		_loadingScreen = null;

		AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
		while (operation != null && !operation.isDone)
		{
			yield return null;
		}

		float waited = 0f;
		while (_loadingScreen == null && waited < SCREEN_WAIT_TIMEOUT)
		{
			_loadingScreen = FindNewScreen(request.ScreenType, oldScreen);
			if (_loadingScreen != null)
			{
				break;
			}
			waited += Time.unscaledDeltaTime;
			yield return null;
		}

		AbstractScreen newScreen = _loadingScreen;
		_loadingType = null;
		_loadingScreen = null;

		if (newScreen == null)
		{
			Debug.LogError("MenuManager: the scene " + sceneName + " brought no " + request.ScreenType.Name);
			FinishRequest();
			yield break;
		}

		_loadedScenes[newScreen] = newScreen.gameObject.scene;

		// Starts out of view, on the side it slides in from.
		Vector3 offset = SlideOffset(request.Transition);
		Vector3 home = newScreen.transform.localPosition;
		newScreen.transform.localPosition = home + offset;

		newScreen.OnScreenLoaded(request.Data);
		if (request.OnScreenLoaded != null)
		{
			request.OnScreenLoaded(newScreen);
		}

		waited = 0f;
		while (newScreen != null && !newScreen.IsContentLoaded && waited < CONTENT_WAIT_TIMEOUT)
		{
			waited += Time.unscaledDeltaTime;
			yield return null;
		}

		if (newScreen == null)
		{
			FinishRequest();
			yield break;
		}

		float duration = request.Transition == TransitionType.None ? 0f : Mathf.Max(0f, request.Duration);
		if (duration > 0f)
		{
			newScreen.transform.DOLocalMove(home, duration).SetEase(Ease.InOutQuad);
			if (oldScreen != null && request.Transition != TransitionType.Custom)
			{
				Vector3 oldHome = oldScreen.transform.localPosition;
				oldScreen.transform.DOLocalMove(oldHome - offset, duration).SetEase(Ease.InOutQuad);
			}
			yield return new WaitForSeconds(duration);
		}

		if (newScreen != null)
		{
			newScreen.transform.DOKill();
			newScreen.transform.localPosition = home;
		}

		_currentScreen = newScreen;
		_currentData = request.Data;
		RemoveScreen(oldScreen);

		if (newScreen != null)
		{
			newScreen.OnTransitionComplete();
		}

		if (request.OnTransitionComplete != null)
		{
			request.OnTransitionComplete();
		}

		FinishRequest();
	}

	private void FinishRequest()
	{
		_transitioning = false;

		if (_waiting != null)
		{
			Request next = _waiting;
			_waiting = null;
			StartCoroutine(DoRequest(next));
		}
	}

	/// <summary>
	/// A screen whose Awake did not report itself is looked for among the screens of its type.
	/// </summary>
	private AbstractScreen FindNewScreen(Type screenType, AbstractScreen oldScreen)
	{
		UnityEngine.Object[] found = FindObjectsOfType(screenType);
		for (int i = found.Length - 1; i >= 0; i--)
		{
			AbstractScreen screen = found[i] as AbstractScreen;
			if (screen != null && screen != oldScreen && !_loadedScenes.ContainsKey(screen))
			{
				return screen;
			}
		}
		return null;
	}

	/// <summary>
	/// A screen this manager loaded goes with its scene; one that came with another scene is
	/// destroyed on its own.
	/// </summary>
	private void RemoveScreen(AbstractScreen screen)
	{
		if (screen == null)
		{
			return;
		}

		screen.transform.DOKill();
		screen.gameObject.SetActive(false);

		Scene scene;
		if (_loadedScenes.TryGetValue(screen, out scene))
		{
			_loadedScenes.Remove(screen);
			if (scene.IsValid() && scene.isLoaded)
			{
				SceneManager.UnloadSceneAsync(scene);
				return;
			}
		}

		Destroy(screen.gameObject);
	}

	private static Vector3 SlideOffset(TransitionType transition)
	{
		float width = AbstractScreen.SCREEN_WIDTH;
		float height = Screen.width > 0 ? width * Screen.height / Screen.width : AbstractScreen.CANVAS_HEIGHT;

		switch (transition)
		{
			case TransitionType.SlideFromLeft:
				return new Vector3(-width, 0f, 0f);
			case TransitionType.SlideFromRight:
				return new Vector3(width, 0f, 0f);
			case TransitionType.SlideFromTop:
				return new Vector3(0f, height, 0f);
			case TransitionType.SlideFromBottom:
				return new Vector3(0f, -height, 0f);
		}
		return Vector3.zero;
	}

	private static TransitionType Reverse(TransitionType transition)
	{
		switch (transition)
		{
			case TransitionType.SlideFromLeft:
				return TransitionType.SlideFromRight;
			case TransitionType.SlideFromRight:
				return TransitionType.SlideFromLeft;
			case TransitionType.SlideFromTop:
				return TransitionType.SlideFromBottom;
			case TransitionType.SlideFromBottom:
				return TransitionType.SlideFromTop;
		}
		return transition;
	}
}
