/// <summary>
/// Screen transition styles: none, slides from four sides, or custom.
/// </summary>
public enum TransitionType
{
    None,
    SlideFromLeft,
    SlideFromRight,
    Custom,
    SlideFromTop,
    SlideFromBottom
}
