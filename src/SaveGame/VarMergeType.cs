namespace SaveGame
{
    /// <summary>
    /// Which of two copies of a saved variable wins a merge: the higher value, the lower value, or
    /// the one changed last.
    /// </summary>
    public enum VarMergeType
    {
        Highest,
        Lowest,
        MostRecent
    }
}
