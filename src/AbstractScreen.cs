using KamiLayout;
using UnityEngine;

/// <summary>
/// Base of every screen. A screen is loaded by the MenuManager from the scene named after its type
/// and reports back in steps: created (in Awake), loaded with the request's data (OnScreenLoaded),
/// content ready (OnScreenContentLoaded), then shown once the transition has brought it in
/// (OnTransitionComplete). A screen that overrides Awake without calling it reports the first and
/// third steps itself.
/// </summary>
public abstract class AbstractScreen : MonoBehaviour
{
	/// <summary>
	/// The width of the UI canvas, and the height of the canvas a wide (tablet) layout is built
	/// for. Pages of content sit one SCREEN_WIDTH apart.
	/// </summary>
	public const float SCREEN_WIDTH = 1080f;
	public const float CANVAS_HEIGHT = 1440f;

	/// <summary>
	/// The screen's content roots: the fixed UI first, then the paged content.
	/// </summary>
	[SerializeField] private Transform[] _contents;

	public bool IsCreated { get; private set; }
	public bool IsLoaded { get; private set; }
	public bool IsContentLoaded { get; private set; }
	public bool IsShown { get; private set; }

	/// <summary>
	/// The data the screen was requested with, or null.
	/// </summary>
	public SObject ScreenData { get; private set; }

	public Transform[] Contents
	{
		get
		{
			if (_contents == null || _contents.Length < 2)
			{
				_contents = CreateContents(_contents);
			}
			return _contents;
		}
	}

	/// <summary>
	/// A screen with nothing to load is ready as soon as it exists.
	/// </summary>
	protected virtual void Awake()
	{
		OnScreenCreated();
		OnScreenContentLoaded();
	}

	public virtual void OnScreenLoaded(SObject data = null)
	{
		ScreenData = data;
		IsLoaded = true;
	}

	public virtual void OnTransitionComplete()
	{
		IsShown = true;
	}

	protected void OnScreenCreated()
	{
		IsCreated = true;
		AbstractSingleton<MenuManager>.Instance.ScreenCreated(this);
	}

	protected void OnScreenContentLoaded()
	{
		IsContentLoaded = true;
	}

	/// <summary>
	/// Lays the content roots out side by side, one screen width apart, with the given one in
	/// view.
	/// </summary>
	protected void ScrollHorizontal(int page)
	{
		Transform[] contents = Contents;
		for (int i = 0; i < contents.Length; i++)
		{
			Vector3 position = contents[i].localPosition;
			contents[i].localPosition = new Vector3(PageLayout.PageX(i, page), position.y, position.z);
		}
	}

	private Transform[] CreateContents(Transform[] existing)
	{
		string[] names = { "UIContent", "PagedContent" };
		Transform[] contents = new Transform[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			if (existing != null && i < existing.Length && existing[i] != null)
			{
				contents[i] = existing[i];
				continue;
			}

			GameObject root = new GameObject(names[i]);
			if (transform is RectTransform)
			{
				root.AddComponent<RectTransform>();
			}
			root.transform.SetParent(transform, false);
			contents[i] = root.transform;
		}
		return contents;
	}
}
