using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Shows popups and overlays one at a time on its own canvas and camera. Requests wait in a queue,
/// highest priority first and then in arrival order; the next one shows once the current one is
/// dismissed, a frame later, so a dismissal and a new request in the same frame never clash.
/// While a regular overlay shows or waits, UI and game input are blocked; dismissable ones (small
/// prompts) block nothing and make way for any regular overlay.
/// </summary>
public class OverlayManager : SingletonPrefab<OverlayManager>
{
	public const int DEFAULT_PRIORITY = 0;
	public const int MAX_PRIORITY = int.MaxValue;

	private const string RANK_GET_POPUP = "KamiPopupRankGet";
	private const float BACKGROUND_FADE_TIME = 0.2f;
	private const int CANVAS_SORTING_ORDER = 100;
	private const float CAMERA_DEPTH = 50f;

	/// <summary>
	/// Popup prefabs that carry a popup component of another name.
	/// </summary>
	private static readonly Dictionary<string, string> PREFAB_COMPONENTS = new Dictionary<string, string>
	{
		{ "KamiPopupWaiting", "CylevoPopupWaiting" },
		{ "KamiPopupConnecting", "CylevoPopupWaiting" },
		{ "KamiSmallButtonPopup", "CylevoSmallButtonPopup" },
		{ "KamiPopupHintSale", "KamiPopupHintOffer" },
		{ "QuickHintsPopup", "HintsPopup" }
	};

	private class Entry
	{
		public OverlayInfo Info;
		public PopupSettings Settings;
		public int Priority;
		public int Order;
		public AbstractOverlay Overlay;
	}

	[SerializeField] private Camera _overlayCamera;
	[SerializeField] private Canvas _canvas;
	[SerializeField] private CanvasGroup _background;

	private readonly List<Entry> _queue = new List<Entry>();
	private Entry _current;
	private int _nextOrder;
	private int _closedFrame = -1;

	public Camera OverlayCamera
	{
		get { return _overlayCamera; }
	}

	protected override void Awake()
	{
		base.Awake();
		if (_instance != this)
		{
			return;
		}

		_overlayCamera.gameObject.name = "OverlayCamera";
		_overlayCamera.clearFlags = CameraClearFlags.Depth;
		_overlayCamera.depth = CAMERA_DEPTH;

		_canvas.renderMode = RenderMode.ScreenSpaceCamera;
		_canvas.worldCamera = _overlayCamera;
		_canvas.sortingOrder = CANVAS_SORTING_ORDER;

		_background.transform.SetParent(_canvas.transform, false);
		_background.alpha = 0f;
		_background.gameObject.SetActive(false);
	}

	private void Update()
	{
		// An overlay that removed itself (its own Dismiss or exit animation) ends its turn here.
		if (_current != null && _current.Overlay == null)
		{
			_current = null;
			OnOverlayClosed();
		}

		if (_current == null && _queue.Count > 0 && Time.frameCount != _closedFrame)
		{
			ShowNext();
		}
	}

	public void QueueOverlay(OverlayInfo info, PopupSettings settings = null)
	{
		Enqueue(info, settings, DEFAULT_PRIORITY);
	}

	/// <summary>
	/// Shows the overlay at once, ahead of everything queued. An overlay already showing is put
	/// back in the queue, hidden, and comes back as it was once this one is dismissed.
	/// </summary>
	public void ShowMaxPriorityPopup(OverlayInfo info, PopupSettings settings = null)
	{
		if (_current != null && _current.Priority < MAX_PRIORITY)
		{
			Entry suspended = _current;
			_current = null;
			if (suspended.Overlay != null)
			{
				suspended.Overlay.gameObject.SetActive(false);
				_queue.Add(suspended);
			}
		}

		Enqueue(info, settings, MAX_PRIORITY);

		if (_current == null)
		{
			ShowNext();
		}
	}

	/// <summary>
	/// An overlay whose SpecificDismissOnly is set is only dismissed when that name is given.
	/// </summary>
	public void DismissCurrentOverlay(bool animate = true, string specificOverlay = null)
	{
		if (_current == null)
		{
			return;
		}

		string only = _current.Overlay != null ? _current.Overlay.SpecificDismissOnly : null;
		if (!string.IsNullOrEmpty(only) && only != specificOverlay)
		{
			return;
		}

		Close(_current, animate);
	}

	/// <summary>
	/// Takes the overlay out of the queue, or dismisses it if it is showing.
	/// </summary>
	public void CancelOverlay(OverlayInfo info)
	{
		if (info == null)
		{
			return;
		}

		RemoveQueued(e => e.Info == info);

		if (_current != null && _current.Info == info)
		{
			Close(_current, true);
		}
	}

