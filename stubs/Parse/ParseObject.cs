// Stand-in for the Parse SDK's ParseObject: fields with pending changes, saved to the in-process store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Parse.Internal;

namespace Parse
{
    /// <summary>
    /// Holds field values and their pending operations under one lock, and saves and queries go to
    /// the in-process store rather than to a Parse server.
    /// </summary>
    public class ParseObject
    {
        internal readonly object Sync = new object();
        internal readonly Dictionary<string, object> Data = new Dictionary<string, object>();
        internal readonly Dictionary<string, FieldOperation> Operations = new Dictionary<string, FieldOperation>();

        public ParseObject(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentException("A class name is needed.");
            }
            ClassName = className;
        }

        public string ClassName { get; private set; }

        public string ObjectId { get; set; }

        public object this[string key]
        {
            get
            {
                lock (Sync)
                {
                    object value;
                    if (!Data.TryGetValue(key, out value))
                    {
                        throw new KeyNotFoundException("The key '" + key + "' was not found in this ParseObject.");
                    }
                    return value is RelationValue ? null : value;
                }
            }
            set { PerformOperation(key, new SetOperation(value)); }
        }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className);
        }

        public static ParseObject CreateWithoutData(string className, string objectId)
        {
            ParseObject obj = ParseStore.CreateObject(className);
            obj.ObjectId = objectId;
            return obj;
        }

        public void Add(string key, object value)
        {
            if (ContainsKey(key))
            {
                throw new ArgumentException("Key already exists", key);
            }
            this[key] = value;
        }

        public bool ContainsKey(string key)
        {
            lock (Sync)
            {
                return Data.ContainsKey(key);
            }
        }

        public T Get<T>(string key)
        {
            return ParseConvert.To<T>(this[key]);
        }

        public bool TryGetValue<T>(string key, out T result)
        {
            lock (Sync)
            {
                object value;
                if (Data.TryGetValue(key, out value) && !(value is RelationValue))
                {
                    try
                    {
                        result = ParseConvert.To<T>(value);
                        return true;
                    }
                    catch (InvalidCastException)
                    {
                    }
                }
            }
            result = default(T);
            return false;
        }

        public void Increment(string key)
        {
            Increment(key, 1L);
        }

        public void Increment(string key, long amount)
        {
            PerformOperation(key, new IncrementOperation(amount, true));
        }

        public ParseRelation<T> GetRelation<T>(string key) where T : ParseObject
        {
            string targetClass = null;
            lock (Sync)
            {
                object value;
                if (Data.TryGetValue(key, out value) && value is RelationValue)
                {
                    targetClass = ((RelationValue)value).TargetClass;
                }
            }
            return new ParseRelation<T>(this, key, targetClass);
        }

        public Task SaveAsync()
        {
            // Unlike the Parse SDK, which sends the object to a Parse server, this saves it into
            // the in-process store.
            return ParseStore.Run(() => ParseStore.Save(this));
        }

        internal void PerformOperation(string key, FieldOperation operation)
        {
            if (key == "objectId" || key == "createdAt" || key == "updatedAt")
            {
                throw new ArgumentException("The key '" + key + "' is kept by the store.");
            }
            lock (Sync)
            {
                object old;
                Data.TryGetValue(key, out old);
                object updated = operation.Apply(old);
                if (updated == FieldOperation.Deleted)
                {
                    Data.Remove(key);
                    updated = null;
                }
                else
                {
                    Data[key] = updated;
                }
                FieldOperation previous;
                Operations[key] = Operations.TryGetValue(key, out previous) ? operation.MergeWithPrevious(previous, updated) : operation;
            }
        }
    }
}
