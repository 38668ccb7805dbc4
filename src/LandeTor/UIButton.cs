using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LandeTor
{
	/// <summary>
	/// A uGUI button that plays the standard button sound when it is clicked.
	/// </summary>
	public class UIButton : Button
	{
		[SerializeField] private bool _playSound = true;
		[SerializeField] private int _soundIndex = 0;

		public override void OnPointerClick(PointerEventData eventData)
		{
			if (_playSound && IsActive() && IsInteractable())
			{
				AbstractSingleton<SoundProxy>.Instance.PlaySFX(Sounds.BUTTONS_B[_soundIndex], SoundProxy.BUTTON_VOLUME);
			}

			base.OnPointerClick(eventData);
		}
	}
}
