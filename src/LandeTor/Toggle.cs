/*
 * An on/off control that shows its state through an icon's scale and visibility. A click flips the
 * state and plays a click sound, but only while UI input is allowed.
 */
using UnityEngine;
using DG.Tweening;

namespace LandeTor
{
	public class Toggle : MonoBehaviour
	{
		[SerializeField]
		private Transform _toggleIcon;

		private bool _on;

		public void SetState(bool on, bool animate = true)
		{
			_on = on;
			if (animate)
			{
				// The icon is activated first so the scale tween is visible when turning on.
				AnimateState();
			}
			else
			{
				ToggleIcon(on);
			}
		}

		public bool GetState()
		{
			return _on;
		}

		private void AnimateState()
		{
			_toggleIcon.gameObject.SetActive(true);

			// Any running tween on the icon is killed so rapid clicks don't fight. Turning off
			// scales the icon to 0 over 0.05 s but leaves it active, unlike ToggleIcon.
			_toggleIcon.DOKill();
			_toggleIcon.DOScale(_on ? 1f : 0f, 0.05f);
		}

		private void ToggleIcon(bool on)
		{
			_toggleIcon.gameObject.SetActive(on);
			_toggleIcon.localScale = on ? Vector3.one : Vector3.zero;
		}

		private void OnMouseDown()
		{
			if (!InputManager.Instance.InputAllowed(InputType.UI))
			{
				return;
			}
			SoundProxy.Instance.PlayRandomSound(Sounds.CLICKS, 0.3f, 0f, false, false);
			SetState(!_on);
		}
	}
}
