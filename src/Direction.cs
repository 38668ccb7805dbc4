/// <summary>
/// Eight directions: up, down, left, right and the four diagonals.
/// </summary>
public enum Direction
{
    Up,
    Down,
    UpLeft,
    UpRight,
    DownLeft,
    DownRight,
    Right,
    Left
}
