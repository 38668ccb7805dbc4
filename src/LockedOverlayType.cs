/// <summary>
/// Reasons an overlay can lock content: demo game or score count.
/// </summary>
public enum LockedOverlayType
{
    DemoGame,
    ScoreCount
}
