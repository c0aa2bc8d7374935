// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour: the life cycle (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy: methods found by name, private ones too),
// coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        /// <summary>
        /// A component that DestroyComponent has removed keeps its go, so gameObject, transform and
        /// the lookups below still reach its old object in this stub, unlike Unity, which throws a
        /// MissingReferenceException when a destroyed component is used this way.
        /// </summary>
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public Component GetComponent(string type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public Component[] GetComponents(Type type) => go.GetComponents(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => go.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => go.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
        public Component GetComponentInParent(Type type) => go.GetComponentInParent(type);

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);

        internal virtual void DestroyComponent()
        {
            destroyed = true;
            go.comps.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                (this as MonoBehaviour)?.Sync();
            }
        }

        public bool isActiveAndEnabled => on && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        // Awake on the first activation, then OnEnable/OnDisable as the object and the script turn
        // on and off; the coroutines stop when the object goes inactive.
        internal void Sync()
        {
            if (destroyed) return;
            bool active = go.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                Message("Awake");
                if (destroyed) return;
                active = go.activeInHierarchy;
            }
            bool on = active && enabled;
            if (on && !onEnabled) { onEnabled = true; Message("OnEnable"); }
            else if (!on && onEnabled) { onEnabled = false; Message("OnDisable"); }
            if (!active) StopAllCoroutines();
        }

        internal object Message(string method)
        {
            MethodInfo m = Messages.Find(GetType(), method, 0);
            return m != null ? Messages.Call(this, m) : null;
        }

        internal override void DestroyComponent()
        {
            if (onEnabled) { onEnabled = false; Message("OnDisable"); }
            if (awoken) Message("OnDestroy");
            StopAllCoroutines();
            CancelInvoke();
            base.DestroyComponent();
        }

        public static void print(object message) => Debug.Log(message);

        // Runs the routine at once up to its first yield, then each frame as its yields allow.
        public Coroutine StartCoroutine(IEnumerator routine) => Start(routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value != null ? 1 : 0) ?? Messages.Find(GetType(), methodName, value != null ? 0 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object routine = Messages.Call(this, m, m.GetParameters().Length == 1 ? new[] { value } : new object[0]);
            return routine is IEnumerator e ? Start(e, methodName) : null;
        }

        Coroutine Start(IEnumerator routine, string method)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (destroyed || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, method);
            EngineHost.coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(IEnumerator routine) => Stop(c => c.routine == routine);
        public void StopCoroutine(Coroutine routine) => Stop(c => c == routine);
        public void StopCoroutine(string methodName) => Stop(c => c.method == methodName);
        public void StopAllCoroutines() => Stop(c => true);

        void Stop(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in EngineHost.coroutines)
                if (c.owner == (object)this && which(c)) c.done = true;
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineHost.invokes.Add(new Invocation { owner = this, method = methodName, at = Time.now + time, rate = repeatRate, frame = Time.stamp });

        public void CancelInvoke() => CancelInvoke(null);

        public void CancelInvoke(string methodName)
        {
            foreach (Invocation i in Invokes(methodName)) i.done = true;
        }

        public bool IsInvoking() => IsInvoking(null);
        public bool IsInvoking(string methodName) => Invokes(methodName).Any();

        IEnumerable<Invocation> Invokes(string method) =>
            EngineHost.invokes.Where(i => !i.done && i.owner == (object)this && (method == null || i.method == method));
    }

    internal sealed class Invocation
    {
        internal MonoBehaviour owner;
        internal string method;
        internal double at;
        internal float rate;
        internal int frame;
        internal bool done;
    }

    // Finds a script's methods by name, as the engine does for its messages.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            if (cache.TryGetValue((type, name, argc), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && !x.ContainsGenericParameters && x.GetParameters().Length == argc);
            return cache[(type, name, argc)] = m;
        }

        // An exception in a script is logged and the engine goes on.
        internal static object Call(object target, MethodInfo m, params object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        // SendMessage: a method taking the value, else one taking nothing (or, with no value, null).
        internal static bool Deliver(MonoBehaviour mb, string name, object value, bool hasValue)
        {
            Type t = mb.GetType();
            MethodInfo m = Find(t, name, hasValue ? 1 : 0) ?? Find(t, name, hasValue ? 0 : 1);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            object arg = ps.Length == 1 && value == null && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : value;
            Call(mb, m, ps.Length == 1 ? new[] { arg } : new object[0]);
            return true;
        }
    }
}
