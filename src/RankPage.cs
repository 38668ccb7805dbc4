/// <summary>
/// Story is 0, so an unassigned field reads as Story.
/// </summary>
public enum RankPage
{
    Story,
    Endless,
    Daily,
    Explore,
    Special,
    /// <summary>
    /// A rank earned by finishing a story page, which is a Story rank: the same value as Story.
    /// </summary>
    StoryFinish = Story
}
