using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// A button pressed through its 2D collider: the press must start on the button and end on it,
	/// as Unity's OnMouseDown and OnMouseUpAsButton report. A disabled collider ignores presses.
	/// An object tagged "ScrollBlock" also tells the scrollers that a press on it is not a drag.
	/// </summary>
	public class ColliderButton : MonoBehaviour
	{
		public const string SCROLL_BLOCK_TAG = "ScrollBlock";

		public delegate void ButtonEvent();
		public event ButtonEvent EventButtonPressed;

		/// <summary>
		/// The frame in which a ScrollBlock button was last pressed down.
		/// </summary>
		private static int _scrollBlockFrame = -1;

		private bool _pressed;
		private bool _inputsBlocked;

		/// <summary>
		/// True during the frame a press landed on a ScrollBlock button.
		/// </summary>
		public static bool ScrollBlockedThisFrame
		{
			get { return _scrollBlockFrame == Time.frameCount; }
		}

		public void ToggleInputsBlocked(bool blocked)
		{
			_inputsBlocked = blocked;
			_pressed = false;
		}

		private bool AcceptsInput()
		{
			if (_inputsBlocked || !isActiveAndEnabled)
			{
				return false;
			}

			// Unity sends no mouse messages through a disabled collider.
			Collider2D[] colliders = GetComponents<Collider2D>();
			if (colliders.Length == 0)
			{
				return true;
			}

			for (int i = 0; i < colliders.Length; i++)
			{
				if (colliders[i].enabled)
				{
					return true;
				}
			}

			return false;
		}

		private void OnMouseDown()
		{
			if (!AcceptsInput())
			{
				return;
			}

			_pressed = true;

			if (gameObject.CompareTag(SCROLL_BLOCK_TAG))
			{
				_scrollBlockFrame = Time.frameCount;
			}
		}

		private void OnMouseUpAsButton()
		{
			if (!_pressed)
			{
				return;
			}

			_pressed = false;

			if (AcceptsInput() && EventButtonPressed != null)
			{
				EventButtonPressed();
			}
		}

		private void OnDisable()
		{
			_pressed = false;
		}
	}
}
