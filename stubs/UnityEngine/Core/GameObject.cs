// Stand-in for UnityEngine.GameObject: components, activation, tags and layers, lookups.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal SceneData m_Scene;
        internal bool m_IsAsset;
        // Stands for scene or prefab content that is not written: it supplies what the game asks of it.
        internal bool m_StandIn;
        private string m_Tag = "Untagged";
        private int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool withTransform)
        {
            m_Name = name ?? "";
            m_Scene = Engine.SceneForNew;
            Engine.objects.Add(this);
            if (withTransform) Engine.Construct(this, typeof(Transform));
        }

        public Transform transform { get { return m_Components.Count > 0 ? m_Components[0] as Transform : null; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        public Scene scene { get { return new Scene(transform.root.gameObject.m_Scene); } }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || !m_ActiveSelf) return false;
                Transform p = transform.m_Parent;
                return (object)p == null || p.gameObject.activeInHierarchy;
            }
        }

        // Not destroyed and part of a scene rather than a prefab asset.
        internal bool IsLive { get { return !m_Destroyed && !transform.root.gameObject.m_IsAsset; } }

        public string tag
        {
            get { return m_Tag; }
            // Any tag string is accepted here, and null or empty becomes "Untagged", while Unity
            // throws for a tag not defined in the Tag Manager.
            set { m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                if (value < 0 || value > 31) Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                else m_Layer = value;
            }
        }

        public bool CompareTag(string tag) { return m_Tag == tag; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (!IsLive) return;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType, 0); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            Component c = FindComponent(type);
            return c == null && m_StandIn ? SceneFill.Supply(this, type) : c;
        }

        internal Component FindComponent(Type type) { return m_Components.Find(type.IsInstanceOfType); }
        public T[] GetComponents<T>() { List<T> list = new List<T>(); GetComponents(list); return list.ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T), false); }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components)
                if (c is T t) results.Add(t);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component c = FindInChildren(type, includeInactive);
            return c == null && m_StandIn && (includeInactive || activeInHierarchy) ? SceneFill.SupplyInChild(this, type) : c;
        }

        private Component FindInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            Component c = FindComponent(type);
            foreach (Transform child in transform.m_Children.ToArray())
                if (c == null) c = child.gameObject.FindInChildren(type, includeInactive);
            return c;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (Component c in Collect(this, typeof(T), includeInactive, new List<Component>())) results.Add((T)(object)c);
        }

        private static List<Component> Collect(GameObject go, Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !go.activeInHierarchy) return list;
            list.AddRange(go.m_Components.FindAll(type.IsInstanceOfType));
            foreach (Transform child in go.transform.m_Children) Collect(child.gameObject, type, includeInactive, list);
            return list;
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = transform; (object)t != null; t = t.m_Parent)
            {
                Component c = includeInactive || t.gameObject.activeInHierarchy ? t.gameObject.FindComponent(type) : null;
                if (c != null) return c;
            }
            return null;
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy || go.m_Name != parts[0] || name.StartsWith("/") && (object)go.transform.m_Parent != null) continue;
                Transform t = parts.Length == 1 ? go.transform : go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
                if ((object)t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return Array.Find(FindGameObjectsWithTag(tag), g => true); }

        /// <summary>
        /// A tag not defined in the Tag Manager just finds nothing here, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.LiveObjects())
                if (go.activeInHierarchy && go.m_Tag == tag) list.Add(go);
            return list.ToArray();
        }
    }
}
