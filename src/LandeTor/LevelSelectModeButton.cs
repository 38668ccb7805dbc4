using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LandeTor
{
	/// <summary>
	/// A tab that stands for one level-select mode. A click reports the mode; whether the tab shows
	/// as selected is set from outside through ToggleSelected.
	/// </summary>
	public class LevelSelectModeButton : MonoBehaviour, IPointerClickHandler
	{
		public delegate void ModeEvent(LevelSelectMode mode);
		public event ModeEvent EventModeChanged;

		[SerializeField] private LevelSelectMode _mode;
		[SerializeField] private Graphic _selectedGraphic;
		[SerializeField] private float _unselectedAlpha = 0.5f;

		private CanvasGroup _canvasGroup;

		public LevelSelectMode Mode { get { return _mode; } }
		public bool Selected { get; private set; }

		private void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			if (_canvasGroup == null)
			{
				_canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}
		}

		public void ToggleSelected(bool selected)
		{
			Selected = selected;

			if (_selectedGraphic != null)
			{
				_selectedGraphic.enabled = selected;
			}

			if (_canvasGroup != null)
			{
				_canvasGroup.alpha = selected ? 1f : _unselectedAlpha;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!isActiveAndEnabled)
			{
				return;
			}

			if (EventModeChanged != null)
			{
				EventModeChanged(_mode);
			}
		}
	}
}
