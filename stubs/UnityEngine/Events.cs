// Stand-in for the Unity engine (written for this project's host, not the real engine):
// UnityEvent with persistent calls, and the EventSystems types used for clicks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>
    /// Persistent calls (a target object, a method name and an optional argument, as an editor would
    /// save them) run first, by reflection; then the listeners added from code.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        sealed class PersistentCall { public Object target; public string method; public object argument; }
        List<PersistentCall> persistent = new List<PersistentCall>();

        public int GetPersistentEventCount() => persistent.Count;
        public string GetPersistentMethodName(int index) => persistent[index].method;
        /// <summary>The stand-in's way to add a saved call; argument null means the method takes none.</summary>
        public void AddPersistentCall(Object target, string methodName, object argument) =>
            persistent.Add(new PersistentCall { target = target, method = methodName, argument = argument });

        /// <summary>A method taking the saved argument, or the event's own, or nothing.</summary>
        protected void InvokePersistent(object eventArgument, bool hasEventArgument)
        {
            foreach (var call in persistent.ToArray())
            {
                if (call.target == null) continue;
                var arg = call.argument ?? (hasEventArgument ? eventArgument : null);
                int count = arg != null || hasEventArgument ? 1 : 0;
                MethodInfo method = null;
                for (var t = call.target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == call.method && m.GetParameters().Length == count)
                        ?? t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == call.method && m.GetParameters().Length == 0);
                if (method == null) { Debug.LogWarning($"No method {call.method} on {call.target.GetType().Name}"); continue; }
                var parameters = method.GetParameters();
                object[] args = null;
                if (parameters.Length == 1)
                {
                    var type = parameters[0].ParameterType;
                    args = new[] { arg == null || type.IsInstanceOfType(arg) ? arg : Convert.ChangeType(arg, type) };
                }
                try { method.Invoke(call.target, args); }
                catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            }
        }

        /// <summary>Instantiate's copy: the persistent calls, with targets inside the copy remapped.</summary>
        internal UnityEventBase CopyFor(Dictionary<Object, Object> map)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true);
            foreach (var call in persistent)
                copy.persistent.Add(new PersistentCall
                {
                    target = call.target is object && map.TryGetValue(call.target, out var t) ? t : call.target,
                    method = call.method,
                    argument = call.argument,
                });
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            InvokePersistent(null, false);
            foreach (var call in listeners.ToArray()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0, true);
            foreach (var call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour { }

    public enum EventTriggerType
    {
        PointerClick,
    }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData { }

    /// <summary>Callbacks per event type; the click dispatch runs the PointerClick entries.</summary>
    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers { get; set; } = new List<Entry>();
    }
}
