/// <summary>
/// Horizontal slot: left, middle, right, or none.
/// </summary>
public enum Position
{
    Left,
    Middle,
    Right,
    None
}