	/// <summary>
	/// True when an overlay of this type is waiting to show; the one showing does not count.
	/// </summary>
	public bool QueueContainsOverlay(string overlayType)
	{
		for (int i = 0; i < _queue.Count; i++)
		{
			if (_queue[i].Info.OverlayType == overlayType)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Removes every dismissable overlay, waiting or showing.
	/// </summary>
	public void CloseDismissable()
	{
		RemoveQueued(e => e.Settings.Dismissable);

		if (_current != null && _current.Settings.Dismissable)
		{
			Close(_current, true);
		}
	}

	public void DismissKamiPopupRankGet()
	{
		RemoveQueued(e => e.Info.OverlayType == RANK_GET_POPUP);

		if (_current != null && _current.Info.OverlayType == RANK_GET_POPUP)
		{
			Close(_current, true);
		}
	}

	public bool BlockedByOverlay()
	{
		if (_current != null && !_current.Settings.Dismissable)
		{
			return true;
		}

		for (int i = 0; i < _queue.Count; i++)
		{
			if (!_queue[i].Settings.Dismissable)
			{
				return true;
			}
		}
		return false;
	}

	private void Enqueue(OverlayInfo info, PopupSettings settings, int priority)
	{
		if (info == null || Contains(info))
		{
			return;
		}

		Entry entry = new Entry();
		entry.Info = info;
		entry.Settings = settings ?? new PopupSettings(PopupAnim.Fade);
		entry.Priority = priority;
		entry.Order = _nextOrder++;
		_queue.Add(entry);

		// A small prompt makes way for a regular overlay rather than holding it back.
		if (_current != null && _current.Settings.Dismissable && !entry.Settings.Dismissable)
		{
			Close(_current, true);
		}

		if (_current == null && Time.frameCount != _closedFrame)
		{
			ShowNext();
		}

		NotifyInputState();
	}

	private bool Contains(OverlayInfo info)
	{
		if (_current != null && _current.Info == info)
		{
			return true;
		}
		for (int i = 0; i < _queue.Count; i++)
		{
			if (_queue[i].Info == info)
			{
				return true;
			}
		}
		return false;
	}

	private Entry TakeNext()
	{
		Entry best = null;
		for (int i = 0; i < _queue.Count; i++)
		{
			Entry e = _queue[i];
			if (best == null || e.Priority > best.Priority || (e.Priority == best.Priority && e.Order < best.Order))
			{
				best = e;
			}
		}
		if (best != null)
		{
			_queue.Remove(best);
		}
		return best;
	}

	private void ShowNext()
	{
		while (_current == null && _queue.Count > 0)
		{
			Entry entry = TakeNext();

			// An overlay put aside by a higher priority one comes back as it was.
			if (entry.Overlay != null)
			{
				_current = entry;
				entry.Overlay.gameObject.SetActive(true);
				FadeBackgroundFor(entry);
				break;
			}

			AbstractOverlay prefab = LoadPrefab(entry.Info.OverlayType);
			if (prefab == null)
			{
				Debug.LogWarning("OverlayManager: no overlay prefab named " + entry.Info.OverlayType);
				continue;
			}

			GameObject go = Instantiate(prefab.gameObject);
			go.name = entry.Info.OverlayType;
			go.SetActive(true);
			go.transform.SetParent(_canvas.transform, false);
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;

			entry.Overlay = go.GetComponent<AbstractOverlay>();
			_current = entry;
			FadeBackgroundFor(entry);

			try
			{
				entry.Overlay.Begin(entry.Info, entry.Settings.Anim);
			}
			catch (Exception e)
			{
				// A popup that cannot start is dropped, so it cannot block input for good.
				Debug.LogException(e);
				_current = null;
				Destroy(go);
			}
		}

		NotifyInputState();
	}

	private static AbstractOverlay LoadPrefab(string overlayType)
	{
		AbstractOverlay prefab = Resources.Load<AbstractOverlay>(overlayType);
		string componentName;
		if (prefab == null && PREFAB_COMPONENTS.TryGetValue(overlayType, out componentName))
		{
			prefab = Resources.Load<AbstractOverlay>(componentName);
		}
		return prefab;
	}

	private void Close(Entry entry, bool animate)
	{
		if (entry == _current)
		{
			_current = null;
			_closedFrame = Time.frameCount;
		}
		else
		{
			_queue.Remove(entry);
		}

		if (entry.Overlay != null)
		{
			AbstractOverlay overlay = entry.Overlay;
			entry.Overlay = null;
			if (!overlay.gameObject.activeSelf)
			{
				// A put-aside overlay is not on screen, so it goes without an exit animation.
				overlay.gameObject.SetActive(true);
				animate = false;
			}
			overlay.Dismiss(animate ? entry.Settings.Anim : PopupAnim.None);
		}

		OnOverlayClosed();
	}

	private void RemoveQueued(Predicate<Entry> match)
	{
		List<Entry> removed = _queue.FindAll(match);
		for (int i = 0; i < removed.Count; i++)
		{
			Close(removed[i], false);
		}
	}

	private void OnOverlayClosed()
	{
		if (_current == null && !HasWaitingRegularOverlay())
		{
			FadeBackground(0f);
		}
		NotifyInputState();
	}

	private bool HasWaitingRegularOverlay()
	{
		for (int i = 0; i < _queue.Count; i++)
		{
			if (!_queue[i].Settings.Dismissable)
			{
				return true;
			}
		}
		return false;
	}

	private void FadeBackgroundFor(Entry entry)
	{
		if (entry.Settings.FadeBackground && !entry.Settings.Dismissable)
		{
			FadeBackground(entry.Settings.BackgroundAlpha);
		}
		else if (!entry.Settings.Dismissable)
		{
			// A follow-on popup keeps the background as the previous one left it.
			_background.DOKill();
		}
		else
		{
			FadeBackground(0f);
		}

		// The overlay draws above the background.
		_background.transform.SetAsFirstSibling();
	}

	private void FadeBackground(float alpha)
	{
		_background.DOKill();
		if (alpha > 0f)
		{
			_background.gameObject.SetActive(true);
			_background.DOFade(alpha, BACKGROUND_FADE_TIME).SetUpdate(true);
		}
		else if (_background.gameObject.activeSelf)
		{
			_background.DOFade(0f, BACKGROUND_FADE_TIME).SetUpdate(true).OnComplete(() => _background.gameObject.SetActive(false));
		}
	}

	private void NotifyInputState()
	{
		if (AbstractSingleton<InputManager>.Exists)
		{
			AbstractSingleton<InputManager>.Instance.StateDidChange();
		}
	}
}
