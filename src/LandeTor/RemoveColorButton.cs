using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LandeTor
{
	/// <summary>
	/// The builder's remove-colour tool. A click reports the button; the level screen then marks
	/// it selected while the tool is in use and deselects it when a colour is picked again.
	/// </summary>
	public class RemoveColorButton : MonoBehaviour, IPointerClickHandler
	{
		public delegate void ButtonEvent();
		public event ButtonEvent EventButtonPressed;

		private const float SELECTED_SCALE = 1.15f;

		[SerializeField] private Image _selectedGraphic;

		public bool Selected { get; private set; }

		public void Select()
		{
			SetSelected(true);
		}

		public void Deselect()
		{
			SetSelected(false);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!isActiveAndEnabled || !AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				return;
			}

			if (EventButtonPressed != null)
			{
				EventButtonPressed();
			}
		}

		private void SetSelected(bool selected)
		{
			Selected = selected;
			_selectedGraphic.enabled = selected;
			transform.localScale = Vector3.one * (selected ? SELECTED_SCALE : 1f);
		}
	}
}
