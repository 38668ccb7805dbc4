// Stand-in for the Parse SDK's field operations: a ParseObject's pending set, increment, list and relation edits.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Parse.Internal
{
    public abstract class FieldOperation
    {
        /// <summary>New value from the old one; Deleted means the key goes.</summary>
        public abstract object Apply(object oldValue);

        /// <summary>This operation following previous, as one.</summary>
        public virtual FieldOperation MergeWithPrevious(FieldOperation previous, object currentValue)
        {
            // Where the Parse SDK throws an InvalidOperationException for an edit that cannot
            // follow the previous one, such as an increment after a list add, this stub instead
            // merges the pair into a set of the field's current value.
            return new SetOperation(currentValue);
        }

        public static readonly object Deleted = new object();
    }

    public sealed class SetOperation : FieldOperation
    {
        public readonly object Value;
        public SetOperation(object value) { Value = value; }
        public override object Apply(object oldValue) { return Value; }
        public override FieldOperation MergeWithPrevious(FieldOperation previous, object currentValue) { return this; }
    }

    public sealed class IncrementOperation : FieldOperation
    {
        public readonly double Amount;
        public readonly bool Integral;

        public IncrementOperation(double amount, bool integral) { Amount = amount; Integral = integral; }

        public override object Apply(object oldValue)
        {
            if (oldValue == null || oldValue == Deleted)
            {
                return Integral ? (object)(long)Amount : Amount;
            }
            if (!ParseConvert.IsNumber(oldValue))
            {
                throw new ParseException(ParseException.ErrorCode.InvalidQuery, "Cannot increment a field that is not a number.");
            }
            if (Integral && ParseConvert.IsIntegral(oldValue))
            {
                return Convert.ToInt64(oldValue) + (long)Amount;
            }
            return Convert.ToDouble(oldValue) + Amount;
        }

        public override FieldOperation MergeWithPrevious(FieldOperation previous, object currentValue)
        {
            IncrementOperation inc = previous as IncrementOperation;
            if (inc != null)
            {
                return new IncrementOperation(inc.Amount + Amount, inc.Integral && Integral);
            }
            return new SetOperation(currentValue);
        }
    }

    /// <summary>Adds items to a list (only those missing when unique), or removes them.</summary>
    public sealed class ListOperation : FieldOperation
    {
        public enum Kind { Add, AddUnique, Remove }

        public readonly Kind Mode;
        public readonly List<object> Items;

        public ListOperation(Kind mode, IEnumerable items)
        {
            Mode = mode;
            Items = items.Cast<object>().ToList();
        }

        public override object Apply(object oldValue)
        {
            List<object> list = oldValue is IList ? ((IList)oldValue).Cast<object>().ToList() : new List<object>();
            foreach (object item in Items)
            {
                if (Mode == Kind.Add)
                {
                    list.Add(item);
                }
                else if (Mode == Kind.AddUnique)
                {
                    if (!list.Any(o => ParseConvert.ValuesEqual(o, item)))
                    {
                        list.Add(item);
                    }
                }
                else
                {
                    list.RemoveAll(o => ParseConvert.ValuesEqual(o, item));
                }
            }
            return list;
        }

        public override FieldOperation MergeWithPrevious(FieldOperation previous, object currentValue)
        {
            ListOperation other = previous as ListOperation;
            if (other != null && other.Mode == Mode)
            {
                return new ListOperation(Mode, other.Items.Concat(Items));
            }
            return new SetOperation(currentValue);
        }
    }

    /// <summary>Objects added to and removed from a relation, by id.</summary>
    public sealed class RelationOperation : FieldOperation
    {
        public readonly string TargetClass;
        public readonly HashSet<string> Adds;
        public readonly HashSet<string> Removes;

        public RelationOperation(string targetClass, IEnumerable<string> adds, IEnumerable<string> removes)
        {
            TargetClass = targetClass;
            Adds = new HashSet<string>(adds);
            Removes = new HashSet<string>(removes);
        }

        public override object Apply(object oldValue)
        {
            RelationValue old = oldValue as RelationValue;
            RelationValue result = new RelationValue(old != null && old.TargetClass != null ? old.TargetClass : TargetClass);
            if (old != null)
            {
                result.Ids.AddRange(old.Ids);
            }
            result.Ids.RemoveAll(id => Removes.Contains(id));
            foreach (string id in Adds)
            {
                if (!result.Ids.Contains(id))
                {
                    result.Ids.Add(id);
                }
            }
            return result;
        }

        public override FieldOperation MergeWithPrevious(FieldOperation previous, object currentValue)
        {
            RelationOperation other = previous as RelationOperation;
            if (other == null)
            {
                // Any earlier edit that is not a relation edit is dropped here, while the Parse
                // SDK throws an InvalidOperationException, for example for a relation edit after a
                // delete.
                return this;
            }
            HashSet<string> adds = new HashSet<string>(other.Adds);
            HashSet<string> removes = new HashSet<string>(other.Removes);
            adds.ExceptWith(Removes);
            removes.UnionWith(Removes);
            removes.ExceptWith(Adds);
            adds.UnionWith(Adds);
            // Edits aimed at two different target classes are merged without a check here, while
            // the Parse SDK throws when the classes differ.
            return new RelationOperation(TargetClass ?? other.TargetClass, adds, removes);
        }
    }

    /// <summary>A relation field: the target class and the ids it holds.</summary>
    public sealed class RelationValue
    {
        public readonly string TargetClass;
        public readonly List<string> Ids = new List<string>();

        public RelationValue(string targetClass) { TargetClass = targetClass; }
    }
}
