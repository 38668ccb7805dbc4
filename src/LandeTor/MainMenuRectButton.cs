using UnityEngine;

namespace LandeTor
{
	/// <summary>
	/// Rect button for the main menu and its page markers. Its touch area can be grown beyond the
	/// rect, so small markers are easy to hit.
	/// </summary>
	public class MainMenuRectButton : KamiRectButton
	{
		private Vector2 _boundsScale = Vector2.one;

		/// <summary>
		/// Scales the hit area about the rect's centre, e.g. (2, 4) makes it twice as wide and four
		/// times as tall.
		/// </summary>
		public void MagnifyRectBounds(Vector2 scale)
		{
			_boundsScale = scale;
		}

		protected override Camera GetCamera()
		{
			if (_camera == null)
			{
				Canvas canvas = GetComponentInParent<Canvas>();
				if (canvas != null)
				{
					_camera = canvas.worldCamera;
				}
			}
			return _camera;
		}

		protected override bool OnButton()
		{
			return RectContainsPointer(_boundsScale);
		}
	}
}
