/*
 * Manages one lazily created lock overlay over a page of levels, in one of two forms. The demo
 * form has buttons that queue a full-game unlock popup; the score form shows completed story
 * levels against a target. It is a plain class, so Init must supply the parent and offset before
 * ToggleOverlay first loads the overlay from Resources. ToggleOverlay sets Locked and shows,
 * reuses or reconfigures the instance, and SetupOverlay switches content and rewires buttons. The
 * demo unlock and admin button notify listeners through EventFullGameUnlocked, while the score
 * animation ends in Unlock.
 */
using DG.Tweening;
using I2.Loc;
using LandeTor;
using TMPro;
using UnityEngine;
using System;
using UnityEngine.UI;

public class LockedLevelsOverlay
{
	public delegate void UnlockEvent();
	public event UnlockEvent EventFullGameUnlocked;
	
	private const string OVERLAY_PATH = "UI/PageLockedOverlay";

	/// <summary>
	/// Local y of the overlay within _parent, applied once when it is created.
	/// </summary>
	private float _offset;
	private Transform _parent;
	private GameObject _overlay;
	private LockedOverlayType _currentType;
	private TextMeshProUGUI _progressText;
	/// <summary>
	/// Stored so a score overlay set up after SetTarget still shows it, and so SetProgressToFull
	/// can show target/target.
	/// </summary>
	private int _targetScore;

	// References to both content types
	private GameObject _unlockFullGameContent;
	private GameObject _scoreProgressContent;
	private CanvasGroup _mainCanvasGroup;
	private CanvasGroup _fullGameCanvasGroup;
	private CanvasGroup _scoreCanvasGroup;
	private ScoreIcon _scoreIcon;
	/// <summary>
	/// Kept so SetupOverlay can unsubscribe them before subscribing again.
	/// </summary>
	private MainMenuRectButton[] _unlockDemoButtons;

	public bool Locked { get; private set; }

	public void Init(Transform parent, float offset = 0f)
	{
		_parent = parent;
		_offset = offset;
	}

	/// <summary>
	/// _mainCanvasGroup exists only after ToggleOverlay has created the overlay.
	/// </summary>
	public void FadeIn()
	{
		_mainCanvasGroup.DOFade(1f, 0.3f).SetEase(Ease.InOutQuad);
	}

	public void SetTarget(int target)
	{
		_targetScore = target;
		// SetProgress does nothing until the score label exists; SetupOverlay then applies the
		// stored target.
		SetProgress(target);
	}

	public GameObject GetOverlay()
	{
		return _overlay;
	}
	
	/// <summary>
	/// Pages stay treated as locked while the overlay is hidden, and the instance is kept for
	/// reuse.
	/// </summary>
	public void HideButStillLock()
	{
		Locked = true;
		if (_overlay != null)
		{
			_overlay.SetActive(false);
		}
	}

	/// <summary>
	/// Unlocking only deactivates the overlay, so a later lock reuses it. startAlpha sets the whole
	/// overlay's alpha, so a caller can start at 0 and call FadeIn.
	/// </summary>
	public void ToggleOverlay(LockedOverlayType type, bool locked, float startAlpha = 1)
	{
		Locked = locked;

		if (locked)
		{
			if (_overlay == null)
			{
				// Create new overlay of specified type
				CreateOverlay(type);
			}
			else
			{
				if (_currentType != type)
				{
					// Convert overlay to specified type
					SetupOverlay(type);
				}

				_overlay.SetActive(true);
			}

			// Score content is made visible on every lock, since creation starts it at alpha 0.
			if (type == LockedOverlayType.ScoreCount)
			{
				_scoreCanvasGroup.alpha = 1f;
			}
			
			_mainCanvasGroup.alpha = startAlpha;
		}
		else if (_overlay != null)
		{
			_overlay.SetActive(false);
		}
	}

	private void SetProgressToFull()
	{
		_progressText.text = string.Format("{0}/{1}", _targetScore, _targetScore);
	}

	/// <summary>
	/// Acts only while locked in the score form. After 0.3 s the icon pops to 1.1 and then 1.6.
	/// From 0.4 s the overlay scales to 1.05 and fades out over 1.2 s, and Unlock clears Locked
	/// only on completion, about 1.6 s after the call.
	/// </summary>
	public void UnlockScoreOverlay()
	{
		if (!Locked || _currentType != LockedOverlayType.ScoreCount) return;

		SetProgressToFull();

		float delay = 0.3f;
		
		Sequence seq = DOTween.Sequence();
		seq.AppendInterval(delay);
		seq.Append(_scoreIcon.transform.DOScale(1.1f, 0.1f).SetEase(Ease.InQuad));
		seq.Append(_scoreIcon.transform.DOScale(1.6f, 0.5f).SetEase(Ease.OutQuad));
		seq.Play();
		
		AbstractSingleton<SoundProxy>.Instance.PlaySFXOnce("Windmill_Int_UnlockWoodDoor_1a", 0.5f, delay + 0.1f, false, false);
		AbstractSingleton<SoundProxy>.Instance.PlaySFXOnce("UnlockPage_1", 1f, 0.1f, false, false);

		_overlay.transform.GetChild(0).DOScale(1.05f, 1.2f).SetDelay(delay + 0.1f).SetEase(Ease.OutExpo);
		_mainCanvasGroup.transform.DOScale(1.05f, 1.2f).SetDelay(delay + 0.1f).SetEase(Ease.OutExpo);
		_mainCanvasGroup.DOFade(0, 1.2f).SetDelay(delay + 0.1f).SetEase(Ease.OutExpo).OnComplete(Unlock);
	}

	public void Unlock()
	{
		Locked = false;
		if (_overlay != null)
		{
			_overlay.SetActive(false);
		}
	}

