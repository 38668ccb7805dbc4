// Stand-in for Instantiate: a deep copy of the hierarchy whose internal references point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)src == null)
            {
                Object copy = original.CloneAsset();
                Remap(copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) Messages.SendLifecycleToAsset(so);
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            SceneManagement.SceneData scene = (object)parent != null ? parent.root.gameObject.m_Scene : Engine.SceneForNew;
            GameObject root = Copy(src, map, scene);
            root.m_Name = src.m_Name + "(Clone)";
            foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
                if (p.Value is Component c && !(c is Transform)) Remap(c, map, 0);
            Transform rt = root.transform;
            if ((object)parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (worldStays)
                {
                    rt.position = src.transform.position;
                    rt.rotation = src.transform.rotation;
                }
            }
            if (setPose)
            {
                rt.position = pos;
                rt.rotation = rot;
            }
            if (root.IsLive && root.activeInHierarchy) Engine.Activate(root);
            return (object)original is GameObject ? root : (Object)map[original];
        }

        private static GameObject Copy(GameObject src, Dictionary<object, object> map, SceneManagement.SceneData scene)
        {
            GameObject go = new GameObject(src.m_Name, false);
            go.m_Scene = scene;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.m_StandIn = src.m_StandIn;
            go.tag = src.tag;
            go.layer = src.layer;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            foreach (Component c in src.m_Components)
            {
                Component copy = (Component)c.CloneAsset();
                copy.m_GameObject = go;
                if (copy is Behaviour b)
                {
                    b.m_Awoken = false;
                    b.m_EnableCalled = false;
                    b.m_Started = false;
                }
                if (copy is Transform t)
                {
                    t.m_Parent = null;
                    t.m_Children = new List<Transform>();
                }
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.m_Children)
            {
                GameObject cc = Copy(child.gameObject, map, scene);
                cc.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cc.transform);
            }
            return go;
        }

        private static FieldInfo[] Fields(Type t)
        {
            if (s_Fields.TryGetValue(t, out FieldInfo[] found)) return found;
            List<FieldInfo> list = new List<FieldInfo>();
            // Collects every non-primitive, non-enum, non-string instance field, serialized or
            // not, so Remap also repoints private non-serialized references, where Unity's
            // Instantiate carries over only serialized fields.
            for (Type c = t; c != null && c != typeof(object) && c != typeof(Object) && c != typeof(Component)
                 && c != typeof(Behaviour) && c != typeof(MonoBehaviour) && c != typeof(Transform); c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && f.FieldType != typeof(string) && !f.IsLiteral) list.Add(f);
            found = list.ToArray();
            s_Fields[t] = found;
            return found;
        }

        // Points the copy's fields at the clones; lists, arrays and [Serializable] values are copied, not shared.
        private static void Remap(object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                object v = f.GetValue(target);
                if (v == null) continue;
                object nv = RemapValue(v, f.FieldType, map, depth);
                if (!ReferenceEquals(nv, v) || f.FieldType.IsValueType) f.SetValue(target, nv);
            }
        }

        private static object RemapValue(object v, Type declared, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object mapped) ? mapped : v;
            if (depth > 8 || v is string || v is Delegate) return v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (map.TryGetValue(v, out object seen)) return seen;
            if (v is Array a && a.Rank == 1)
            {
                Array copy = (Array)a.Clone();
                map[v] = copy;
                for (int i = 0; i < copy.Length; i++) copy.SetValue(RemapValue(copy.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)v;
                IList copy = (IList)Activator.CreateInstance(t, src.Count);
                map[v] = copy;
                foreach (object item in src) copy.Add(RemapValue(item, t.GetGenericArguments()[0], map, depth + 1));
                return copy;
            }
            if (!SceneFill.IsInlineSerializable(t)) return v;
            if (t.IsValueType)
            {
                Remap(v, map, depth + 1);
                return v;
            }
            object clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
            map[v] = clone;
            Remap(clone, map, depth + 1);
            if (clone is Events.UnityEventBase ev) ev.DropRuntimeListeners();
            return clone;
        }
    }
}
