using System;
using System.Collections.Generic;

namespace SaveGame
{
    /// <summary>
    /// A typed saved variable. Set stamps the change time and reports the change to the owner;
    /// the Force methods load a value silently, with or without a change time.
    /// </summary>
    public abstract class StateVar<TValue> : BaseStateVar
    {
        private readonly TValue _default;
        private TValue _value;

        protected StateVar(BaseStateObj owner, string name, VarMergeType mergeType, SaveChangedPriority priority, TValue defaultValue)
            : base(owner, name, mergeType, priority)
        {
            _default = defaultValue;
            _value = defaultValue;
        }

        /// <summary>
        /// Orders two values for the Highest and Lowest rules.
        /// </summary>
        protected abstract int Compare(TValue a, TValue b);

        public TValue Get()
        {
            return _value;
        }

        /// <summary>
        /// Setting the value it already holds changes nothing and reports nothing.
        /// </summary>
        public void Set(TValue value)
        {
            if (EqualityComparer<TValue>.Default.Equals(_value, value))
            {
                return;
            }
            _value = value;
            _timeChanged = DateTime.Now;
            ReportChanged();
        }

        public void ForceAvoidingTimestamp(TValue value)
        {
            _value = value;
        }

        public void ForceIncludingTimestamp(TValue value, DateTime timeChanged)
        {
            _value = value;
            _timeChanged = timeChanged;
        }

        public override bool IsDefault()
        {
            return EqualityComparer<TValue>.Default.Equals(_value, _default);
        }

        public override string ValueString()
        {
            return _value == null ? "null" : _value.ToString();
        }

        public override StateMergeResult MergeWith(BaseStateVar other)
        {
            StateMergeResult result = new StateMergeResult();
            StateVar<TValue> b = other as StateVar<TValue>;
            if (b == null || EqualityComparer<TValue>.Default.Equals(_value, b._value))
            {
                return result;
            }

            bool aWins;
            switch (MergeType)
            {
                case VarMergeType.Highest:
                    aWins = Compare(_value, b._value) > 0;
                    break;
                case VarMergeType.Lowest:
                    aWins = Compare(_value, b._value) < 0;
                    break;
                default:
                    // The later change wins; on a tie a value that was never set loses.
                    if (_timeChanged != b._timeChanged)
                    {
                        aWins = _timeChanged > b._timeChanged;
                    }
                    else
                    {
                        aWins = !IsDefault() || b.IsDefault();
                    }
                    break;
            }

            if (aWins)
            {
                b._value = _value;
                b._timeChanged = _timeChanged;
                result.ChangesToB = Priority;
            }
            else
            {
                _value = b._value;
                _timeChanged = b._timeChanged;
                result.ChangesToA = Priority;
            }
            return result;
        }
    }
}
