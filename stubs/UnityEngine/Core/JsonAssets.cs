// Stand-in for Unity's asset deserialization: a ScriptableObject read from a JSON file, properties mapped onto serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    internal static class JsonAssets
    {
        private static readonly JsonDocumentOptions s_Options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };

        internal static ScriptableObject LoadScriptable(Type t, string file, string name)
        {
            ScriptableObject so = ScriptableObject.Create(t);
            so.name = name;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), s_Options))
                if (doc.RootElement.ValueKind == JsonValueKind.Object) Map(so, doc.RootElement, 0);
            Messages.SendLifecycleToAsset(so);
            return so;
        }

        // The ScriptableObject type a JSON file holds: named by "$type", else the only one whose fields cover its keys.
        internal static Type GuessType(string file)
        {
            List<string> keys = new List<string>();
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), s_Options))
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    if (p.Name == "$type" && p.Value.ValueKind == JsonValueKind.String) return TypeFinder.Find(p.Value.GetString(), typeof(ScriptableObject));
                    keys.Add(p.Name);
                }
            }
            if (keys.Count == 0) return null;
            Type match = null;
            foreach (Type t in TypeFinder.All(typeof(ScriptableObject)))
            {
                FieldInfo[] fields = SceneFill.SerializedFields(t, false);
                if (!keys.TrueForAll(k => FindField(fields, k) != null)) continue;
                if (match != null) return null;
                match = t;
            }
            return match;
        }

        private static FieldInfo FindField(FieldInfo[] fields, string key)
        {
            foreach (FieldInfo f in fields)
                if (f.Name == key) return f;
            foreach (FieldInfo f in fields)
                foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes<FormerlySerializedAsAttribute>())
                    if (old.oldName == key) return f;
            // Matching is looser than Unity's, which binds by exact field name or
            // FormerlySerializedAs: a key also matches ignoring case and leading underscores, or
            // with "m_" put before it.
            foreach (FieldInfo f in fields)
                if (string.Equals(f.Name.TrimStart('_'), key.TrimStart('_'), StringComparison.OrdinalIgnoreCase) || f.Name == "m_" + key) return f;
            return null;
        }

        private static void Map(object target, JsonElement obj, int depth)
        {
            Type t = target.GetType();
            FieldInfo[] fields = SceneFill.SerializedFields(t, false);
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                FieldInfo f = FindField(fields, p.Name);
                if (f != null)
                {
                    f.SetValue(target, Convert(p.Value, f.FieldType, f.GetValue(target), depth));
                    continue;
                }
                // Unity's deserialization never sets properties; here a key with no matching field
                // falls through to a writable public property of that name, in any case.
                PropertyInfo prop = t.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (prop != null && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                    prop.SetValue(target, Convert(p.Value, prop.PropertyType, null, depth));
            }
        }

        private static object Convert(JsonElement e, Type t, object current, int depth)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            Type under = Nullable.GetUnderlyingType(t);
            if (under != null) t = under;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool))
                return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0
                    || e.ValueKind == JsonValueKind.String && e.GetString().Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsEnum)
                return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
            if (t.IsPrimitive || t == typeof(decimal))
            {
                double d = e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
                return System.Convert.ChangeType(t == typeof(float) || t == typeof(double) || t == typeof(decimal) ? d : Math.Round(d), t, CultureInfo.InvariantCulture);
            }
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(et));
                if (e.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item, et, null, depth + 1));
                if (!t.IsArray) return list;
                Array a = Array.CreateInstance(et, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (e.ValueKind == JsonValueKind.String)
                    return Resources.Load(e.GetString(), t) ?? Assets.Blank(t, e.GetString());
                if (e.ValueKind == JsonValueKind.Object && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    ScriptableObject so = ScriptableObject.Create(t);
                    Map(so, e, depth + 1);
                    return so;
                }
                return null;
            }
            if (t.IsValueType)
            {
                object box = current ?? Activator.CreateInstance(t);
                if (t == typeof(Color))
                {
                    if (e.ValueKind == JsonValueKind.String) return ColorUtility.TryParseHtmlString(e.GetString(), out Color c) ? c : Color.white;
                    if (current == null || e.ValueKind == JsonValueKind.Object) box = new Color(0f, 0f, 0f, 1f);
                }
                if (e.ValueKind == JsonValueKind.Array)
                {
                    FieldInfo[] fs = t.GetFields(BindingFlags.Instance | BindingFlags.Public);
                    int i = 0;
                    foreach (JsonElement item in e.EnumerateArray())
                        if (i < fs.Length) { fs[i].SetValue(box, Convert(item, fs[i].FieldType, null, depth + 1)); i++; }
                }
                else if (e.ValueKind == JsonValueKind.Object) Map(box, e, depth + 1);
                return box;
            }
            if (t.IsAbstract || t.IsInterface || t == typeof(object) || depth > 20) return current;
            object inst = current ?? Activator.CreateInstance(t, true);
            if (e.ValueKind == JsonValueKind.Object) Map(inst, e, depth + 1);
            return inst;
        }
    }
}
