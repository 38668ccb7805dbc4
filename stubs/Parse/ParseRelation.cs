// Stand-in for the Parse SDK's ParseRelation<T>: a many-to-many field kept as ids, queried through the store.
using Parse.Internal;

namespace Parse
{
    public class ParseRelation<T> where T : ParseObject
    {
        private readonly ParseObject _parent;
        private readonly string _key;
        private string _targetClass;

        internal ParseRelation(ParseObject parent, string key, string targetClass)
        {
            _parent = parent;
            _key = key;
            _targetClass = targetClass;
        }

        public void Add(T obj)
        {
            Edit(obj, true);
        }

        public ParseQuery<T> Query
        {
            get { return new ParseQuery<T>(_targetClass ?? string.Empty).RelatedTo(_parent, _key); }
        }

        private void Edit(T obj, bool add)
        {
            if (obj.ObjectId == null)
            {
                throw new System.ArgumentException("Only saved objects can be put in a relation.");
            }
            _targetClass = _targetClass ?? obj.ClassName;
            string[] ids = { obj.ObjectId };
            _parent.PerformOperation(_key, new RelationOperation(_targetClass, add ? ids : new string[0], add ? new string[0] : ids));
        }
    }
}
