using UnityEngine;
using UnityEngine.EventSystems;

namespace LandeTor
{
	/// <summary>
	/// A button of the level screen's panels. A click reports which LevelButton it is.
	/// </summary>
	public class LevelBuilderButton : MonoBehaviour, IPointerClickHandler
	{
		public delegate void LevelButtonEvent(LevelButton button);
		public event LevelButtonEvent EventButtonPressed;

		[SerializeField] private LevelButton _button;

		private bool _inputsBlocked;

		public LevelButton Button { get { return _button; } }

		public void ToggleInputsBlocked(bool blocked)
		{
			_inputsBlocked = blocked;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (_inputsBlocked || !isActiveAndEnabled)
			{
				return;
			}

			if (EventButtonPressed != null)
			{
				EventButtonPressed(_button);
			}
		}
	}
}
