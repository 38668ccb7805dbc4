// Stand-in for UnityEngine.Resources: data files from Host.ResourcesPath, prefabs named after component types, art as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, List<Object>> s_Cache = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        internal static void Clear() { s_Cache.Clear(); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            Type type = systemTypeInstance ?? typeof(Object);
            if (s_Cache.TryGetValue(path, out List<Object> list))
            {
                foreach (Object a in list)
                {
                    if (Object.IsNull(a)) continue;
                    if (type.IsInstanceOfType(a)) return a;
                    if (a is GameObject g && typeof(Component).IsAssignableFrom(type) && g.FindComponent(type) != null) return g.FindComponent(type);
                }
            }
            Object asset = Create(path, type);
            if (asset == null) return null;
            if (list == null) s_Cache[path] = list = new List<Object>();
            list.Add(asset);
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.FindComponent(type);
            return asset;
        }

        private static Object Create(string path, Type type)
        {
            string seg = path.Substring(path.LastIndexOf('/') + 1);
            bool wantsComponent = typeof(Component).IsAssignableFrom(type);
            if (wantsComponent || type == typeof(GameObject) || type == typeof(Object))
            {
                // Any Component type found by the path's last segment yields a fresh prefab
                // carrying it, whether or not a file exists; Unity gives null when no asset is at
                // the path.
                Type ct = wantsComponent && !type.IsAbstract ? type : TypeFinder.Find(seg, typeof(Component));
                if (ct != null && (!wantsComponent || type.IsAssignableFrom(ct))) return Assets.PrefabAsset(seg, ct);
                if (wantsComponent) return null;
            }
            string file = FindFile(path);
            string ext = file == null ? "" : Path.GetExtension(file).ToLowerInvariant();
            if (Host.WrittenPrefabs.TryGetValue(path, out Action<GameObject> write))
            {
                GameObject prefab = Assets.PrefabAsset(seg, null);
                write(prefab);
                return prefab;
            }
            if (type == typeof(GameObject)) return Assets.PrefabAsset(seg, null);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (ext != ".json") return null;
                Type st = type.IsAbstract || type == typeof(ScriptableObject) ? JsonAssets.GuessType(file) : type;
                return st == null || !type.IsAssignableFrom(st) ? null : JsonAssets.LoadScriptable(st, file, seg);
            }
            if (type == typeof(TextAsset)) return file == null ? null : Assets.Text(file, seg);
            if (type == typeof(Object))
            {
                // With no file, this returns a blank object of a type guessed from the folder
                // names, where Unity would give null.
                if (file == null) return Assets.Blank(Assets.GuessArtType(path), seg);
                Type st = ext == ".json" ? JsonAssets.GuessType(file) : null;
                if (st != null) return JsonAssets.LoadScriptable(st, file, seg);
                if (ext == ".png") return Assets.Image(file, seg);
                return Assets.Text(file, seg);
            }
            if (ext == ".png" && type.IsAssignableFrom(typeof(Texture2D))) return Assets.Image(file, seg);
            // Other types likewise get a blank instance when nothing matches, not null.
            return Assets.Blank(type, seg);
        }

        internal static string FindFile(string path)
        {
            string dir = Path.Combine(Host.ResourcesPath, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string seg = Path.GetFileName(path), best = null;
            foreach (string f in Directory.GetFiles(dir))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                if (!string.Equals(Path.GetFileNameWithoutExtension(f), seg, StringComparison.OrdinalIgnoreCase)) continue;
                if (best == null || f.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) best = f;
            }
            return best;
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            List<Object> result = new List<Object>();
            string dir = Path.Combine(Host.ResourcesPath, path);
            if (!Directory.Exists(dir))
            {
                Object single = FindFile(path) != null ? Load(path, systemTypeInstance) : null;
                if (single != null) result.Add(single);
                return result.ToArray();
            }
            List<string> names = new List<string>();
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                string rel = Path.GetRelativePath(Host.ResourcesPath, f).Replace('\\', '/');
                rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                if (!names.Exists(n => string.Equals(n, rel, StringComparison.OrdinalIgnoreCase))) names.Add(rel);
            }
            names.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string n in names)
            {
                Object o = Load(n, systemTypeInstance);
                if (o != null) result.Add(o);
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest r = new ResourceRequest();
            r.m_Run = () => Load(path, type);
            Host.s_Pending.Add(r);
            return r;
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded: the cache keeps every asset, and the operation is only queued.
            AsyncOperation op = new AsyncOperation();
            Host.s_Pending.Add(op);
            return op;
        }
    }

    internal static class Assets
    {
        internal static GameObject PrefabAsset(string name, Type component)
        {
            GameObject go = new GameObject(name);
            go.m_IsAsset = true;
            go.m_StandIn = true;
            go.m_Scene = null;
            Prefab(go);
            if (component != null) Engine.AddComponent(go, component, 0);
            return go;
        }

        // Prefab content carries a RectTransform (a Transform that also lays out as UI) from the start: a clone asked
        // for its RectTransform keeps the transform the code already holds, as Unity's authored UI prefabs do.
        internal static GameObject Prefab(GameObject go)
        {
            Engine.AddComponent(go, typeof(RectTransform), 0);
            return go;
        }

        internal static Object Blank(Type t, string name)
        {
            if (t == typeof(GameObject)) return PrefabAsset(name, null);
            if (t == typeof(Texture) || t == typeof(Object)) t = typeof(Texture2D);
            if (t.IsAbstract || typeof(Component).IsAssignableFrom(t)) return null;
            Object o;
            try
            {
                o = typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : (Object)Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return null;
            }
            o.name = name;
            return o;
        }

        internal static Type GuessArtType(string path)
        {
            string dir = path.Contains("/") ? path.Substring(0, path.LastIndexOf('/')).ToLowerInvariant() : "";
            if (dir.Contains("material")) return typeof(Material);
            if (dir.Contains("sprite")) return typeof(Sprite);
            if (dir.Contains("texture") || dir.Contains("image")) return typeof(Texture2D);
            if (dir.Contains("sound") || dir.Contains("audio") || dir.Contains("music") || dir.Contains("sfx")) return typeof(AudioClip);
            if (dir.Contains("shader")) return typeof(Shader);
            if (dir.Contains("font")) return typeof(Font);
            if (dir.Contains("mesh") || dir.Contains("model")) return typeof(Mesh);
            return typeof(GameObject);
        }

        internal static TextAsset Text(string file, string name)
        {
            return new TextAsset(File.ReadAllBytes(file)) { name = name };
        }

        internal static Texture2D Image(string file, string name)
        {
            Texture2D t = new Texture2D(2, 2) { name = name };
            t.LoadImage(File.ReadAllBytes(file));
            return t;
        }
    }
}
