/// <summary>
/// Tutorial sections that can be shown, with None meaning no tutorial.
/// </summary>
public enum TutorialSection
{
    None,
    Story,
    Story2,
    Workshop,
    Publish,
    Palette,
    Favourite,
    SpecialPalette,
    Username,
    FollowPlayer,
    NewMode
}
