// Stand-in for the Parse SDK's value conversion: stored values read as the type asked for, and compared as queries do.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Parse.Internal
{
    public static class ParseConvert
    {
        public static bool IsNumber(object value)
        {
            return value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal;
        }

        public static bool IsIntegral(object value)
        {
            return IsNumber(value) && !(value is float || value is double || value is decimal);
        }

        /// <summary>The value as T, converting numbers, lists and dictionaries; InvalidCastException otherwise.</summary>
        public static T To<T>(object value)
        {
            return (T)To(value, typeof(T));
        }

        public static object To(object value, Type type)
        {
            if (value == null)
            {
                if (!type.IsValueType || Nullable.GetUnderlyingType(type) != null)
                {
                    return null;
                }
                throw new InvalidCastException("Cannot convert null to " + type.Name);
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (IsNumber(value))
            {
                if (target.IsEnum)
                {
                    return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                if (target.IsPrimitive && target != typeof(bool) && target != typeof(char) || target == typeof(decimal))
                {
                    return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                }
            }
            if (value is IList && !(value is string) && target.IsGenericType)
            {
                Type element = target.GetGenericArguments()[0];
                Type listType = typeof(List<>).MakeGenericType(element);
                if (target.IsAssignableFrom(listType))
                {
                    IList list = (IList)Activator.CreateInstance(listType);
                    foreach (object item in (IList)value)
                    {
                        list.Add(To(item, element));
                    }
                    return list;
                }
            }
            if (value is IList && target.IsArray)
            {
                Type element = target.GetElementType();
                IList source = (IList)value;
                Array array = Array.CreateInstance(element, source.Count);
                for (int i = 0; i < source.Count; i++)
                {
                    array.SetValue(To(source[i], element), i);
                }
                return array;
            }
            IDictionary<string, object> dict = value as IDictionary<string, object>;
            if (dict != null && target.IsGenericType && target.GetGenericArguments().Length == 2)
            {
                Type element = target.GetGenericArguments()[1];
                Type dictType = typeof(Dictionary<,>).MakeGenericType(typeof(string), element);
                if (target.IsAssignableFrom(dictType))
                {
                    IDictionary result = (IDictionary)Activator.CreateInstance(dictType);
                    foreach (KeyValuePair<string, object> pair in dict)
                    {
                        result.Add(pair.Key, To(pair.Value, element));
                    }
                    return result;
                }
            }
            throw new InvalidCastException("Cannot convert " + value.GetType().Name + " to " + type.Name);
        }

        public static bool ValuesEqual(object a, object b)
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            if (IsNumber(a) && IsNumber(b))
            {
                return Convert.ToDouble(a, CultureInfo.InvariantCulture) == Convert.ToDouble(b, CultureInfo.InvariantCulture);
            }
            ParseObject pa = a as ParseObject;
            ParseObject pb = b as ParseObject;
            if (pa != null || pb != null)
            {
                return pa != null && pb != null && pa.ObjectId != null && pa.ObjectId == pb.ObjectId && pa.ClassName == pb.ClassName;
            }
            if (a is DateTime && b is DateTime)
            {
                return ((DateTime)a).ToUniversalTime() == ((DateTime)b).ToUniversalTime();
            }
            if (a is IList && b is IList && !(a is string) && !(b is string))
            {
                IList la = (IList)a;
                IList lb = (IList)b;
                return la.Count == lb.Count && Enumerable.Range(0, la.Count).All(i => ValuesEqual(la[i], lb[i]));
            }
            return a.Equals(b);
        }

        /// <summary>Sort order of stored values: missing and null first, then booleans, numbers, strings, dates.</summary>
        public static int Compare(object a, object b)
        {
            int ra = Rank(a);
            int rb = Rank(b);
            if (ra != rb)
            {
                return ra.CompareTo(rb);
            }
            switch (ra)
            {
                case 1: return ((bool)a).CompareTo((bool)b);
                case 2: return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
                case 3: return string.CompareOrdinal((string)a, (string)b);
                case 4: return ((DateTime)a).ToUniversalTime().CompareTo(((DateTime)b).ToUniversalTime());
                case 5: return string.CompareOrdinal(((ParseObject)a).ObjectId, ((ParseObject)b).ObjectId);
                default: return 0;
            }
        }

        /// <summary>Whether a and b can be ordered against each other (same kind of value).</summary>
        public static bool Comparable(object a, object b)
        {
            int r = Rank(a);
            return r > 0 && r < 5 && r == Rank(b);
        }

        private static int Rank(object value)
        {
            if (value == null) return 0;
            if (value is bool) return 1;
            if (IsNumber(value)) return 2;
            if (value is string) return 3;
            if (value is DateTime) return 4;
            if (value is ParseObject) return 5;
            return 6;
        }
    }
}
