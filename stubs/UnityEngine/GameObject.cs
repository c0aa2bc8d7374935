// Stand-in for UnityEngine.GameObject: active flags, layer and tag, components, Find by path,
// SendMessage; objects made from a layout answer GetComponent with blank stand-in components (rule 4).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal Transform tr;
        internal readonly List<Component> comps = new List<Component>();
        // self: activeSelf; limbo: a root kept out of the scene (a prefab, or a hierarchy being built);
        // dying: being destroyed; blank: made from a layout, a prefab or the placeholder rules; keep: DontDestroyOnLoad.
        internal bool self = true, limbo, dying, blank, keep;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tr = new Transform { go = this };
            comps.Add(tr);
            EngineHost.roots.Add(tr);
            foreach (Type t in components) AddComponent(t);
        }

        // A part of a hierarchy being built: a child of parent, else a root in limbo until placed.
        internal GameObject(string name, Transform parent, bool blank, Type transformType)
        {
            this.name = name;
            this.blank = blank;
            tr = transformType == typeof(RectTransform) ? new RectTransform() : new Transform();
            tr.go = this;
            comps.Add(tr);
            if (parent == null) limbo = true;
            else { tr.parentT = parent; parent.children.Add(tr); layer = parent.go.layer; }
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeSelf => self;

        public bool activeInHierarchy
        {
            get
            {
                for (GameObject g = this; ; g = g.tr.parentT.go)
                {
                    if (!g.self || g.dying || g.destroyed) return false;
                    if (g.tr.parentT == null) return !g.limbo;
                }
            }
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (self == value || destroyed) return;
            self = value;
            SyncTree();
        }

        // Brings every behaviour (and animator) below up to date with its object's state (Awake, OnEnable, OnDisable).
        internal void SyncTree()
        {
            foreach (Component c in comps.ToArray())
                if (c is MonoBehaviour mb) mb.Sync(); else (c as Animator)?.Sync();
            foreach (Transform child in tr.children.ToArray()) child.go.SyncTree();
        }

        // This object and everything below it, parents first.
        internal List<GameObject> All()
        {
            var list = new List<GameObject> { this };
            for (int i = 0; i < list.Count; i++) list.AddRange(list[i].tr.children.Select(t => t.go));
            return list;
        }

        // The objects below (this one included) that count as active for a search.
        IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            var todo = new Stack<GameObject>();
            todo.Push(this);
            while (todo.Count > 0)
            {
                GameObject g = todo.Pop();
                yield return g;
                for (int i = g.tr.children.Count - 1; i >= 0; i--)
                    if (includeInactive || g.tr.children[i].go.self) todo.Push(g.tr.children[i].go);
            }
        }

        internal void DestroyTree()
        {
            if (destroyed || dying) return;
            dying = true;
            SyncTree();
            List<GameObject> all = All();
            foreach (GameObject g in all)
                foreach (Component c in g.comps.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed)
                    {
                        mb.CancelInvoke();
                        if (mb.awoken) mb.Message("OnDestroy");
                    }
            tr.Siblings()?.Remove(tr);
            foreach (GameObject g in all) g.MarkDestroyed();
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (Component c in comps) c.destroyed = true;
        }

        // Finds an active object by name, or by a path of names ("/" first: from a root).
        public static GameObject Find(string name)
        {
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            string rest = string.Join("/", parts.Skip(1));
            foreach (Transform root in EngineHost.roots.ToArray())
            {
                GameObject found = FindIn(root, parts[0], rest, name.StartsWith("/"));
                if (found != null) return found;
            }
            return null;
        }

        static GameObject FindIn(Transform t, string first, string rest, bool rootOnly)
        {
            if (!t.go.self) return null;
            if (t.go.name == first)
            {
                Transform found = rest.Length == 0 ? t : t.Find(rest, false);
                if (found != null && found.go.activeInHierarchy) return found.go;
            }
            if (rootOnly) return null;
            foreach (Transform child in t.children)
            {
                GameObject g = FindIn(child, first, rest, false);
                if (g != null) return g;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component c = AddInternal(componentType);
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        // Adds without running Awake (the caller brings the object up to date).
        internal Component AddInternal(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(tr)) ReplaceTransform(type);
                return tr;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            comps.Add(c);
            if (c is MonoBehaviour mb) EngineHost.behaviours.Add(mb);
            return c;
        }

        // A RectTransform added to an object takes the place of its Transform.
        void ReplaceTransform(Type type)
        {
            Transform old = tr, t = (Transform)Activator.CreateInstance(type, true);
            t.go = this; t.parentT = old.parentT; t.lp = old.lp; t.lr = old.lr; t.ls = old.ls;
            t.children.AddRange(old.children);
            foreach (Transform child in t.children) child.parentT = t;
            List<Transform> siblings = old.Siblings();
            if (siblings != null) siblings[siblings.IndexOf(old)] = t;
            comps[comps.IndexOf(old)] = t;
            tr = t;
            old.destroyed = true;
        }

        public T GetComponent<T>() => GetComponent(typeof(T)) is T c ? c : default;

        public Component GetComponent(Type type)
        {
            foreach (Component c in comps)
                if (type.IsInstanceOfType(c)) return c;
            return blank && !destroyed && Layout.IsStandIn(type) ? Layout.AddBlank(this, type) : null;
        }

        public Component GetComponent(string type) => comps.FirstOrDefault(c => c.GetType().Name == type || c.GetType().FullName == type);

        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => comps.Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.comps).OfType<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.comps).FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.comps).OfType<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.comps).Where(type.IsInstanceOfType).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent(typeof(T)) is T c ? c : default;

        public Component GetComponentInParent(Type type)
        {
            for (Transform t = tr; t != null; t = t.parentT)
                if (t.go.activeInHierarchy)
                    foreach (Component c in t.go.comps)
                        if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public void SendMessage(string methodName) => Send(methodName, null, false, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => Send(methodName, value, true, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => Send(methodName, null, false, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Send(methodName, value, true, options);

        // Calls the method of that name (public or not) on every script of an active object.
        void Send(string method, object value, bool hasValue, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (Component c in comps.ToArray())
                    if (c is MonoBehaviour mb && !mb.destroyed) received |= Messages.Deliver(mb, method, value, hasValue);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }
    }
}
