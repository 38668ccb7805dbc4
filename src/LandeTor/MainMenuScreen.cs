/*
 * Routes presses from the main menu buttons to the screen each one opens, passing a mode and other
 * values in an SObject. The _inputBlocked flag is the shared state: it is set before each online
 * request and cleared in that request's callback, and it is also set and cleared while the extra
 * homepage menus are open. Button and menu events are subscribed in OnEnable and removed in
 * OnDisable.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections;
using TMPro;

namespace LandeTor
{
	public class MainMenuScreen : AbstractScreen
	{
		[SerializeField] MainMenuButton[] _buttons;
		[SerializeField] HomepageMenus _extraMenus;
		/// <summary>
		/// True while an online request started here is pending or an extra menu is open;
		/// HandleButtonPressed ignores presses while it is set.
		/// </summary>
		private bool _inputBlocked;

		protected override void Awake()
		{
			ScrollHorizontal(1);
			OnScreenCreated();
		}

		/// <summary>
		/// Waits for two frame ends before reporting that the content has loaded.
		/// </summary>
		private IEnumerator Start()
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			OnScreenContentLoaded();
		}
		private void HandleButtonPressed(MenuState buttonType)
		{
			if(_inputBlocked) return;
			// One SObject is built for each press and captured by the callbacks below, which fill
			// it only when a screen is requested.
			SObject data = new SObject();
			switch(buttonType)
			{
				case MenuState.Story:
					data.Add("Mode", LevelSelectMode.Default);
					AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(StoryScreen),TransitionType.SlideFromRight,data,null,null,1);
					break;
				case MenuState.DailyChallenge:
					_inputBlocked = true;
					// Input stays blocked until the callback runs. A day number of zero or less,
					// or a null list, opens nothing and leaves the player on the menu.
					SingletonPrefab<OnlineManager>.Instance.GetDailyChallenge((num,list) => 
					{
						_inputBlocked = false;
						if(num > 0 && list != null)
						{
							data.AddBool("FromMenu",true);
							data.AddInt("DayNumber",num);
							data.Add("List",list);
							AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(DailyChallengeScreen),TransitionType.SlideFromRight,data,null,null,1);
						}
					}, true, false);
					break;
				case MenuState.UserLevels:
					_inputBlocked = true;
					// If the check fails, a no-connection popup is queued and the user-levels
					// screen still opens, but in Favourites mode.
					SingletonPrefab<OnlineManager>.Instance.VerifyConnectionWithPopups(false,(success) =>
					{
						_inputBlocked = false;
						if(success)
						{
							data.Add("Mode", LevelSelectMode.OnlinePopular);
							AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(UserLevelsScreen),TransitionType.SlideFromRight,data,null,null,1);
						}
						else
						{
							SingletonPrefab<OverlayManager>.Instance.QueueOverlay(new OverlayInfo(I2.Loc.ScriptLocalization.Get("_POPT_NOCONNECTION"),
																			   I2.Loc.ScriptLocalization.Get("_POPM_NOCONNECTION"),
																			   new string[]{I2.Loc.ScriptLocalization.Get("_POPB_OKAY")}));
							data.Add("Mode",LevelSelectMode.Favourites);
							AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(UserLevelsScreen),TransitionType.SlideFromRight,data,null,null,1);
						}
					}, false, true);

					break;
				case MenuState.Workshop:
					data.Add("Mode", LevelSelectMode.Private);
					AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(WorkshopScreen),TransitionType.SlideFromRight,data,null,null,1);
					break;
				// Kami presses are accepted but do nothing here.
				case MenuState.Kami:
					break;
			}

		}
		private void HandleMenuOpened()
		{
			_inputBlocked = true;
		}
		private void HandleMenuClosed()
		{
			_inputBlocked = false;
		}
		private void OnEnable()
		{
			for(int i = 0; i < _buttons.Length; ++i)	
			{
				_buttons[i].EventButtonPressed	+= HandleButtonPressed;
			}
			_extraMenus.EventMenuOpened += HandleMenuOpened;
			_extraMenus.EventMenuClosed += HandleMenuClosed;
		}
		private void OnDisable()
		{
			for(int i = 0; i < _buttons.Length; ++i)
			{
				_buttons[i].EventButtonPressed	-= HandleButtonPressed;
			}
			_extraMenus.EventMenuOpened -= HandleMenuOpened;
			_extraMenus.EventMenuClosed -= HandleMenuClosed;
		}
	}
}
