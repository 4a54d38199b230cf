// Stand-in for the game engine (headless): ScriptableObject (data assets; not scene objects).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        /// <summary>
        /// Internal in this stub, whereas Unity exposes CreateInstance(Type) publicly.
        /// </summary>
        internal static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            ScriptableObject so;
            try { so = (ScriptableObject)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            CallMessage(so, "Awake");
            CallMessage(so, "OnEnable");
            return so;
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        static void CallMessage(ScriptableObject so, string name)
        {
            MethodInfo m;
            lock (messages)
            {
                if (!messages.TryGetValue((so.GetType(), name), out m))
                {
                    for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                    {
                        MethodInfo c = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                        if (c != null) m = c;
                    }
                    messages[(so.GetType(), name)] = m;
                }
            }
            if (m == null) return;
            try { m.Invoke(so, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }
}
