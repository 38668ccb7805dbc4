/// <summary>
/// Story is 0, so an unassigned field reads as Story.
/// </summary>
public enum RankPage
{
    Story,
    Endless,
    Daily,
    Explore,
    Special
}
