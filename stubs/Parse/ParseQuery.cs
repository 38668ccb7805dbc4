// Stand-in for the Parse SDK's ParseQuery<T>: filters, order, skip and limit run against the in-process store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse.Internal;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        internal sealed class Constraint
        {
            public string Key;
            public string Op;
            public object Value;
        }

        internal readonly string ClassName;
        internal readonly List<Constraint> Constraints;
        internal readonly List<KeyValuePair<string, bool>> Order;
        internal readonly int SkipCount;
        internal readonly int LimitCount;
        internal readonly ParseObject RelationParent;
        internal readonly string RelationKey;

        public ParseQuery(string className)
            : this(className, new List<Constraint>(), new List<KeyValuePair<string, bool>>(), 0, -1, null, null)
        {
        }

        private ParseQuery(string className, List<Constraint> constraints, List<KeyValuePair<string, bool>> order,
            int skip, int limit, ParseObject relationParent, string relationKey)
        {
            ClassName = className;
            Constraints = constraints;
            Order = order;
            SkipCount = skip;
            LimitCount = limit;
            RelationParent = relationParent;
            RelationKey = relationKey;
        }

        public ParseQuery<T> WhereEqualTo(string key, object value) { return Where(key, "eq", value); }
        public ParseQuery<T> WhereNotEqualTo(string key, object value) { return Where(key, "ne", value); }
        public ParseQuery<T> WhereGreaterThan(string key, object value) { return Where(key, "gt", value); }
        public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value) { return Where(key, "gte", value); }
        public ParseQuery<T> WhereLessThanOrEqualTo(string key, object value) { return Where(key, "lte", value); }
        public ParseQuery<T> WhereExists(string key) { return Where(key, "exists", true); }
        public ParseQuery<T> WhereStartsWith(string key, string prefix) { return Where(key, "starts", prefix); }

        public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
        {
            return Where(key, "in", values.Cast<object>().ToList());
        }

        public ParseQuery<T> OrderBy(string key) { return Ordered(key, false, true); }
        public ParseQuery<T> OrderByDescending(string key) { return Ordered(key, true, true); }

        public ParseQuery<T> Skip(int count)
        {
            return new ParseQuery<T>(ClassName, Constraints, Order, SkipCount + count, LimitCount, RelationParent, RelationKey);
        }

        public ParseQuery<T> Limit(int count)
        {
            return new ParseQuery<T>(ClassName, Constraints, Order, SkipCount, count, RelationParent, RelationKey);
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            return ParseStore.Run(() => (IEnumerable<T>)ParseStore.Find(this).Cast<T>().ToList());
        }

        /// <summary>Faults with ObjectNotFound when nothing matches.</summary>
        public Task<T> FirstAsync()
        {
            return ParseStore.Run(() =>
            {
                T first = ParseStore.Find(Limit(1)).Cast<T>().FirstOrDefault();
                if (first == null)
                {
                    throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results matched the query.");
                }
                return first;
            });
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return ParseStore.Run(() => ParseStore.Find(Limit(1)).Cast<T>().FirstOrDefault());
        }

        public Task<int> CountAsync()
        {
            return ParseStore.Run(() => ParseStore.Count(this));
        }

        internal ParseQuery<T> RelatedTo(ParseObject parent, string key)
        {
            return new ParseQuery<T>(ClassName, Constraints, Order, SkipCount, LimitCount, parent, key);
        }

        private ParseQuery<T> Where(string key, string op, object value)
        {
            List<Constraint> constraints = new List<Constraint>(Constraints);
            constraints.Add(new Constraint { Key = key, Op = op, Value = value });
            return new ParseQuery<T>(ClassName, constraints, Order, SkipCount, LimitCount, RelationParent, RelationKey);
        }

        private ParseQuery<T> Ordered(string key, bool descending, bool replace)
        {
            List<KeyValuePair<string, bool>> order = replace ? new List<KeyValuePair<string, bool>>() : new List<KeyValuePair<string, bool>>(Order);
            order.Add(new KeyValuePair<string, bool>(key, descending));
            return new ParseQuery<T>(ClassName, Constraints, order, SkipCount, LimitCount, RelationParent, RelationKey);
        }

        /// <summary>Whether a stored object's fields (objectId, createdAt and updatedAt included) pass every filter.</summary>
        internal bool Matches(IDictionary<string, object> fields)
        {
            foreach (Constraint c in Constraints)
            {
                object value;
                bool present = fields.TryGetValue(c.Key, out value) && value != null;
                switch (c.Op)
                {
                    case "eq":
                        if (!EqualsOrContains(present ? value : null, c.Value)) return false;
                        break;
                    case "ne":
                        if (EqualsOrContains(present ? value : null, c.Value)) return false;
                        break;
                    case "gt":
                    case "gte":
                    case "lt":
                    case "lte":
                        if (!present || !ParseConvert.Comparable(value, c.Value)) return false;
                        int cmp = ParseConvert.Compare(value, c.Value);
                        if (c.Op == "gt" && cmp <= 0 || c.Op == "gte" && cmp < 0 || c.Op == "lt" && cmp >= 0 || c.Op == "lte" && cmp > 0) return false;
                        break;
                    case "in":
                        if (!((IList)c.Value).Cast<object>().Any(v => EqualsOrContains(present ? value : null, v))) return false;
                        break;
                    case "nin":
                        if (((IList)c.Value).Cast<object>().Any(v => EqualsOrContains(present ? value : null, v))) return false;
                        break;
                    case "exists":
                        if (present != (bool)c.Value) return false;
                        break;
                    case "starts":
                        if (!(value is string) || !((string)value).StartsWith((string)c.Value, StringComparison.Ordinal)) return false;
                        break;
                }
            }
            return true;
        }

        /// <summary>Equality as Parse has it: a list field matches when it holds the value.</summary>
        private static bool EqualsOrContains(object field, object value)
        {
            if (field is IList && !(value is IList) && !(field is string))
            {
                return ((IList)field).Cast<object>().Any(o => ParseConvert.ValuesEqual(o, value));
            }
            return ParseConvert.ValuesEqual(field, value);
        }
    }
}
