// Stand-in for the engine's native side: the object registry, component creation, activation and destruction.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// MissingReferenceException here derives from Exception, while Unity's derives from
    /// SystemException, so a catch of SystemException will not see it in this stub.
    /// </summary>
    internal static class Engine
    {
        // Every GameObject not yet destroyed, prefab assets included, in creation order.
        internal static readonly List<GameObject> objects = new List<GameObject>();
        // Behaviours that have had Awake, in the order they woke.
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();
        internal static SceneData sceneOverride;

        internal static SceneData SceneForNew { get { return sceneOverride ?? SceneManager.ActiveSceneData; } }

        internal static Component Construct(GameObject go, Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) throw new MissingMethodException(type.FullName + " has no parameterless constructor");
            Component c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            c.m_GameObject = go;
            try
            {
                ctor.Invoke(c, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            go.m_Components.Add(c);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type, int depth)
        {
            if (Object.IsNull(go)) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform)) return MakeRect(go);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.FindComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added.");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && go.FindComponent(r) == null) AddComponent(go, r, depth);
            Component c = Construct(go, type);
            SceneFill.Fill(c, go, depth, true);
            if (go.m_StandIn && Host.WrittenContent.TryGetValue(type, out Action<Component> write)) Guard(() => write(c));
            Behaviour b = c as Behaviour;
            if ((object)b != null && !b.m_Destroyed && go.IsLive && go.activeInHierarchy) Wake(b);
            return c;
        }

        // Unity swaps a plain Transform for a RectTransform when one is asked for.
        private static RectTransform MakeRect(GameObject go)
        {
            Transform old = go.transform;
            if (old is RectTransform rt) return rt;
            rt = (RectTransform)Construct(go, typeof(RectTransform));
            go.m_Components.Remove(rt);
            go.m_Components[0] = rt;
            rt.m_Parent = old.m_Parent;
            rt.m_Children = old.m_Children;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            if ((object)old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            foreach (Transform child in rt.m_Children) child.m_Parent = rt;
            old.m_Destroyed = true;
            return rt;
        }

        private static void Wake(Behaviour b)
        {
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                behaviours.Add(b);
                Messages.Lifecycle(b, "Awake");
            }
            if (b.m_Enabled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.m_EnableCalled || b.m_Destroyed) return;
            b.m_EnableCalled = true;
            Messages.Lifecycle(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.m_EnableCalled) return;
            b.m_EnableCalled = false;
            Messages.Lifecycle(b, "OnDisable");
        }

        // The object just became active in the hierarchy: Awake and OnEnable through its subtree.
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is Behaviour b && !b.m_Destroyed) Wake(b);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Behaviour b) Disable(b);
                if (c is MonoBehaviour mb) Coroutines.Stop(mb, x => true);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            foreach (KeyValuePair<Object, double> p in s_PendingDestroy)
                if (ReferenceEquals(p.Key, obj) && delay <= 0f) return;
            s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, delay > 0f ? Time.s_Time + delay : double.MinValue));
        }

        internal static void RunPendingDestroys()
        {
            for (int guard = 0; guard < 100 && s_PendingDestroy.Count > 0; guard++)
            {
                List<KeyValuePair<Object, double>> due = s_PendingDestroy.FindAll(p => p.Value <= Time.s_Time + 1e-6);
                if (due.Count == 0) return;
                s_PendingDestroy.RemoveAll(p => p.Value <= Time.s_Time + 1e-6);
                foreach (KeyValuePair<Object, double> p in due) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && go.IsLive) Deactivate(go);
                SendDestroy(go);
                Transform t = go.transform;
                if ((object)t.m_Parent != null) t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
                MarkDestroyed(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b.m_Awoken) Messages.Lifecycle(b, "OnDestroy");
                }
                Forget(c);
                c.m_GameObject?.m_Components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Messages.Lifecycle(obj, "OnDisable");
                    Messages.Lifecycle(obj, "OnDestroy");
                }
                obj.m_Destroyed = true;
            }
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
                if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) Messages.Lifecycle(b, "OnDestroy");
            foreach (Transform child in go.transform.m_Children.ToArray()) SendDestroy(child.gameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.m_Children.ToArray()) MarkDestroyed(child.gameObject);
            foreach (Component c in go.m_Components) Forget(c);
            go.m_Destroyed = true;
            objects.Remove(go);
        }

        private static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is Behaviour b && b.m_Awoken) behaviours.Remove(b);
            if (c is MonoBehaviour mb)
            {
                Coroutines.Stop(mb, x => true);
                Invokes.Cancel(mb, null);
            }
        }

        internal static IEnumerable<GameObject> Roots(SceneData scene)
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.m_Destroyed && (object)go.transform.m_Parent == null && !go.m_IsAsset && go.m_Scene == scene) yield return go;
        }

        // Every object of the loaded scenes, depth first from the roots.
        internal static IEnumerable<GameObject> LiveObjects()
        {
            List<SceneData> scenes = new List<SceneData>(SceneManager.s_Scenes);
            if (SceneManager.s_DontDestroy != null) scenes.Add(SceneManager.s_DontDestroy);
            foreach (SceneData s in scenes)
                foreach (GameObject root in Roots(s))
                    foreach (GameObject go in Subtree(root)) yield return go;
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            if (go.m_Destroyed) yield break;
            yield return go;
            foreach (Transform child in go.transform.m_Children.ToArray())
                foreach (GameObject g in Subtree(child.gameObject)) yield return g;
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            bool wantsGo = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (wantsGo) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.m_Destroyed) yield return c;
            }
        }

        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Host.Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void Clear()
        {
            for (int pass = 0; pass < 5 && objects.Count > 0; pass++)
            {
                foreach (GameObject go in objects.ToArray())
                    if (!go.m_Destroyed && (object)go.transform.m_Parent == null) Guard(() => DestroyNow(go));
            }
            objects.Clear();
            behaviours.Clear();
            s_PendingDestroy.Clear();
            sceneOverride = null;
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
