// Engine stand-in: calling a script's messages by name, by reflection, at any access level, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>Finds and calls script messages (Awake, Update, SendMessage targets...). An exception a
    /// message throws is logged, and the engine goes on, as the engine does.</summary>
    internal static class Messages
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> cache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

        /// <summary>The methods of that name the type or its script bases declare, most derived first.</summary>
        private static MethodInfo[] Find(Type type, string name)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out Dictionary<string, MethodInfo[]> byName))
                {
                    byName = new Dictionary<string, MethodInfo[]>();
                    cache[type] = byName;
                }
                if (byName.TryGetValue(name, out MethodInfo[] found)) return found;
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
                }
                found = list.ToArray();
                byName[name] = found;
                return found;
            }
        }

        /// <summary>Calls the parameterless message; a Start that returns an enumerator runs as a coroutine.</summary>
        internal static void Send(Object target, string name)
        {
            foreach (MethodInfo m in Find(target.GetType(), name))
            {
                if (m.GetParameters().Length != 0) continue;
                object result = Invoke(target, m, null);
                if (name == "Start" && result is IEnumerator routine && target is MonoBehaviour mb && !mb.m_Destroyed) mb.StartCoroutine(routine);
                return;
            }
        }

        /// <summary>Calls the message with the value, or without it when the method takes none; false when there is no such method.</summary>
        internal static bool SendWithArgument(MonoBehaviour target, string name, object value)
        {
            MethodInfo[] methods = Find(target.GetType(), name);
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                {
                    Invoke(target, m, new[] { value });
                    return true;
                }
            }
            foreach (MethodInfo m in methods)
            {
                if (m.GetParameters().Length == 0)
                {
                    Invoke(target, m, null);
                    return true;
                }
            }
            return false;
        }

        private static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }
    }
}
