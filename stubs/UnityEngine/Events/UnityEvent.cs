// Stand-in for Unity's UnityEngine.Events.UnityAction / UnityEvent (plain re-implementation for the host; not Unity's code).
// Persistent calls (the inspector's wiring: a target object, a method name, an optional argument) are
// serialized, so Instantiate copies them with the target remapped into the clone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class PersistentCall
    {
        public UnityEngine.Object target;
        public string methodName;
        public bool hasArgument;
        public object argument;

        internal void Invoke()
        {
            if (!target) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            int count = hasArgument ? 1 : 0;
            MethodInfo method = null;
            // The method is picked by name and parameter count alone, so the first overload in the
            // type chain with that count wins; Unity also matches the parameter type stored with
            // the call.
            for (Type t = target.GetType(); t != null && method == null; t = t.BaseType)
                method = t.GetMethods(flags | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == count);
            if (method == null) throw new MissingMethodException(target.GetType().Name, methodName);
            method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, hasArgument ? new[] { argument } : null, null);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        internal List<PersistentCall> PersistentCalls => m_PersistentCalls ??= new List<PersistentCall>();

        protected void InvokePersistent()
        {
            foreach (PersistentCall call in PersistentCalls.ToArray()) call.Invoke();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void Invoke()
        {
            InvokePersistent();
        }
    }
}

namespace StandIn
{
    using UnityEngine.Events;

    // The editor's way of wiring an event in the inspector (like UnityEventTools.AddPersistentListener).
    public static class PersistentListeners
    {
        public static void AddPersistentListener(this UnityEventBase e, UnityAction call) { Add(e, call, false, null); }

        public static void AddPersistentListener<T>(this UnityEventBase e, UnityAction<T> call, T argument) { Add(e, call, true, argument); }

        static void Add(UnityEventBase e, Delegate call, bool hasArgument, object argument)
        {
            if (!(call.Target is UnityEngine.Object target))
                throw new System.ArgumentException("a persistent listener must be a method of a UnityEngine.Object");
            e.PersistentCalls.Add(new PersistentCall { target = target, methodName = call.Method.Name, hasArgument = hasArgument, argument = argument });
        }
    }
}