	private void CreateOverlay(LockedOverlayType type)
	{
		InstantiateOverlay();
		SetupOverlay(type);
	}

	private void SetupOverlay(LockedOverlayType type)
	{
		_currentType = type;

		// Handlers from an earlier demo setup are removed first, so switching forms back and forth
		// never adds a second handler to the same button.
		if (_unlockDemoButtons != null)
		{
			for (int i = 0; i < _unlockDemoButtons.Length; ++i)
			{
				if (_unlockDemoButtons[i] != null)
				{
					_unlockDemoButtons[i].OnClick -= HandleButtonPressed;
				}
			}
		}
		
		switch (type)
		{
			case LockedOverlayType.DemoGame:
				_unlockFullGameContent.SetActive(true);
				_scoreProgressContent.SetActive(false);
				
				_unlockDemoButtons = _unlockFullGameContent.GetComponentsInChildren<MainMenuRectButton>();
				if (_unlockDemoButtons != null)
				{
					for (int i = 0; i < _unlockDemoButtons.Length; ++i)
					{
						if (_unlockDemoButtons[i] != null)
						{
							_unlockDemoButtons[i].OnClick += HandleButtonPressed;
						}
					}
				}
				_fullGameCanvasGroup.alpha = 1f;
				
				break;

			case LockedOverlayType.ScoreCount:
				_unlockFullGameContent.SetActive(false);
				_scoreProgressContent.SetActive(true);
				_scoreCanvasGroup.alpha = 1f;

				// The first text and the first ScoreIcon under the score content serve as the
				// progress label and icon.
				_progressText = _scoreProgressContent.GetComponentInChildren<TextMeshProUGUI>();
				SetProgress(_targetScore);
				SetupAdminUnlockAllButton();

				_scoreIcon = _scoreProgressContent.GetComponentInChildren<ScoreIcon>();
				_scoreIcon.SetStyle(ScoreIconStyle.Perfect, 1, true);
				_scoreIcon.SetCloserShaderOrder();
				break;
		}
	}

	/// <summary>
	/// Shows completed story levels over the target, e.g. 12 done with target 20 gives "12/20".
	/// Nothing happens until the score label exists.
	/// </summary>
	public void SetProgress(int target)
	{
		if (_progressText == null) return;
		
		_progressText.text = string.Format("{0}/{1}", AbstractSingleton<SaveLoadManager>.Instance.GetStoryLevelsComplete(), target);
	}

	/// <summary>
	/// Relies on the prefab's child order: child 1 is the score content and child 2 the demo
	/// content. Both start at alpha 0 until SetupOverlay or ToggleOverlay raises the one in use.
	/// </summary>
	private void InstantiateOverlay()
	{
		_overlay = UnityEngine.Object.Instantiate(Resources.Load(OVERLAY_PATH)) as GameObject;
		_overlay.transform.SetParent(_parent);
		_overlay.transform.localScale = Vector3.one;
		_overlay.transform.localPosition = new Vector3(0f, _offset, -50f);

		var rt = _overlay.GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(AbstractScreen.SCREEN_WIDTH, 2050f);
		
		_scoreProgressContent = _overlay.transform.GetChild(1).gameObject;
		_unlockFullGameContent = _overlay.transform.GetChild(2).gameObject;

		_fullGameCanvasGroup = _unlockFullGameContent.GetComponent<CanvasGroup>();
		_scoreCanvasGroup = _scoreProgressContent.GetComponent<CanvasGroup>();
		_mainCanvasGroup = _overlay.GetComponent<CanvasGroup>();
		
		_fullGameCanvasGroup.alpha = 0;
		_scoreCanvasGroup.alpha = 0;
	}

	/// <summary>
	/// Clicks are ignored while UI input is blocked; otherwise the full-game popup is queued with
	/// HandleDemoUnlock as its callback.
	/// </summary>
	private void HandleButtonPressed(int index)
	{
		if (!AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI)) return;
		ShowUnlockPopup();
	}
	
	private void ShowUnlockPopup()
	{
		SObject popupData = new SObject();
		popupData.AddAction("callback", HandleDemoUnlock);
		SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo("UnlockFullGamePopup", popupData));
	}

	/// <summary>
	/// Clears Locked and hides the overlay before notifying listeners.
	/// </summary>
	private void HandleDemoUnlock()
	{
		ToggleOverlay(_currentType, false);

		if(EventFullGameUnlocked != null) EventFullGameUnlocked();
	}
	
	private void HandleUnlockPopup(int button)
	{
		if (button == 1)
		{
			// Unlock
			AbstractSingleton<SaveLoadManager>.Instance.UnlockFullGame();
			ToggleOverlay(_currentType, false);
			
			if(EventFullGameUnlocked != null) EventFullGameUnlocked();
		}
	}

	/// <summary>
	/// The first button under the score content is hidden for non-admins and wired to unlock every
	/// level for admins.
	/// </summary>
	private void SetupAdminUnlockAllButton()
	{
		var button = _scoreProgressContent.GetComponentInChildren<MainMenuRectButton>();

		if (button == null) return;

		if (!AdminSettings.GetIsAdmin())
		{
			button.gameObject.SetActive(false);
			return;
		}

		button.OnClick += HandleUnlockAllButtonPressed;
	}

	/// <summary>
	/// Unlocks through SaveLoadManager and notifies listeners, but leaves Locked and the overlay
	/// unchanged here.
	/// </summary>
	private void HandleUnlockAllButtonPressed(int index)
	{
		AbstractSingleton<SaveLoadManager>.Instance.UnlockAllLevels();

		if (EventFullGameUnlocked != null) EventFullGameUnlocked();
	}
}
