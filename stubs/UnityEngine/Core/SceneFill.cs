// Stand-in for what a scene or prefab would have wired: blank placeholders for the serialized fields left null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SceneFill
    {
        /// <summary>
        /// Nesting stops at 6 levels here; Unity's serializer allows 10.
        /// </summary>
        internal const int MaxDepth = 6;
        private static readonly Dictionary<(Type, bool), FieldInfo[]> s_Fields = new Dictionary<(Type, bool), FieldInfo[]>();

        // The fields Unity would serialize, base classes too; with ownOnly, those declared outside the stand-ins.
        internal static FieldInfo[] SerializedFields(Type t, bool ownOnly)
        {
            if (s_Fields.TryGetValue((t, ownOnly), out FieldInfo[] found)) return found;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type c = t; c != null && c != typeof(object); c = c.BaseType)
            {
                if (ownOnly && c.Assembly == typeof(Object).Assembly) continue;
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            found = list.ToArray();
            s_Fields[(t, ownOnly)] = found;
            return found;
        }

        internal static bool IsSystemType(Type t)
        {
            string n = t.Assembly.GetName().Name;
            return n == "mscorlib" || n == "netstandard" || n.StartsWith("System") || n.StartsWith("Microsoft");
        }

        // Unity serializes these inline, as values: [Serializable] classes and structs of the game or the stand-ins.
        internal static bool IsInlineSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t.IsInterface || t.IsAbstract || t.IsPointer || t.ContainsGenericParameters) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || IsSystemType(t)) return false;
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return false;
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        // objects: also make placeholders for UnityEngine.Object references (the scene's part); else only plain values.
        internal static void Fill(object target, GameObject owner, int depth, bool objects)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType(), true))
            {
                object v = f.GetValue(target);
                Type ft = f.FieldType;
                if (v != null && (ft.IsValueType || v.GetType() == ft))
                {
                    if (depth >= MaxDepth || !IsInlineSerializable(ft)) continue;
                    Fill(v, owner, depth + 1, objects);
                    if (ft.IsValueType) f.SetValue(target, v);
                    continue;
                }
                if (v != null) continue;
                object nv = Placeholder(ft, f.Name, owner, depth, objects);
                if (nv != null) f.SetValue(target, nv);
            }
        }

        private static object Placeholder(Type ft, string name, GameObject owner, int depth, bool objects)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (typeof(Object).IsAssignableFrom(ft))
            {
                // Unity leaves an unassigned object reference null; here, when objects is set, it
                // gets a placeholder: a child object, a component on one, a filled
                // ScriptableObject or a blank asset.
                if (!objects || depth >= MaxDepth) return null;
                if (ft == typeof(GameObject)) return Assets.Prefab(owner != null ? Child(owner, name) : Assets.PrefabAsset(name, null));
                if (typeof(Component).IsAssignableFrom(ft)) return ComponentPlaceholder(ft, name, owner, depth);
                if (ft.IsAbstract) return null;
                if (typeof(ScriptableObject).IsAssignableFrom(ft))
                {
                    ScriptableObject so = ScriptableObject.Create(ft);
                    so.name = name;
                    Fill(so, null, depth + 1, true);
                    Messages.SendLifecycleToAsset(so);
                    return so;
                }
                return Assets.Blank(ft, name);
            }
            if (depth >= MaxDepth || !IsInlineSerializable(ft)) return null;
            object inst = Activator.CreateInstance(ft, true);
            Fill(inst, owner, depth + 1, objects);
            return inst;
        }

        // A component's field names a part of its own: a new child object, never the component itself or an ancestor's.
        private static Component ComponentPlaceholder(Type ft, string name, GameObject owner, int depth)
        {
            if (ft.IsAbstract || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) || ft.ContainsGenericParameters) return null;
            GameObject go = owner != null ? Child(owner, name) : Assets.PrefabAsset(name, null);
            if (ft == typeof(Transform)) return go.transform;
            return Engine.AddComponent(go, ft, depth + 1);
        }

        // A stand-in object answers a lookup of a component it lacks by carrying it, as the content it stands for would.
        internal static Component Supply(GameObject go, Type type)
        {
            // Where a Unity lookup on a real object finds nothing, this adds the component;
            // abstract, open generic and Transform types give null.
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters || type == typeof(Transform)) return null;
            return Engine.AddComponent(go, type, 1);
        }

        // Asked for in its children, the part is a child of its own, which the content can hide or move apart from the rest.
        internal static Component SupplyInChild(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters || type == typeof(Transform)) return null;
            return Engine.AddComponent(Child(go, type.Name), type, 1);
        }

        internal static GameObject Child(GameObject owner, string name)
        {
            GameObject go = new GameObject(name);
            go.m_StandIn = true;
            go.layer = owner.layer;
            go.transform.SetParent(owner.transform, false);
            if (owner.transform is RectTransform) Engine.AddComponent(go, typeof(RectTransform), 0);
            return go;
        }
    }

    internal static class TypeFinder
    {
        private static readonly Dictionary<(string, Type), Type> s_Cache = new Dictionary<(string, Type), Type>();
        private static int s_AssemblyCount;

        internal static List<Type> All(Type baseType, bool concrete = true)
        {
            List<Type> list = new List<Type>();
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (Type t in Types(a))
                    if (t != null && (!concrete || !t.IsAbstract) && !t.ContainsGenericParameters && baseType.IsAssignableFrom(t)) list.Add(t);
            return list;
        }

        private static Type[] Types(System.Reflection.Assembly a)
        {
            string an = a.GetName().Name;
            if (an.StartsWith("System") || an.StartsWith("Microsoft") || an == "mscorlib" || an == "netstandard" || a.IsDynamic) return Type.EmptyTypes;
            try
            {
                return a.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types;
            }
        }

        // A concrete type of that short (or full) name deriving from baseType; the game's own before the stand-ins'.
        internal static Type Find(string name, Type baseType)
        {
            System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != s_AssemblyCount)
            {
                s_Cache.Clear();
                s_AssemblyCount = assemblies.Length;
            }
            if (string.IsNullOrEmpty(name)) return null;
            if (s_Cache.TryGetValue((name, baseType), out Type found)) return found;
            Type fallback = null;
            foreach (System.Reflection.Assembly a in assemblies)
            {
                foreach (Type t in Types(a))
                {
                    if (t == null || (t.Name != name && t.FullName != name) || t.IsAbstract || t.ContainsGenericParameters || !baseType.IsAssignableFrom(t)) continue;
                    if (a != typeof(Object).Assembly) { found = t; break; }
                    if (fallback == null) fallback = t;
                }
                if (found != null) break;
            }
            found = found ?? fallback;
            s_Cache[(name, baseType)] = found;
            return found;
        }
    }
}
