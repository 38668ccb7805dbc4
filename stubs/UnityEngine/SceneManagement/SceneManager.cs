// Stand-in for UnityEngine.SceneManagement: scenes by name; a scene named after a component type holds one root object carrying it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    internal sealed class SceneData
    {
        private static int s_NextHandle;
        internal readonly int handle = ++s_NextHandle;
        internal string name;
        internal bool isLoaded;
    }

    public struct Scene
    {
        private readonly SceneData m_Data;

        internal Scene(SceneData data) { m_Data = data; }

        public int handle { get { return m_Data?.handle ?? 0; } }
        public string name { get { return m_Data?.name; } }
        public bool isLoaded { get { return m_Data != null && m_Data.isLoaded; } }
        internal SceneData Data { get { return m_Data; } }

        public bool IsValid() { return m_Data != null; }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Data == rhs.m_Data; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Data != rhs.m_Data; }
        public override bool Equals(object other) { return other is Scene s && s == this; }
        public override int GetHashCode() { return handle; }
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
        internal static SceneData s_DontDestroy;
        private static SceneData s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneData ActiveSceneData
        {
            get
            {
                Ensure();
                return s_Active;
            }
        }

        private static void Ensure()
        {
            if (s_Active == null) s_Active = NewScene("Main");
        }

        internal static SceneData DontDestroyScene
        {
            get { return s_DontDestroy ?? (s_DontDestroy = new SceneData { name = "DontDestroyOnLoad", isLoaded = true }); }
        }

        private static SceneData NewScene(string name)
        {
            SceneData s = new SceneData { name = name, isLoaded = true };
            s_Scenes.Add(s);
            return s;
        }

        public static Scene GetActiveScene() { return new Scene(ActiveSceneData); }
        public static Scene GetSceneByName(string name) { return new Scene(s_Scenes.Find(s => s.name == name)); }

        // Loading completes at the start of the next frame, as in Unity.
        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }
        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            op.m_Run = () => Load(sceneName, mode);
            Host.s_Pending.Add(op);
            return op;
        }

        private static void Load(string sceneName, LoadSceneMode mode)
        {
            Scene old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
                foreach (SceneData s in s_Scenes.ToArray()) Unload(s);
            SceneData scene = NewScene(sceneName);
            if (mode == LoadSceneMode.Single)
            {
                s_Active = scene;
            }
            Fill(scene, sceneName);
            Engine.Guard(() => sceneLoaded?.Invoke(new Scene(scene), mode));
            if (mode == LoadSceneMode.Single && old.Data != scene) Engine.Guard(() => activeSceneChanged?.Invoke(old, new Scene(scene)));
        }

        // The first scene, loaded before the first frame as the active one; scenes already there stay.
        internal static void LoadFirst(string sceneName)
        {
            SceneData scene = NewScene(sceneName);
            s_Active = scene;
            Fill(scene, sceneName);
            Engine.Guard(() => sceneLoaded?.Invoke(new Scene(scene), LoadSceneMode.Single));
        }

        // A scene the host holds written is built by it; else one named after a component type holds one root object carrying it.
        private static void Fill(SceneData scene, string sceneName)
        {
            Host.WrittenScenes.TryGetValue(sceneName, out Action build);
            Type type = build == null ? TypeFinder.Find(sceneName, typeof(Component)) : null;
            // A name with no written scene and no matching component type returns here, so the
            // scene still counts as loaded, only empty. Unity logs an error for a scene that is
            // not in the build settings and loads nothing.
            if (build == null && type == null) return;
            SceneData previous = Engine.sceneOverride;
            Engine.sceneOverride = scene;
            try
            {
                if (build != null)
                {
                    Engine.Guard(build);
                    return;
                }
                GameObject root = new GameObject(sceneName);
                root.m_StandIn = true;
                root.AddComponent(type);
            }
            finally
            {
                Engine.sceneOverride = previous;
            }
        }

        private static void Unload(SceneData s)
        {
            foreach (GameObject root in Engine.Roots(s)) Engine.DestroyNow(root);
            s.isLoaded = false;
            s_Scenes.Remove(s);
            if (s_Active == s) s_Active = s_Scenes.Count > 0 ? s_Scenes[0] : null;
            Engine.Guard(() => sceneUnloaded?.Invoke(new Scene(s)));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData s = scene.Data;
            if (s == null || !s.isLoaded) return null;
            AsyncOperation op = new AsyncOperation();
            op.m_Run = () =>
            {
                if (s.isLoaded) Unload(s);
                // Unloading the last loaded scene goes ahead here, and a new empty scene named
                // Main becomes active. Unity refuses to unload the last loaded scene.
                Ensure();
            };
            Host.s_Pending.Add(op);
            return op;
        }

        internal static void Reset()
        {
            s_Scenes.Clear();
            s_DontDestroy = null;
            s_Active = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
