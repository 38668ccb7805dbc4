using DG.Tweening;
using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// A menu laid over the home screen (settings, stats, credits). It fades in over the screen and
	/// out again, and is inactive while hidden so none of its buttons can be pressed. Its back
	/// button only reports itself; the owner decides when the menu closes.
	/// </summary>
	public class HomepageMenu : MonoBehaviour
	{
		public delegate void MenuEvent(HomepageMenu menu);
		public event MenuEvent EventBackButtonPressed;

		private const float FADE_TIME = 0.3f;

		[SerializeField] protected CanvasGroup _canvasGroup;
		[SerializeField] protected ColliderButton _backButton;

		protected bool _inputsBlocked;

		private bool _shown;

		public bool Shown
		{
			get { return _shown; }
		}

		/// <summary>
		/// Refreshes what the menu shows before it is opened; it opens with its inputs free.
		/// </summary>
		public virtual void InitialiseValues()
		{
			_inputsBlocked = false;
			_backButton.ToggleInputsBlocked(false);
		}

		public virtual void FadeIn()
		{
			_shown = true;
			gameObject.SetActive(true);

			_canvasGroup.DOKill();
			_canvasGroup.interactable = true;
			_canvasGroup.blocksRaycasts = true;
			_canvasGroup.DOFade(1f, FADE_TIME).SetEase(Ease.OutSine);
		}

		/// <summary>
		/// The menu stays active until its fade ends, then goes inactive.
		/// </summary>
		public virtual void FadeOut()
		{
			_shown = false;
			_canvasGroup.DOKill();
			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = false;

			if (!gameObject.activeInHierarchy)
			{
				_canvasGroup.alpha = 0f;
				gameObject.SetActive(false);
				return;
			}

			_canvasGroup.DOFade(0f, FADE_TIME).SetEase(Ease.InSine).OnComplete(() =>
			{
				if (!_shown)
				{
					gameObject.SetActive(false);
				}
			});
		}

		protected virtual void HandleBackButtonPressed()
		{
			if (EventBackButtonPressed != null)
			{
				EventBackButtonPressed(this);
			}
		}

		protected virtual void RegisterEvents()
		{
			_backButton.EventButtonPressed += HandleBackButtonPressed;
		}

		protected virtual void UnregisterEvents()
		{
			_backButton.EventButtonPressed -= HandleBackButtonPressed;
		}

		/// <summary>
		/// A menu starts hidden unless it was opened before its first frame.
		/// </summary>
		private void Start()
		{
			if (!_shown)
			{
				_canvasGroup.alpha = 0f;
				gameObject.SetActive(false);
			}
		}

		private void OnEnable()
		{
			RegisterEvents();
		}

		private void OnDisable()
		{
			UnregisterEvents();
		}
	}
}
