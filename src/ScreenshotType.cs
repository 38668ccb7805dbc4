/// <summary>
/// Screenshot categories by level source: story, local, online, admin or daily.
/// </summary>
public enum ScreenshotType
{
    Story,
    LocalPrivate,
    LocalPublished,
    Online,
    AdminEdit,
    Daily
}
