// Stand-in for UnityEngine.PlayerPrefs: kept in PlayerPrefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;
        private static string s_File;
        // Whether the values held differ from the file: a save with nothing changed leaves the file as it is.
        private static bool s_Dirty;

        private static Dictionary<string, object> Values
        {
            get
            {
                // The file follows Host.DataPath on each access: when the path changes, the values
                // held are saved to the old file and the new one is read.
                string file = Path.Combine(Host.DataPath, "PlayerPrefs.json");
                if (s_Values != null && file == s_File) return s_Values;
                if (s_Values != null) Save();
                s_File = file;
                s_Values = new Dictionary<string, object>();
                if (!File.Exists(file)) return s_Values;
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file)))
                {
                    JsonElement root = doc.RootElement;
                    if (root.TryGetProperty("ints", out JsonElement ints))
                        foreach (JsonProperty p in ints.EnumerateObject()) s_Values[p.Name] = p.Value.GetInt32();
                    if (root.TryGetProperty("floats", out JsonElement floats))
                        foreach (JsonProperty p in floats.EnumerateObject()) s_Values[p.Name] = p.Value.GetSingle();
                    if (root.TryGetProperty("strings", out JsonElement strings))
                        foreach (JsonProperty p in strings.EnumerateObject()) s_Values[p.Name] = p.Value.GetString();
                }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) { Values[key] = value; s_Dirty = true; }
        public static void SetFloat(string key, float value) { Values[key] = value; s_Dirty = true; }
        public static void SetString(string key, string value) { Values[key] = value ?? ""; s_Dirty = true; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static string GetString(string key) { return GetString(key, ""); }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteAll() { Values.Clear(); s_Dirty = true; }

        public static void Save()
        {
            if (s_Values == null || !s_Dirty) return;
            s_Dirty = false;
            Dictionary<string, int> ints = new Dictionary<string, int>();
            Dictionary<string, float> floats = new Dictionary<string, float>();
            Dictionary<string, string> strings = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> p in s_Values)
            {
                if (p.Value is int i) ints[p.Key] = i;
                else if (p.Value is float f) floats[p.Key] = f;
                else strings[p.Key] = (string)p.Value;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(s_File));
            string tmp = s_File + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(new { ints, floats, strings }, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, s_File, true);
        }

        // Saves what is held and forgets it, so the next use reads the file again.
        internal static void Unload()
        {
            Save();
            s_Values = null;
            s_File = null;
        }
    }
}
