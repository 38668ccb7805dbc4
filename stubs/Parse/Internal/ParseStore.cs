// Stand-in for the Parse server: an in-process store kept in one JSON file under Application.persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;

namespace Parse.Internal
{
    /// <summary>
    /// The store: objects by class, files, sessions, the client's current user (kept across restarts,
    /// as the SDK kept it) and the settings only the server functions read. Every call runs at once
    /// and hands back a finished task, faulted with a ParseException on failure; while the host has no
    /// network (Application.internetReachability) every request fails with ConnectionFailed.
    /// </summary>
    public static class ParseStore
    {
        public const string UserClassName = "_User";
        public const string FileName = "ParseStore.json";
        private const int DefaultLimit = 100;
        private const int MaxLimit = 1000;

        internal static readonly object Lock = new object();

        private static string _loadedPath;
        private static DateTime _fileStamp;
        private static long _fileLength;
        private static JsonObject _root;
        private static ParseUser _currentUser;
        private static bool _currentLoaded;
        private static DateTime _lastTime;

        public static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        // ---------------------------------------------------------------- tasks

        internal static Task Run(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(AsParseException(e));
            }
        }

        internal static Task<T> Run<T>(Func<T> func)
        {
            try
            {
                return Task.FromResult(func());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(AsParseException(e));
            }
        }

        private static Exception AsParseException(Exception e)
        {
            return e is ParseException ? e : new ParseException(ParseException.ErrorCode.OtherCause, e.Message, e);
        }

        // ---------------------------------------------------------------- file

        internal static void EnsureLoaded()
        {
            string path = FilePath;
            FileInfo info = new FileInfo(path);
            bool changed = info.Exists && (info.LastWriteTimeUtc != _fileStamp || info.Length != _fileLength);
            if (_root != null && path == _loadedPath && !changed && (info.Exists || _fileLength == 0))
            {
                return;
            }
            string oldToken = CurrentToken();
            JsonObject root = null;
            if (info.Exists)
            {
                root = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
                _fileStamp = info.LastWriteTimeUtc;
                _fileLength = info.Length;
            }
            else
            {
                _fileLength = 0;
            }
            _root = root ?? new JsonObject();
            foreach (string section in new[] { "classes", "files", "sessions", "server" })
            {
                if (!(_root[section] is JsonObject))
                {
                    _root[section] = new JsonObject();
                }
            }
            if (path != _loadedPath || CurrentToken() != oldToken)
            {
                _currentUser = null;
                _currentLoaded = false;
            }
            _loadedPath = path;
        }

