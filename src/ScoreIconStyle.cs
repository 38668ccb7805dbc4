/// <summary>
/// Which score icon to show, including hidden and unknown states.
/// </summary>
public enum ScoreIconStyle
{
    None,
    Perfect,
    Okay,
    Fail,
    Hidden,
    Unknown
}
