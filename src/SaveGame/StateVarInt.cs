/*
 * Saved whole-number variable ordered numerically, so a Highest merge of 3 and 7 leaves both
 * copies at 7.
 */
namespace SaveGame
{
    public class StateVarInt : StateVar<int>
    {
        public StateVarInt(BaseStateObj owner, string name, VarMergeType mergeType, SaveChangedPriority priority, int defaultValue)
            : base(owner, name, mergeType, priority, defaultValue)
        {
        }

        protected override int Compare(int a, int b)
        {
            return a.CompareTo(b);
        }
    }
}
