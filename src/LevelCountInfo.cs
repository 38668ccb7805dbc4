/// <summary>
/// Level count for one level list, plus whether it has been updated.
/// </summary>
public struct LevelCountInfo
{
    public bool HasUpdated;
    public int LevelCount;
    public LevelListID LevelID;
}
