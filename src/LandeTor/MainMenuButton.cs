using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// A main menu entry pressed through its collider; it reports the menu it stands for.
	/// </summary>
	public class MainMenuButton : MonoBehaviour
	{
		public delegate void MenuButtonEvent(MenuState type);
		public event MenuButtonEvent EventButtonPressed;

		[SerializeField] private MenuState _type;

		private bool _pressed;

		public MenuState Type { get { return _type; } }

		private void OnMouseDown()
		{
			_pressed = true;
		}

		private void OnMouseUpAsButton()
		{
			if (!_pressed)
			{
				return;
			}

			_pressed = false;

			if (AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI) && EventButtonPressed != null)
			{
				EventButtonPressed(_type);
			}
		}

		private void OnDisable()
		{
			_pressed = false;
		}
	}
}
