/// <summary>
/// Which layer receives input: the UI, the game or an overlay.
/// </summary>
public enum InputType
{
    UI,
    Game,
    Overlay
}
