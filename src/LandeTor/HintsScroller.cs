using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

namespace LandeTor
{
	/// <summary>
	/// The row of hint buttons in the hints popup, one per possible hint. Hints already used can
	/// be shown again, the next one can be bought, the rest are locked. When the row is wider
	/// than its viewport it scrolls so the next hint is in view.
	/// </summary>
	public class HintsScroller : MonoBehaviour
	{
		public delegate void HintEvent(int index);
		public event HintEvent EventHintSelected;

		private const float BUTTON_WIDTH = 150f;
		private const float BUTTON_SPACING = 30f;
		private const float LOCKED_ALPHA = 0.3f;
		private const float ACTIVATE_TIME = 0.4f;

		[SerializeField] private Transform _content;
		[SerializeField] private RectTransform _viewport;
		[SerializeField] private GameObject _hintButtonPrefab;

		private readonly List<KamiPopupGenericButton> _buttons = new List<KamiPopupGenericButton>();
		private int _hintsUsed;
		private bool _activating;


		/// <summary>
		/// Builds one button per possible hint; the first hintsUsed are open.
		/// </summary>
		public void Populate(int hintsPossible, int hintsUsed, Camera camera)
		{
			Clear();

			// The row moves inside the viewport, so it needs a holder of its own.
			if (_content == null || _content == transform)
			{
				GameObject content = new GameObject("Content");
				content.AddComponent<RectTransform>();
				content.transform.SetParent(transform, false);
				_content = content.transform;
			}

			_hintsUsed = Mathf.Clamp(hintsUsed, 0, hintsPossible);

			for (int i = 0; i < hintsPossible; i++)
			{
				KamiPopupGenericButton button = CreateButton(i);
				button.Init((i + 1).ToString(), i, camera);
				button.OnClick += HandleButtonClick;
				_buttons.Add(button);
			}

			RefreshStates();
			ScrollToHint(Mathf.Min(_hintsUsed, hintsPossible - 1), false);
		}

		/// <summary>
		/// Plays the opening of a newly bought hint, then calls back. Replayed hints open at once.
		/// </summary>
		public void ActivateHint(int index, Action complete)
		{
			if (index < 0 || index >= _buttons.Count || index < _hintsUsed)
			{
				if (complete != null)
				{
					complete();
				}
				return;
			}

			_activating = true;
			_hintsUsed = index + 1;
			RefreshStates();

			Transform t = _buttons[index].transform;
			t.DOKill(true);
			t.DOPunchScale(new Vector3(0.25f, 0.25f, 0f), ACTIVATE_TIME, 2, 0.5f).OnComplete(() =>
			{
				_activating = false;
				ScrollToHint(Mathf.Min(_hintsUsed, _buttons.Count - 1), true);
				if (complete != null)
				{
					complete();
				}
			});
		}

		private KamiPopupGenericButton CreateButton(int index)
		{
			GameObject go;
			if (_hintButtonPrefab != null)
			{
				go = Instantiate(_hintButtonPrefab);
			}
			else
			{
				go = new GameObject();
				go.AddComponent<RectTransform>();
			}

			go.name = "Hint " + (index + 1);

			RectTransform rect = go.GetComponent<RectTransform>();
			if (rect == null)
			{
				rect = go.AddComponent<RectTransform>();
			}
			rect.SetParent(_content, false);
			rect.localScale = Vector3.one;
			rect.localPosition = new Vector3(index * (BUTTON_WIDTH + BUTTON_SPACING), 0f, 0f);
			if (rect.sizeDelta.x <= 0f)
			{
				rect.sizeDelta = new Vector2(BUTTON_WIDTH, BUTTON_WIDTH);
			}

			if (go.GetComponentInChildren<TextMeshProUGUI>() == null)
			{
				GameObject label = new GameObject("Label");
				label.AddComponent<RectTransform>().SetParent(rect, false);
				label.AddComponent<TextMeshProUGUI>();
			}

			if (go.GetComponent<CanvasGroup>() == null)
			{
				go.AddComponent<CanvasGroup>();
			}

			KamiPopupGenericButton button = go.GetComponent<KamiPopupGenericButton>();
			if (button == null)
			{
				button = go.AddComponent<KamiPopupGenericButton>();
			}
			return button;
		}

		private void RefreshStates()
		{
			for (int i = 0; i < _buttons.Count; i++)
			{
				// Open hints and the next one can be pressed; later ones are locked.
				bool available = i <= _hintsUsed;
				_buttons[i].GetComponent<CanvasGroup>().alpha = available ? 1f : LOCKED_ALPHA;
				_buttons[i].ToggleInputsBlocked(!available);
			}
		}

		private void ScrollToHint(int index, bool animate)
		{
			RectTransform viewport = _viewport != null ? _viewport : transform as RectTransform;
			if (index < 0 || viewport == null)
			{
				return;
			}

			float step = BUTTON_WIDTH + BUTTON_SPACING;
			float rowWidth = _buttons.Count * step - BUTTON_SPACING;
			float viewWidth = viewport.rect.width;
			float maxOffset = Mathf.Max(0f, rowWidth - viewWidth);

			// The hint is centred where the row allows it, without scrolling past either end.
			float offset = Mathf.Clamp(index * step + BUTTON_WIDTH * 0.5f - viewWidth * 0.5f, 0f, maxOffset);
			float x = -offset;

			_content.DOKill();
			if (animate)
			{
				_content.DOLocalMoveX(x, 0.3f).SetEase(Ease.OutCubic);
			}
			else
			{
				_content.localPosition = new Vector3(x, _content.localPosition.y, _content.localPosition.z);
			}
		}

		private void HandleButtonClick(int index)
		{
			if (_activating || index > _hintsUsed)
			{
				return;
			}

			if (EventHintSelected != null)
			{
				EventHintSelected(index);
			}
		}

		private void Clear()
		{
			for (int i = 0; i < _buttons.Count; i++)
			{
				if (_buttons[i] != null)
				{
					_buttons[i].OnClick -= HandleButtonClick;
					Destroy(_buttons[i].gameObject);
				}
			}
			_buttons.Clear();
		}

		private void OnDestroy()
		{
			for (int i = 0; i < _buttons.Count; i++)
			{
				if (_buttons[i] != null)
				{
					_buttons[i].OnClick -= HandleButtonClick;
				}
			}
		}
	}
}
