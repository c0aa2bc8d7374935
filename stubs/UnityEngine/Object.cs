// Stand-in for UnityEngine.Object: names, instance ids, Destroy at the end of the frame, Instantiate
// (clones a hierarchy with its components' fields, references inside the clone pointing into the clone),
// DontDestroyOnLoad, FindObjectOfType, and a destroyed object comparing equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int id = ++lastId;
        internal bool destroyed;
        string objName = "";

        public string name
        {
            get => this is Component c && c.go != null ? c.go.name : objName;
            set { if (this is Component c && c.go != null) c.go.name = value; else objName = value ?? ""; }
        }

        public int GetInstanceID() => id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => (object)o == null || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => id;

        // Destroyed at the end of the frame, or at the end of the first frame t seconds of game time later.
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            EngineHost.pendingDestroys.Add((obj, Time.now + t));
        }

        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject g) g.DestroyTree();
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (obj is Component c) c.DestroyComponent();
            else obj.destroyed = true;
        }

        // Kept across scene loads with its whole hierarchy (the root it belongs to).
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.go;
            if (g != null) g.tr.root.go.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType(typeof(T)) as T;

        // The first such object among the active objects of the loaded scenes.
        public static Object FindObjectOfType(Type type)
        {
            foreach (Transform root in EngineHost.roots.ToArray())
            {
                Component c = root.go.GetComponentInChildren(type, false);
                if (c != null) return c;
            }
            return null;
        }

        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                var copy = (Object)original.MemberwiseClone();
                copy.id = ++lastId;
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject g = CloneTree(src, null, map);
            g.name = src.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            Transform t = g.tr, st = src.tr;
            t.lp = st.lp; t.lr = st.lr; t.ls = st.ls;
            g.limbo = false;
            if (parent == null) EngineHost.roots.Add(t);
            else { t.parentT = parent; parent.children.Add(t); }
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent == null || worldStays) { t.position = st.position; t.rotation = st.rotation; }
            if (g.blank) Layout.FillTree(g);
            g.SyncTree();
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, parent, src.blank, src.tr.GetType());
            g.self = src.self; g.layer = src.layer; g.tag = src.tag;
            map[src] = g;
            map[src.tr] = g.tr;
            g.tr.lp = src.tr.lp; g.tr.lr = src.tr.lr; g.tr.ls = src.tr.ls;
            foreach (Component c in src.comps)
                if (!(c is Transform)) map[c] = g.AddInternal(c.GetType());
            foreach (Transform child in src.tr.children) CloneTree(child.go, g.tr, map);
            return g;
        }

        static readonly Type[] coreTypes = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

        // Copies what the engine would serialize, and the stand-ins' private state: values, strings,
        // object references (remapped into the clone), arrays and lists (new ones, elements remapped),
        // [Serializable] data (a shallow copy). Delegates and other objects stay as the clone made them.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).on = b.on;
            // Unlike Unity, private fields without [SerializeField] are copied too, where the
            // engine leaves them at their initial values in the clone. [Serializable] data is
            // copied shallowly, so arrays or lists inside it stay shared with the original, where
            // the engine gives the clone its own.
            for (Type t = from.GetType(); Array.IndexOf(coreTypes, t) < 0; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    object v = f.GetValue(from);
                    Type ft = f.FieldType;
                    if (v == null || ft.IsValueType || v is string) f.SetValue(to, v);
                    else if (v is Object o) f.SetValue(to, map.TryGetValue(o, out Object m) ? m : o);
                    else if (v is Array a)
                    {
                        var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                        f.SetValue(to, copy);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        var copy = (IList)Activator.CreateInstance(ft);
                        foreach (object e in (IList)v) copy.Add(Remap(e, map));
                        f.SetValue(to, copy);
                    }
                    else if (!(v is Delegate) && !(v is IEnumerable) && v.GetType().IsDefined(typeof(SerializableAttribute), false))
                        f.SetValue(to, typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null));
                }
        }

        static object Remap(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out Object m) ? m : v;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}
