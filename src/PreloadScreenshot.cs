/*
 * Minimal screenshot holder used while preloading: it supplies its level to the screenshot
 * generator and sets Done when an image arrives, keeping no sprite.
 */
using UnityEngine;

public class PreloadScreenshot : MonoBehaviour, IScreenshotHoldable
{
	public LevelInfo MyLevelInfo;
	public bool Done;

	public LevelInfo GetLevelInfo()
	{
		return MyLevelInfo;
	}

	public void SetImage(string GUID, Sprite sprite)
	{
		Done = true;
	}

	public Sprite GetImage()
	{
		return null;
	}

	public void EnableImage()
	{
	}

	public void ToggleHideWhenUsed(bool value)
	{
	}

	public void ToggleScreenshot(bool value)
	{
	}
}
