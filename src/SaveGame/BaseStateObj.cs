using System.Collections.Generic;
using System.Text;

namespace SaveGame
{
    /// <summary>
    /// A named group of saved variables. A change to any variable raises EventStateChange with that
    /// variable's priority; merges and forced loads raise nothing.
    /// </summary>
    public abstract class BaseStateObj
    {
        public delegate void StateChangeEvent(BaseStateObj obj, SaveChangedPriority priority);
        public event StateChangeEvent EventStateChange;

        private readonly string _name;
        private readonly List<BaseStateVar> _vars = new List<BaseStateVar>();

        protected BaseStateObj(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }

        protected StateVarInt CreateInt(string name, VarMergeType mergeType, SaveChangedPriority priority, int defaultValue)
        {
            return AddVar(new StateVarInt(this, name, mergeType, priority, defaultValue));
        }

        protected StateVarString CreateString(string name, VarMergeType mergeType, SaveChangedPriority priority, string defaultValue)
        {
            return AddVar(new StateVarString(this, name, mergeType, priority, defaultValue));
        }

        protected StateVarBool CreateBool(string name, VarMergeType mergeType, SaveChangedPriority priority, bool defaultValue)
        {
            return AddVar(new StateVarBool(this, name, mergeType, priority, defaultValue));
        }

        private TVar AddVar<TVar>(TVar stateVar) where TVar : BaseStateVar
        {
            _vars.Add(stateVar);
            return stateVar;
        }

        internal void ReportVarChanged(BaseStateVar stateVar)
        {
            RaiseStateChange(stateVar.Priority);
        }

        protected void RaiseStateChange(SaveChangedPriority priority)
        {
            if (priority != SaveChangedPriority.None && EventStateChange != null)
            {
                EventStateChange(this, priority);
            }
        }

        /// <summary>
        /// The highest priority among the values that differ from their defaults: what a copy that
        /// holds nothing would have to take from this one.
        /// </summary>
        public virtual SaveChangedPriority ContentPriority()
        {
            SaveChangedPriority priority = SaveChangedPriority.None;
            for (int i = 0; i < _vars.Count; i++)
            {
                if (!_vars[i].IsDefault())
                {
                    priority = SaveUtils.Max(priority, _vars[i].Priority);
                }
            }
            return priority;
        }

        /// <summary>
        /// Merges the variables of the same name in this object (A) and other (B).
        /// </summary>
        protected StateMergeResult MergeVars(BaseStateObj other)
        {
            StateMergeResult result = new StateMergeResult();
            for (int i = 0; i < _vars.Count; i++)
            {
                BaseStateVar otherVar = other.FindVar(_vars[i].Name);
                if (otherVar != null)
                {
                    result.Add(_vars[i].MergeWith(otherVar));
                }
            }
            return result;
        }

        private BaseStateVar FindVar(string name)
        {
            for (int i = 0; i < _vars.Count; i++)
            {
                if (_vars[i].Name == name)
                {
                    return _vars[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Drops every listener, so a discarded object reports nothing more.
        /// </summary>
        public virtual void Destroy()
        {
            EventStateChange = null;
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder(_name).Append(" {");
            for (int i = 0; i < _vars.Count; i++)
            {
                text.Append(i == 0 ? " " : ", ").Append(_vars[i].Name).Append('=').Append(_vars[i].ValueString());
            }
            return text.Append(" }").ToString();
        }
    }

    public abstract class BaseStateObj<T> : BaseStateObj where T : BaseStateObj<T>
    {
        protected BaseStateObj(string name) : base(name)
        {
        }

        /// <summary>
        /// Brings A and B to the same values by each variable's merge rule. A null B holds nothing,
        /// so B would have to take all of A's content; a null A takes nothing.
        /// </summary>
        public static StateMergeResult MergeTwoWay(T a, T b)
        {
            StateMergeResult result = new StateMergeResult();
            if (a == null)
            {
                return result;
            }
            if (b == null)
            {
                result.ChangesToB = a.ContentPriority();
                return result;
            }
            return a.MergeWith(b);
        }

        protected virtual StateMergeResult MergeWith(T other)
        {
            return MergeVars(other);
        }
    }
}
