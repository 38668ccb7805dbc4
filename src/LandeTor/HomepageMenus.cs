using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// The extra menus of the home screen, each opened by its button. One menu is open at a time;
	/// the home screen hears when one opens and when it closes again.
	/// </summary>
	public class HomepageMenus : MonoBehaviour
	{
		public delegate void MenusEvent();
		public event MenusEvent EventMenuOpened;
		public event MenusEvent EventMenuClosed;

		// The menus and the buttons that open them, pair by pair.
		[SerializeField] private HomepageMenu[] _menus;
		[SerializeField] private ColliderButton[] _openButtons;

		private HomepageMenu _openMenu;
		private ColliderButton.ButtonEvent[] _openHandlers;

		public void OpenMenu(int index)
		{
			if (_openMenu != null || index < 0 || index >= _menus.Length)
			{
				return;
			}

			if (!AbstractSingleton<InputManager>.Instance.InputAllowed(InputType.UI))
			{
				return;
			}

			_openMenu = _menus[index];
			_openMenu.InitialiseValues();
			_openMenu.FadeIn();

			if (EventMenuOpened != null)
			{
				EventMenuOpened();
			}
		}

		public void CloseMenu()
		{
			if (_openMenu == null)
			{
				return;
			}

			_openMenu.FadeOut();
			_openMenu = null;

			if (EventMenuClosed != null)
			{
				EventMenuClosed();
			}
		}

		private void Update()
		{
			if (_openMenu != null && Input.GetKeyDown(KeyCode.Escape))
			{
				CloseMenu();
			}
		}

		private void HandleMenuBackPressed(HomepageMenu menu)
		{
			if (menu == _openMenu)
			{
				CloseMenu();
			}
		}

		private void OnEnable()
		{
			for (int i = 0; i < _menus.Length; i++)
			{
				_menus[i].EventBackButtonPressed += HandleMenuBackPressed;
			}

			if (_openHandlers == null)
			{
				_openHandlers = new ColliderButton.ButtonEvent[_openButtons.Length];
				for (int i = 0; i < _openButtons.Length; i++)
				{
					int index = i;
					_openHandlers[i] = () => OpenMenu(index);
				}
			}

			for (int i = 0; i < _openButtons.Length; i++)
			{
				_openButtons[i].EventButtonPressed += _openHandlers[i];
			}
		}

		private void OnDisable()
		{
			for (int i = 0; i < _menus.Length; i++)
			{
				_menus[i].EventBackButtonPressed -= HandleMenuBackPressed;
			}

			for (int i = 0; i < _openButtons.Length; i++)
			{
				_openButtons[i].EventButtonPressed -= _openHandlers[i];
			}
		}
	}
}
