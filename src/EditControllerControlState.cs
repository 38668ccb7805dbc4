/// <summary>
/// States of the edit controller's one- and two-pointer input handling.
/// </summary>
public enum EditControllerControlState
{
    Waiting,
    OneDownWaiting,
    DragPaint,
    TwoDown,
    TwoDownReanchor,
    TwoDownAndDrag
}
