// Part of the stand-in engine: finds and calls a MonoBehaviour's messages by name (any access level, 0 or 1 parameter).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> s_cache = new Dictionary<(Type, string), MethodInfo[]>();

        // The methods of that name with 0 or 1 parameter, the most derived class's first.
        internal static MethodInfo[] Find(Type type, string name)
        {
            if (s_cache.TryGetValue((type, name), out MethodInfo[] found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
                }
            }
            found = list.Count == 0 ? null : list.ToArray();
            s_cache[(type, name)] = found;
            return found;
        }

        static MethodInfo Pick(MethodInfo[] ms, object arg)
        {
            if (arg != null)
            {
                foreach (MethodInfo m in ms)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(arg)) return m;
                }
            }
            foreach (MethodInfo m in ms)
            {
                if (m.GetParameters().Length == 0) return m;
            }
            return ms[0];
        }

        internal static bool Has(object target, string name) { return Find(target.GetType(), name) != null; }

        internal static bool HasParameterless(object target, string name)
        {
            MethodInfo[] ms = Find(target.GetType(), name);
            return ms != null && System.Array.Exists(ms, m => m.GetParameters().Length == 0);
        }

        // Calls the message; a returned IEnumerator is started as a coroutine unless asked for.
        internal static object Invoke(object target, string name, object arg, bool returnRoutine = false)
        {
            MethodInfo[] ms = Find(target.GetType(), name);
            if (ms == null) return null;
            MethodInfo m = Pick(ms, arg);
            object result;
            try
            {
                result = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                HostLoop.ReportException(e.InnerException ?? e);
                return null;
            }
            catch (ArgumentException e)
            {
                HostLoop.ReportException(e);
                return null;
            }
            if (!returnRoutine && result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            return result;
        }

        // SendMessage: every enabled MonoBehaviour on an active live GameObject that has the method.
        internal static bool SendTo(GameObject go, string name, object arg)
        {
            if (!go.IsLive || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (Component c in go.m_components.ToArray())
            {
                // Disabled behaviours are skipped here. Unity's SendMessage still calls disabled
                // MonoBehaviours and leaves out only inactive GameObjects.
                if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_enabled && Has(mb, name))
                {
                    any = true;
                    Invoke(mb, name, arg);
                }
            }
            return any;
        }
    }
}
