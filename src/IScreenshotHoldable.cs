/*
 * Contract for objects that hold a level's screenshot sprite, keyed by GUID, and toggle its
 * display.
 */
using UnityEngine;

public interface IScreenshotHoldable
{
    LevelInfo GetLevelInfo();
    Sprite GetImage();
    void SetImage(string GUID, Sprite sprite);
    void EnableImage();
    void ToggleHideWhenUsed(bool value);
    void ToggleScreenshot(bool value);   
}
