// Stand-in for the player loop and the device: the host (the console player or a test) drives frames and delivers input.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<AsyncOperation> s_Pending = new List<AsyncOperation>();
        private static string s_DataPath, s_Created;

        public static readonly List<string> OpenedUrls = new List<string>();
        public static readonly List<Exception> Exceptions = new List<Exception>();
        // Scenes the host holds written (the Player's scene files): loading one by name builds its root objects.
        public static readonly Dictionary<string, Action> WrittenScenes = new Dictionary<string, Action>();
        // Content the host holds written for a component (the Player's prefab files): when the stand-in makes an object
        // carrying one in place of unwritten content (a placeholder, a prefab, a scene's root), this sets what the
        // content holds on it, before it wakes.
        public static readonly Dictionary<Type, Action<Component>> WrittenContent = new Dictionary<Type, Action<Component>>();
        // Prefabs the host holds written that carry no component of their own, by their Resources path.
        public static readonly Dictionary<string, Action<GameObject>> WrittenPrefabs = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase);

        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
        public static string Version { get; set; } = "1.0";
        public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static Vector3 Acceleration { get; set; } = new Vector3(0f, 0f, -1f);

        public static string DataPath
        {
            get
            {
                if (s_DataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    s_DataPath = string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "game-data") : env;
                }
                if (s_Created != s_DataPath) Directory.CreateDirectory(s_Created = s_DataPath);
                return s_DataPath;
            }
            set { s_DataPath = string.IsNullOrEmpty(value) ? null : Path.GetFullPath(value); }
        }

        // Raised once a frame, after Update, coroutines and Invokes, before LateUpdate, with Time.deltaTime.
        public static event Action<float> BeforeLateUpdate;
        // Raised at the end of every frame.
        public static event Action Stepped;
        // Raised by Reset after the objects are gone, so other stand-ins can drop their state.
        public static event Action Resetting;

        public static void Step()
        {
            if (Coroutines.inStep) throw new InvalidOperationException("Host.Step called from inside a frame");
            Coroutines.inStep = true;
            SynchronizationContext outside = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(UnitySynchronizationContext.s_Main);
            try
            {
                Time.s_Frame++;
                var pointer = Input.BeginFrame();
                if (pointer.HasValue && pointer.Value.target != null) DeliverTap(pointer.Value.press, pointer.Value.target);
                RunPending();
                for (int pass = 0; pass < 10; pass++)
                {
                    bool any = false;
                    foreach (Behaviour b in Engine.behaviours.ToArray())
                    {
                        if (b.m_Started || !b.m_EnableCalled || b.m_Destroyed) continue;
                        b.m_Started = true;
                        any = true;
                        Messages.Lifecycle(b, "Start");
                    }
                    if (!any) break;
                }
                Each("Update");
                Coroutines.Run(false);
                UnitySynchronizationContext.s_Main.ExecuteTasks();
                Invokes.Run();
                Engine.Guard(() => BeforeLateUpdate?.Invoke(Time.deltaTime));
                Each("LateUpdate");
                Engine.Guard(UI.LayoutRebuilder.RebuildMarked);
                Coroutines.Run(true);
                Engine.RunPendingDestroys();
                Time.Advance();
                Engine.Guard(() => Stepped?.Invoke());
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(outside);
                Coroutines.inStep = false;
            }
        }

        private static void Each(string message)
        {
            foreach (Behaviour b in Engine.behaviours.ToArray())
                if (b.m_Started && b.m_EnableCalled && !b.m_Destroyed) Messages.Lifecycle(b, message);
        }

        // Async operations from earlier frames finish in order; one held back by allowSceneActivation holds the rest.
        private static void RunPending()
        {
            while (s_Pending.Count > 0)
            {
                AsyncOperation op = s_Pending[0];
                if (op.m_Frame >= Time.s_Frame) return;
                if (!op.allowSceneActivation)
                {
                    op.progress = 0.9f;
                    return;
                }
                s_Pending.RemoveAt(0);
                if (op.m_Run != null) Engine.Guard(op.m_Run);
                op.Complete();
            }
        }

        public static void Run(float seconds)
        {
            double end = Time.s_Unscaled + seconds - 1e-6;
            while (Time.s_Unscaled < end) Step();
        }

        // Steps until the condition holds (true) or maxSeconds of simulated time pass (false).
        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            double end = Time.s_Unscaled + maxSeconds;
            while (!condition())
            {
                if (Time.s_Unscaled >= end) return false;
                Step();
            }
            return true;
        }

        public static void Reset()
        {
            Engine.Clear();
            PlayerPrefs.Unload();
            Coroutines.Clear();
            Invokes.Clear();
            UnitySynchronizationContext.s_Main.Clear();
            Resources.Clear();
            SceneManager.Reset();
            Application.ClearEvents();
            s_Pending.Clear();
            Time.Reset();
            Input.Reset();
            s_Tap = null;
            EventSystem.current = null;
            RenderTexture.active = null;
            AudioListener.volume = 1f;
            OpenedUrls.Clear();
            WrittenScenes.Clear();
            WrittenContent.Clear();
            WrittenPrefabs.Clear();
            Exceptions.Clear();
            Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Engine.Guard(() => Resetting?.Invoke());
        }

        public static void Quit()
        {
            Messages.Broadcast("OnApplicationQuit", null, false);
            PlayerPrefs.Save();
        }

        // Unity's start: the BeforeSceneLoad initialisers, the first scene loaded and made active before the first
        // frame, then the AfterSceneLoad initialisers.
        public static void LoadFirstScene(string sceneName)
        {
            RunInitializeOnLoadMethods(RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.LoadFirst(sceneName);
            RunInitializeOnLoadMethods(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void RunInitializeOnLoadMethods(RuntimeInitializeLoadType when)
        {
            foreach (Type t in TypeFinder.All(typeof(object), false))
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a == null || a.loadType != when || m.GetParameters().Length != 0) continue;
                    Engine.Guard(() => m.Invoke(null, null));
                }
        }

        // The pointer goes down at screenPos on the next frame (mouse button 0 and touch 0); pressing again while down moves it.
        public static void Press(Vector2 screenPos) { Input.Queue(true, screenPos); }
        public static void Release(Vector2 screenPos) { Input.Queue(false, screenPos); }
        // A tap at a screen point: down on the next frame, up on the one after.
        public static void TouchAt(float x, float y) { Press(new Vector2(x, y)); Release(new Vector2(x, y)); }
        // A drag over the next frames: down at the first point, moved in steps to the second, and up there.
        public static void Drag(float x1, float y1, float x2, float y2)
        {
            const int steps = 8;
            for (int i = 0; i <= steps; i++) Press(new Vector2(Mathf.Lerp(x1, x2, i / (float)steps), Mathf.Lerp(y1, y2, i / (float)steps)));
            Release(new Vector2(x2, y2));
            Frames(steps + 2);
        }
        // The key is down for the next frame, up on the one after.
        public static void Key(KeyCode key) { Input.QueueKey(key); }
        // Next frame: the text is Input.inputString and replaces the open TouchScreenKeyboard's text, which is then done.
        public static void Type(string text) { Input.QueueText(text); }
        public static void Frames(int n) { for (int i = 0; i < n; i++) Step(); }
        public static void Pause(bool paused) { Messages.Broadcast("OnApplicationPause", paused, true); }
        public static void Focus(bool focused) { Messages.Broadcast("OnApplicationFocus", focused, true); }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.LiveObjects())
                if (go.activeInHierarchy && go.m_Name == name) return go;
            return null;
        }

        public static void Tap(string name)
        {
            GameObject go = Find(name);
            if (go == null) throw new InvalidOperationException("No active object named '" + name + "'");
            Tap(go);
        }

        // A tap on the object as Unity would route it, over the next two frames with the pointer at the object's screen
        // point: down (pointer down handlers, OnMouseDown), then up (pointer up, OnMouseUp, OnMouseUpAsButton, click).
        public static void Tap(GameObject target)
        {
            if (target == null || !target.IsLive || !target.activeInHierarchy)
                throw new InvalidOperationException("Cannot tap " + (target == null ? "a missing object" : "inactive '" + target.name + "'"));
            Vector3 p = ScreenPoint(target);
            Input.Queue(true, p, target);
            Input.Queue(false, p, target);
        }

        private static Vector3 ScreenPoint(GameObject go)
        {
            Vector3 world = go.transform.position;
            Camera cam = CameraFor(go);
            return cam == null ? new Vector3(world.x, world.y, 0f) : cam.WorldToScreenPoint(world);
        }

        // The camera that shows the object: its canvas's, else the first that draws its layer; none on an overlay.
        internal static Camera CameraFor(GameObject go)
        {
            Canvas canvas = go.GetComponentInParent<Canvas>();
            if (canvas != null) return canvas.rootCanvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.rootCanvas.worldCamera;
            foreach (Camera c in Camera.allCameras)
                if ((c.cullingMask & (1 << go.layer)) != 0) return c;
            return null;
        }

        private static PointerEventData s_Tap;

        private static void DeliverTap(bool press, GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return;
            bool ui = !BlockedByCanvasGroup(target);
            bool mouse = ColliderAllows(target);
            if (press)
            {
                s_Tap = new PointerEventData
                {
                    position = Input.mousePosition,
                    button = PointerEventData.InputButton.Left,
                };
                if (ui) s_Tap.pointerPress = ExecuteEvents.ExecuteHierarchy(target, s_Tap, ExecuteEvents.pointerDownHandler)
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                if (mouse) Messages.SendToObject(target, "OnMouseDown", null);
                return;
            }
            PointerEventData data = s_Tap ?? new PointerEventData();
            s_Tap = null;
            if (ui) ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (mouse)
            {
                Messages.SendToObject(target, "OnMouseUp", null);
                Messages.SendToObject(target, "OnMouseUpAsButton", null);
            }
            GameObject click = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (ui && click != null && click == data.pointerPress) ExecuteEvents.Execute(click, data, ExecuteEvents.pointerClickHandler);
        }

        // OnMouse messages come through colliders: an object whose colliders are all disabled gets none.
        private static bool ColliderAllows(GameObject go)
        {
            bool any = false;
            foreach (Component c in go.m_Components)
            {
                if (c is Collider c3) { any = true; if (c3.enabled) return true; }
                if (c is Collider2D c2) { any = true; if (c2.enabled) return true; }
            }
            return !any;
        }

        private static bool BlockedByCanvasGroup(GameObject go)
        {
            for (Transform t = go.transform; (object)t != null; t = t.m_Parent)
            {
                CanvasGroup g = (CanvasGroup)t.gameObject.FindComponent(typeof(CanvasGroup));
                if (g == null || !g.enabled) continue;
                if (!g.blocksRaycasts) return true;
                if (g.ignoreParentGroups) break;
            }
            return false;
        }

        // The active hierarchy, one object a line, indented, with its components ("(off)" marks a disabled
        // one) and the text it shows, quoted.
        public static string Tree()
        {
            StringBuilder sb = new StringBuilder();
            List<SceneData> scenes = new List<SceneData>(SceneManager.s_Scenes);
            if (SceneManager.s_DontDestroy != null) scenes.Add(SceneManager.s_DontDestroy);
            foreach (SceneData s in scenes)
            {
                sb.Append("[scene ").Append(s.name).Append("]\n");
                foreach (GameObject root in Engine.Roots(s)) Tree(root, 1, sb);
            }
            return sb.ToString();
        }

        private static void Tree(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(go.name);
            List<string> comps = new List<string>();
            string text = null;
            foreach (Component c in go.m_Components)
            {
                if (c is Transform && !(c is RectTransform)) continue;
                comps.Add(c.GetType().Name + (c is Behaviour b && !b.enabled ? " (off)" : ""));
                if (c is UI.Text t) text = t.text;
                if (c is TMPro.TMP_Text tmp) text = tmp.text;
            }
            if (comps.Count > 0) sb.Append(": ").Append(string.Join(", ", comps));
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            sb.Append('\n');
            foreach (Transform child in go.transform.m_Children) Tree(child.gameObject, depth + 1, sb);
        }
    }
}
