/*
 * Saved text variable compared by ordinal character codes, so Highest and Lowest merges rank two
 * strings the same on every device.
 */
namespace SaveGame
{
    public class StateVarString : StateVar<string>
    {
        public StateVarString(BaseStateObj owner, string name, VarMergeType mergeType, SaveChangedPriority priority, string defaultValue)
            : base(owner, name, mergeType, priority, defaultValue)
        {
        }

        protected override int Compare(string a, string b)
        {
            return string.CompareOrdinal(a, b);
        }
    }
}
