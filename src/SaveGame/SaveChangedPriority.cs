namespace SaveGame
{
    /// <summary>
    /// How urgently a change to the save state should reach the save services. SaveUtils.Max ranks
    /// High, Medium, Low, None.
    /// </summary>
    public enum SaveChangedPriority
    {
        None,
        Low,
        Medium,
        High
    }
}
