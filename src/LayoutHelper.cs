using UnityEngine;

/// <summary>
/// Picks between the standard layout and the notched (iPhone X style) layout, which tall screens
/// of 2:1 or more get on iOS and in the editor.
/// </summary>
public static class LayoutHelper
{
	private const float NOTCHED_MIN_ASPECT = 2f;

	public static bool IsIphoneX()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer && !Application.isEditor)
		{
			return false;
		}

		float shortSide = Mathf.Min(Screen.width, Screen.height);
		float longSide = Mathf.Max(Screen.width, Screen.height);
		if (shortSide <= 0f)
		{
			return false;
		}

		return longSide / shortSide >= NOTCHED_MIN_ASPECT;
	}
}
