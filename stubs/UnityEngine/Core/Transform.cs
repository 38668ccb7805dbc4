// Stand-in for UnityEngine.Transform: the hierarchy and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public int childCount { get { return m_Children.Count; } }
        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        private bool IsRoot { get { return (object)m_Parent == null; } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while ((object)t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public Vector3 position
        {
            get { return IsRoot ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { localPosition = IsRoot ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return IsRoot ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = IsRoot ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            get { return IsRoot ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return IsRoot ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            if ((object)p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot make a transform a child of itself or of its own children.");
                return;
            }
            GameObject go = gameObject, oldRoot = root.gameObject;
            bool wasLive = go.IsLive, wasActive = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            Transform old = m_Parent;
            if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if ((object)p != null) p.m_Children.Add(this);
            else
            {
                go.m_Scene = oldRoot.m_Scene;
                go.m_IsAsset = oldRoot.m_IsAsset;
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                localScale = Div(ws, (object)p == null ? Vector3.one : p.lossyScale);
            }
            bool isLive = go.IsLive, isActive = go.activeInHierarchy;
            if (isLive && isActive && (!wasLive || !wasActive)) Engine.Activate(go);
            else if (wasLive && wasActive && isLive && !isActive) Engine.Deactivate(go);
            ChildrenChanged(old);
            ChildrenChanged(p);
        }

        private static void ChildrenChanged(Transform parent)
        {
            if ((object)parent != null && parent.gameObject.activeInHierarchy) Messages.SendToObject(parent.gameObject, "OnTransformChildrenChanged", null);
        }

        private static Vector3 Div(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        public Transform GetChild(int index)
        {
            while (gameObject.m_StandIn && index >= m_Children.Count) SceneFill.Child(gameObject, "Child" + m_Children.Count);
            // An index out of range throws ArgumentOutOfRangeException here, where Unity throws a
            // UnityException; when m_StandIn is set, the loop above first creates children through
            // SceneFill up to the index.
            return m_Children[index];
        }
        public Transform FindChild(string n) { return Find(n); }
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform parent = t;
                t = t.m_Children.Find(c => c.gameObject.m_Name == part);
                // When the parent being searched has m_StandIn set, a missing child is created
                // through SceneFill and returned, where Unity's Find gives null.
                if ((object)t == null && parent.gameObject.m_StandIn) t = SceneFill.Child(parent.gameObject, part).transform;
                if ((object)t == null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; (object)t != null; t = t.m_Parent)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public int GetSiblingIndex()
        {
            if ((object)m_Parent != null) return m_Parent.m_Children.IndexOf(this);
            return new List<GameObject>(Engine.Roots(gameObject.m_Scene)).IndexOf(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is here, while Unity moves it among its scene's
            // root objects, so SetAsFirstSibling and SetAsLastSibling also do nothing for roots in
            // this stub.
            if ((object)m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(Mathf.Clamp(index, 0, m_Parent.m_Children.Count), this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return IsRoot ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = IsRoot ? p : m_Parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition), m_LocalScale);
        }

        public Vector3 TransformVector(Vector3 v)
        {
            Vector3 local = m_LocalRotation * Vector3.Scale(m_LocalScale, v);
            return IsRoot ? local : m_Parent.TransformVector(local);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 inParent = IsRoot ? v : m_Parent.InverseTransformVector(v);
            return Div(Quaternion.Inverse(m_LocalRotation) * inParent, m_LocalScale);
        }
    }
}
