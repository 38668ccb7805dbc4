namespace SaveGame
{
    /// <summary>
    /// Outcome of a two-way merge of A and B: the highest priority among the values each side took
    /// from the other, None when that side is unchanged.
    /// </summary>
    public struct StateMergeResult
    {
        public SaveChangedPriority ChangesToA;
        public SaveChangedPriority ChangesToB;

        public void Add(StateMergeResult other)
        {
            ChangesToA = SaveUtils.Max(ChangesToA, other.ChangesToA);
            ChangesToB = SaveUtils.Max(ChangesToB, other.ChangesToB);
        }
    }
}
