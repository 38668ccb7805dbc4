/*
 * Saved flag variable; Compare ranks true above false, so a Highest merge keeps true when either
 * copy holds it.
 */
namespace SaveGame
{
    public class StateVarBool : StateVar<bool>
    {
        public StateVarBool(BaseStateObj owner, string name, VarMergeType mergeType, SaveChangedPriority priority, bool defaultValue)
            : base(owner, name, mergeType, priority, defaultValue)
        {
        }

        protected override int Compare(bool a, bool b)
        {
            return a.CompareTo(b);
        }
    }
}
