/// <summary>
/// Popup animation styles: none, fade, vertical move with fade, or delay.
/// </summary>
public enum PopupAnim
{
    None,
    Fade,
    VerticalMoveFade,
    Delay
}
