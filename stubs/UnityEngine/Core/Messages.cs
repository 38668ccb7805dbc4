// Stand-in for Unity's message dispatch: finds Awake, Update, SendMessage targets and the like by reflection, whatever their access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

        private static MethodInfo[] Candidates(Type t, string name)
        {
            if (s_Cache.TryGetValue((t, name), out MethodInfo[] found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type c = t; c != null && c != typeof(MonoBehaviour) && c != typeof(Behaviour) && c != typeof(Component)
                 && c != typeof(ScriptableObject) && c != typeof(Object) && c != typeof(object); c = c.BaseType)
            {
                foreach (MethodInfo m in c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition || m.GetParameters().Length > 1) continue;
                    MethodInfo b = m.GetBaseDefinition();
                    if (list.Exists(x => x.GetBaseDefinition() == b && x.GetParameters().Length == m.GetParameters().Length)) continue;
                    list.Add(m);
                }
            }
            found = list.ToArray();
            s_Cache[(t, name)] = found;
            return found;
        }

        internal static MethodInfo Find(Type t, string name, object arg, bool hasArg)
        {
            MethodInfo none = null;
            foreach (MethodInfo m in Candidates(t, name))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    if (!hasArg) return m;
                    if (none == null) none = m;
                }
                else if (hasArg)
                {
                    Type pt = ps[0].ParameterType;
                    if (arg == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(arg)) return m;
                }
            }
            return none;
        }

        internal static object Call(object target, string name, object arg, bool hasArg)
        {
            MethodInfo m = Find(target.GetType(), name, arg, hasArg);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (Exception e)
            {
                Engine.Report(e);
                return null;
            }
        }

        internal static void Lifecycle(Object target, string name)
        {
            object result = Call(target, name, null, false);
            if (result is IEnumerator routine && target is MonoBehaviour mb && name == "Start") Coroutines.Start(mb, routine, name);
        }

        internal static bool SendToObject(GameObject go, string name, object arg)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed || Find(c.GetType(), name, arg, arg != null) == null) continue;
                received = true;
                object result = Call(mb, name, arg, arg != null);
                if (result is IEnumerator routine) Coroutines.Start(mb, routine, name);
            }
            return received;
        }

        internal static void SendLifecycleToAsset(ScriptableObject so)
        {
            Lifecycle(so, "Awake");
            Lifecycle(so, "OnEnable");
        }

        // Sends to every live, awake behaviour (OnApplicationPause, OnApplicationFocus, OnApplicationQuit).
        internal static void Broadcast(string name, object arg, bool hasArg)
        {
            foreach (Behaviour b in Engine.behaviours.ToArray())
                if (b is MonoBehaviour && !b.m_Destroyed && Find(b.GetType(), name, arg, hasArg) != null) Call(b, name, arg, hasArg);
        }
    }
}
