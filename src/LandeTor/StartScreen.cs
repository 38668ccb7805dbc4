/*
 * Start screen whose single button, while the screen is enabled, requests the horizontal main menu
 * sliding in from the right.
 */
namespace LandeTor
{
	using UnityEngine;

	public class StartScreen : AbstractScreen 
	{
		[SerializeField] private ColliderButton _startButton;

		private void HandleStartButtonPressed()
		{
			AbstractSingleton<MenuManager>.Instance.RequestScreen(typeof(MainMenuHorizontalScreen),TransitionType.SlideFromRight);
		}

		private void OnEnable()
		{
			_startButton.EventButtonPressed 		+= HandleStartButtonPressed;
		}
		private void OnDisable()
		{
			_startButton.EventButtonPressed 		-= HandleStartButtonPressed;
		}
	}
}
