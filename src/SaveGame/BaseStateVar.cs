using System;

namespace SaveGame
{
    /// <summary>
    /// One named variable of a state object, with its merge rule and the priority its changes are
    /// reported with. A time of tick zero means the value was never changed locally.
    /// </summary>
    public abstract class BaseStateVar
    {
        public readonly string Name;
        public readonly VarMergeType MergeType;
        public readonly SaveChangedPriority Priority;

        protected readonly BaseStateObj _owner;
        protected DateTime _timeChanged = new DateTime(0L);

        protected BaseStateVar(BaseStateObj owner, string name, VarMergeType mergeType, SaveChangedPriority priority)
        {
            _owner = owner;
            Name = name;
            MergeType = mergeType;
            Priority = priority;
        }

        public DateTime GetTimeChanged()
        {
            return _timeChanged;
        }

        public abstract bool IsDefault();

        public abstract string ValueString();

        /// <summary>
        /// Makes this variable (A) and other (B) agree by the merge rule, without raising change
        /// events; the result tells which side took the other's value.
        /// </summary>
        public abstract StateMergeResult MergeWith(BaseStateVar other);

        protected void ReportChanged()
        {
            if (_owner != null)
            {
                _owner.ReportVarChanged(this);
            }
        }
    }
}