        internal static void Persist()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            string temp = path + ".tmp";
            File.WriteAllText(temp, _root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, path, true);
            FileInfo info = new FileInfo(path);
            _fileStamp = info.LastWriteTimeUtc;
            _fileLength = info.Length;
        }

        internal static JsonObject Server
        {
            get { return (JsonObject)_root["server"]; }
        }

        internal static JsonObject ClassTable(string className, bool create)
        {
            JsonObject classes = (JsonObject)_root["classes"];
            JsonObject table = classes[className] as JsonObject;
            if (table == null && create)
            {
                table = new JsonObject();
                classes[className] = table;
            }
            return table;
        }

        internal static IEnumerable<JsonObject> Records(string className)
        {
            JsonObject table = ClassTable(className, false);
            return table == null ? Enumerable.Empty<JsonObject>() : table.Select(p => p.Value as JsonObject).Where(r => r != null).ToList();
        }

        internal static JsonObject Record(string className, string objectId)
        {
            JsonObject table = ClassTable(className, false);
            return table == null || objectId == null ? null : table[objectId] as JsonObject;
        }

        internal static DateTime Now()
        {
            DateTime now = DateTime.UtcNow;
            if (now <= _lastTime)
            {
                now = _lastTime.AddTicks(1);
            }
            _lastTime = now;
            return now;
        }

        internal static string NewId(int length = 10)
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            // The count is kept in the store file under "seq", so ids carry on from it after a
            // restart, while Parse Server draws each object id at random.
            long seq = (_root["seq"] != null ? (long)Decode(_root["seq"]) : 0) + 1;
            _root["seq"] = seq;
            // SplitMix64 seeded by the running count, so ids are repeatable from run to run.
            ulong z = Mix((ulong)seq);
            StringBuilder id = new StringBuilder();
            while (id.Length < length)
            {
                z += 0x9E3779B97F4A7C15UL;
                id.Append(chars[(int)(Mix(z) % (ulong)chars.Length)]);
            }
            return id.ToString();
        }

        private static ulong Mix(ulong x)
        {
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return x ^ (x >> 31);
        }

        // ---------------------------------------------------------------- values

        internal static ParseObject CreateObject(string className)
        {
            return className == UserClassName ? new ParseUser() : new ParseObject(className);
        }

        internal static JsonNode Encode(object value)
        {
            if (value == null) return null;
            if (value is JsonNode) return ((JsonNode)value).DeepClone();
            if (value is string) return JsonValue.Create((string)value);
            if (value is bool) return JsonValue.Create((bool)value);
            if (value is Enum) return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (ParseConvert.IsIntegral(value)) return JsonValue.Create(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (ParseConvert.IsNumber(value)) return JsonValue.Create(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (value is DateTime)
            {
                return new JsonObject { ["__type"] = "Date", ["iso"] = ((DateTime)value).ToUniversalTime().ToString("o", CultureInfo.InvariantCulture) };
            }
            ParseObject obj = value as ParseObject;
            if (obj != null)
            {
                if (obj.ObjectId == null)
                {
                    throw new ParseException(ParseException.ErrorCode.MissingObjectId, "A pointer to an unsaved object cannot be stored.");
                }
                return new JsonObject { ["__type"] = "Pointer", ["className"] = obj.ClassName, ["objectId"] = obj.ObjectId };
            }
            ParseFile file = value as ParseFile;
            if (file != null)
            {
                if (file.Url == null)
                {
                    throw new ParseException(ParseException.ErrorCode.ValidationFailed, "An unsaved file cannot be stored.");
                }
                return new JsonObject { ["__type"] = "File", ["name"] = file.Name, ["url"] = file.Url.ToString() };
            }
            RelationValue relation = value as RelationValue;
            if (relation != null)
            {
                return new JsonObject
                {
                    ["__type"] = "Relation",
                    ["className"] = relation.TargetClass,
                    ["objects"] = new JsonArray(relation.Ids.Select(id => (JsonNode)JsonValue.Create(id)).ToArray())
                };
            }
            IDictionary dict = value as IDictionary;
            if (dict != null)
            {
                JsonObject result = new JsonObject();
                foreach (DictionaryEntry entry in dict)
                {
                    result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = Encode(entry.Value);
                }
                return result;
            }
            IEnumerable list = value as IEnumerable;
            if (list != null)
            {
                JsonArray result = new JsonArray();
                foreach (object item in list)
                {
                    result.Add(Encode(item));
                }
                return result;
            }
            throw new ParseException(ParseException.ErrorCode.IncorrectType, "A " + value.GetType().Name + " cannot be stored.");
        }

        internal static object Decode(JsonNode node)
        {
            if (node == null) return null;
            JsonValue value = node as JsonValue;
            if (value != null)
            {
                switch (value.GetValueKind())
                {
                    case JsonValueKind.String: return value.GetValue<string>();
                    case JsonValueKind.True: return true;
                    case JsonValueKind.False: return false;
                    case JsonValueKind.Number:
                        string text = value.ToJsonString();
                        long l;
                        if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
                        return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                    default: return null;
                }
            }
            JsonArray array = node as JsonArray;
            if (array != null)
            {
                return array.Select(Decode).ToList();
            }
            JsonObject obj = (JsonObject)node;
            string type = obj["__type"] != null ? (string)Decode(obj["__type"]) : null;
            switch (type)
            {
                case "Date":
                    return DateTime.Parse((string)Decode(obj["iso"]), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToUniversalTime();
                case "Pointer":
                    ParseObject pointer = CreateObject((string)Decode(obj["className"]));
                    pointer.ObjectId = (string)Decode(obj["objectId"]);
                    return pointer;
                case "File":
                    return new ParseFile((string)Decode(obj["name"]), new Uri((string)Decode(obj["url"])), null);
                case "Relation":
                    RelationValue relation = new RelationValue((string)Decode(obj["className"]));
                    if (obj["objects"] is JsonArray)
                    {
                        relation.Ids.AddRange(((JsonArray)obj["objects"]).Select(n => (string)Decode(n)));
                    }
                    return relation;
            }
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, JsonNode> pair in obj)
            {
                result[pair.Key] = Decode(pair.Value);
            }
            return result;
        }

        /// <summary>A stored record as the client sees it: its fields with objectId, createdAt and updatedAt,
        /// without the server's own keys (those starting with an underscore).</summary>
        internal static Dictionary<string, object> Fields(JsonObject record)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>();
            foreach (KeyValuePair<string, JsonNode> pair in record)
            {
                if (!pair.Key.StartsWith("_"))
                {
                    fields[pair.Key] = Decode(pair.Value);
                }
            }
            return fields;
        }

        internal static ParseObject ToObject(string className, JsonObject record)
        {
            ParseObject obj = CreateObject(className);
            Fill(obj, Fields(record));
            return obj;
        }

        private static void Fill(ParseObject obj, Dictionary<string, object> fields)
        {
            lock (obj.Sync)
            {
                foreach (KeyValuePair<string, object> pair in fields)
                {
                    if (pair.Key == "objectId") obj.ObjectId = (string)pair.Value;
                    else if (pair.Key != "createdAt" && pair.Key != "updatedAt") obj.Data[pair.Key] = pair.Value;
                }
            }
        }

        // ---------------------------------------------------------------- sessions

        private static string CurrentToken()
        {
            JsonObject current = _root == null ? null : _root["current"] as JsonObject;
            return current == null ? null : (string)Decode(current["token"]);
        }

        /// <summary>Without a network (the host's Application.internetReachability) no request reaches the server.</summary>
        internal static void CheckOnline()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                throw new ParseException(ParseException.ErrorCode.ConnectionFailed, "The Internet connection appears to be offline.");
            }
        }

        /// <summary>Every request carries the client's session; one the server no longer knows fails.</summary>
        internal static void CheckSession()
        {
            CheckOnline();
            string token = CurrentToken();
            if (token == null)
            {
                return;
            }
            JsonNode userId = ((JsonObject)_root["sessions"])[token];
            if (userId == null || Record(UserClassName, (string)Decode(userId)) == null)
            {
                throw new ParseException(ParseException.ErrorCode.InvalidSessionToken, "invalid session token");
            }
        }

        internal static string SessionUserId()
        {
            string token = CurrentToken();
            JsonNode userId = token == null ? null : ((JsonObject)_root["sessions"])[token];
            return userId == null ? null : (string)Decode(userId);
        }

        internal static ParseUser CurrentUser
        {
            get
            {
                lock (Lock)
                {
                    EnsureLoaded();
                    if (!_currentLoaded)
                    {
                        _currentLoaded = true;
                        JsonObject current = _root["current"] as JsonObject;
                        if (current != null && current["user"] is JsonObject)
                        {
                            _currentUser = (ParseUser)ToObject(UserClassName, (JsonObject)current["user"]);
                            _currentUser.SessionToken = CurrentToken();
                        }
                    }
                    return _currentUser;
                }
            }
        }

        private static void StartSession(ParseUser user, JsonObject record)
        {
            string token = "r:" + NewId(24);
            ((JsonObject)_root["sessions"])[token] = record["objectId"].DeepClone();
            _root["current"] = new JsonObject { ["token"] = token, ["user"] = record.DeepClone() };
            user.SessionToken = token;
            _currentUser = user;
            _currentLoaded = true;
        }

        private static string Hash(string objectId, string password)
        {
            // The stored password is the hex SHA-256 of the objectId, a colon and the password, so
            // it needs the record's id first; Parse Server stores a bcrypt hash instead.
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(objectId + ":" + password));
            return Convert.ToHexString(hash);
        }

        private static bool UsernameTaken(string username, string exceptId)
        {
            return Records(UserClassName).Any(r => (string)Decode(r["username"]) == username && (string)Decode(r["objectId"]) != exceptId);
        }

        internal static void SignUp(ParseUser user)
        {
            lock (Lock)
            {
                EnsureLoaded();
                CheckOnline();
                if (user.ObjectId != null)
                {
                    throw new ParseException(ParseException.ErrorCode.OtherCause, "This user has already signed up.");
                }
                string username = user.Username;
                string password;
                lock (user.Sync)
                {
                    password = user.PendingPassword;
                }
                if (string.IsNullOrEmpty(username))
                {
                    // These checks and the already-signed-up check fail here with ParseExceptions,
                    // while the Parse SDK makes them on the client and fails with an
                    // InvalidOperationException carrying the same text.
                    throw new ParseException(ParseException.ErrorCode.UsernameMissing, "Cannot sign up user with an empty name.");
                }
                if (string.IsNullOrEmpty(password))
                {
                    throw new ParseException(ParseException.ErrorCode.PasswordMissing, "Cannot sign up user with an empty password.");
                }
                if (UsernameTaken(username, null))
                {
                    throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
                }
                JsonObject record = SaveRecord(user, true);
                StartSession(user, record);
                Persist();
            }
        }

        internal static ParseUser LogIn(string username, string password)
        {
            lock (Lock)
            {
                EnsureLoaded();
                CheckOnline();
                JsonObject record = Records(UserClassName).FirstOrDefault(r =>
                    (string)Decode(r["username"]) == username && r["_password"] != null
                    && (string)Decode(r["_password"]) == Hash((string)Decode(r["objectId"]), password ?? string.Empty));
                if (record == null)
                {
                    throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Invalid username/password.");
                }
                ParseUser user = (ParseUser)ToObject(UserClassName, record);
                StartSession(user, record);
                Persist();
                return user;
            }
        }

        internal static void LogOut()
        {
            lock (Lock)
            {
                EnsureLoaded();
                string token = CurrentToken();
                if (token != null)
                {
                    ((JsonObject)_root["sessions"]).Remove(token);
                    _root.Remove("current");
                    Persist();
                }
                if (_currentUser != null)
                {
                    _currentUser.SessionToken = null;
                }
                _currentUser = null;
                _currentLoaded = true;
            }
        }

        // ---------------------------------------------------------------- objects

        internal static void Save(ParseObject obj)
        {
            lock (Lock)
            {
                EnsureLoaded();
                CheckSession();
                if (obj.ClassName == UserClassName && obj.ObjectId == null)
                {
                    throw new ParseException(ParseException.ErrorCode.MustCreateUserThroughSignup, "Users are created by signing up.");
                }
                if (obj.ClassName == UserClassName && obj.ObjectId != SessionUserId())
                {
                    throw new ParseException(ParseException.ErrorCode.SessionMissing, "A user can only be changed by its own session.");
                }
                JsonObject record = SaveRecord(obj, false);
                if (obj.ClassName == "Level")
                {
                    CloudFunctions.LevelChanged(obj.ObjectId);
                }
                JsonObject current = _root["current"] as JsonObject;
                if (current != null && obj.ClassName == UserClassName)
                {
                    current["user"] = record.DeepClone();
                    // Another copy of the logged-in user was saved: the current user takes the new
                    // values of the keys it has no changes of its own for.
                    if (_currentUser != null && !ReferenceEquals(_currentUser, obj))
                    {
                        lock (_currentUser.Sync)
                        {
                            foreach (KeyValuePair<string, object> pair in Fields(record))
                            {
                                if (pair.Key != "objectId" && pair.Key != "createdAt" && pair.Key != "updatedAt" && !_currentUser.Operations.ContainsKey(pair.Key))
                                {
                                    _currentUser.Data[pair.Key] = pair.Value;
                                }
                            }
                        }
                    }
                }
                Persist();
            }
        }

        /// <summary>Applies the object's pending changes to its record (new or stored), then hands the
        /// stored values of the changed keys back to the object.</summary>
        private static JsonObject SaveRecord(ParseObject obj, bool signUp)
        {
            Dictionary<string, FieldOperation> operations;
            string password = null;
            lock (obj.Sync)
            {
                operations = new Dictionary<string, FieldOperation>(obj.Operations);
                ParseUser user = obj as ParseUser;
                if (user != null)
                {
                    password = user.PendingPassword;
                }
            }
            foreach (FieldOperation operation in operations.Values)
            {
                SaveChildren(operation is SetOperation ? ((SetOperation)operation).Value : null);
                ListOperation list = operation as ListOperation;
                if (list != null)
                {
                    list.Items.ForEach(SaveChildren);
                }
            }

            JsonObject table = ClassTable(obj.ClassName, true);
            DateTime now = Now();
            string id = obj.ObjectId;
            JsonObject record;
            if (id == null)
            {
                id = NewId();
                record = new JsonObject { ["objectId"] = id, ["createdAt"] = Encode(now) };
            }
            else
            {
                JsonObject stored = table[id] as JsonObject;
                if (stored == null)
                {
                    throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found for update.");
                }
                record = (JsonObject)stored.DeepClone();
            }
            foreach (KeyValuePair<string, FieldOperation> pair in operations)
            {
                object updated = pair.Value.Apply(record[pair.Key] == null ? null : Decode(record[pair.Key]));
                if (updated == FieldOperation.Deleted)
                {
                    record.Remove(pair.Key);
                }
                else
                {
                    record[pair.Key] = Encode(updated);
                }
            }
            if (obj.ClassName == UserClassName && operations.ContainsKey("username"))
            {
                string username = (string)Decode(record["username"]);
                if (string.IsNullOrEmpty(username))
                {
                    throw new ParseException(ParseException.ErrorCode.UsernameMissing, "A user needs a name.");
                }
                if (UsernameTaken(username, id))
                {
                    throw new ParseException(ParseException.ErrorCode.UsernameTaken, "Account already exists for this username.");
                }
            }
            if (password != null)
            {
                record["_password"] = Hash(id, password);
            }
            record["updatedAt"] = Encode(now);
            table[id] = record;

            Dictionary<string, object> fields = Fields(record);
            lock (obj.Sync)
            {
                obj.ObjectId = id;
                foreach (KeyValuePair<string, FieldOperation> pair in operations)
                {
                    FieldOperation pending;
                    if (obj.Operations.TryGetValue(pair.Key, out pending) && pending == pair.Value)
                    {
                        obj.Operations.Remove(pair.Key);
                        object value;
                        if (fields.TryGetValue(pair.Key, out value))
                        {
                            obj.Data[pair.Key] = value;
                        }
                        else
                        {
                            obj.Data.Remove(pair.Key);
                        }
                    }
                }
                ParseUser user = obj as ParseUser;
                if (user != null && user.PendingPassword == password)
                {
                    user.PendingPassword = null;
                }
            }
            return record;
        }

        /// <summary>Saves unsaved objects and files held in a value before the value itself is stored.</summary>
        private static void SaveChildren(object value)
        {
            ParseObject child = value as ParseObject;
            if (child != null && child.ObjectId == null)
            {
                Save(child);
            }
            ParseFile file = value as ParseFile;
            if (file != null && file.Url == null)
            {
                SaveFile(file);
            }
            if (value is IList && !(value is string))
            {
                foreach (object item in (IList)value)
                {
                    SaveChildren(item);
                }
            }
        }

        internal static void SaveFile(ParseFile file)
        {
            lock (Lock)
            {
                EnsureLoaded();
                CheckSession();
                // Parse Server puts a random hex string and an underscore before an uploaded
                // file's name; here the prefix is a 12-character id from NewId, and the bytes go
                // into the store file as base64.
                string name = NewId(12) + "_" + (file.Name ?? "file");
                ((JsonObject)_root["files"])[name] = new JsonObject
                {
                    ["mime"] = file.MimeType,
                    ["data"] = Convert.ToBase64String(file.Bytes)
                };
                file.Name = name;
                file.Url = new Uri("http://localhost/parse/files/" + Uri.EscapeDataString(name));
                Persist();
            }
        }

        // ---------------------------------------------------------------- queries

        internal static List<ParseObject> Find<T>(ParseQuery<T> query) where T : ParseObject
        {
            lock (Lock)
            {
                EnsureLoaded();
                CheckSession();
                string className;
                IEnumerable<Dictionary<string, object>> matches = Matching(query, out className);
                foreach (KeyValuePair<string, bool> order in Enumerable.Reverse(query.Order))
                {
                    string key = order.Key;
                    Comparer<object> comparer = Comparer<object>.Create(ParseConvert.Compare);
                    matches = order.Value
                        ? matches.OrderByDescending(f => Field(f, key), comparer).ToList()
                        : matches.OrderBy(f => Field(f, key), comparer).ToList();
                }
                int limit = query.LimitCount < 0 ? DefaultLimit : Math.Min(query.LimitCount, MaxLimit);
                return matches.Skip(query.SkipCount).Take(limit).Select(f =>
                {
                    ParseObject obj = CreateObject(className);
                    Fill(obj, f);
                    return obj;
                }).ToList();
            }
        }

        internal static int Count<T>(ParseQuery<T> query) where T : ParseObject
        {
            lock (Lock)
            {
                EnsureLoaded();
                CheckSession();
                string className;
                return Matching(query, out className).Count();
            }
        }

        private static object Field(Dictionary<string, object> fields, string key)
        {
            object value;
            return fields.TryGetValue(key, out value) ? value : null;
        }

        private static IEnumerable<Dictionary<string, object>> Matching<T>(ParseQuery<T> query, out string className) where T : ParseObject
        {
            className = query.ClassName;
            HashSet<string> related = null;
            if (query.RelationParent != null)
            {
                JsonObject parent = Record(query.RelationParent.ClassName, query.RelationParent.ObjectId);
                RelationValue relation = parent == null || parent[query.RelationKey] == null ? null : Decode(parent[query.RelationKey]) as RelationValue;
                related = new HashSet<string>(relation == null ? new List<string>() : relation.Ids);
                if (string.IsNullOrEmpty(className) && relation != null)
                {
                    className = relation.TargetClass;
                }
            }
            if (string.IsNullOrEmpty(className))
            {
                return new List<Dictionary<string, object>>();
            }
            return Records(className)
                .Where(r => related == null || related.Contains((string)Decode(r["objectId"])))
                .Select(Fields)
                .Where(query.Matches)
                .ToList();
        }
    }
}
