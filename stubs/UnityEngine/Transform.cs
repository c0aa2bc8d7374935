// Stand-in for UnityEngine's Transform and RectTransform: the hierarchy (parent, children in sibling
// order, Find by path) and local/world position, rotation and scale. Find on an object made from a
// layout gives a blank child when there is none (rule 3).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a tree of transforms: each holds its parent and an ordered child list, and parentless
    /// ones sit in the host's scene roots. World position, rotation and scale are not stored; each
    /// read walks up the parents.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;

        internal Transform() { }

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        // The list this transform is ordered in: its parent's children, or the scene roots.
        internal List<Transform> Siblings() => parentT != null ? parentT.children : EngineHost.roots.Contains(this) ? EngineHost.roots : null;

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p != null && p.destroyed) p = null;
            if (ReferenceEquals(p, parentT)) return;
            for (Transform a = p; a != null; a = a.parentT)
                if (ReferenceEquals(a, this)) { Debug.LogError("Cannot make '" + name + "' a child of itself or of its own child."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool wasActive = go.activeInHierarchy;
            Siblings()?.Remove(this);
            parentT = p;
            if (p != null) p.children.Add(this);
            else if (!go.limbo) EngineHost.roots.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                ls = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (wasActive != go.activeInHierarchy) go.SyncTree();
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Transform Find(string n) => Find(n, true);

        // A child by name, or a path of names; inactive children count.
        internal Transform Find(string path, bool makeBlank)
        {
            Transform cur = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = cur.children.Find(c => c.go.name == part);
                if (next == null)
                {
                    // Under a blank object, a missing path part becomes a new blank child of that
                    // name, and the walk goes on; Unity's Find returns null for any missing child.
                    if (!makeBlank || !cur.go.blank) return null;
                    next = new GameObject(part, cur, true, typeof(Transform)).tr;
                }
                cur = next;
            }
            return cur;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentT)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public int GetSiblingIndex() => Siblings()?.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = Siblings();
            if (list == null) return;
            list.Remove(this);
            list.Insert(index < 0 ? 0 : index > list.Count ? list.Count : index, this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT != null ? parentT.TransformPoint(lp) : lp;
            set => lp = parentT != null ? parentT.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentT != null ? parentT.rotation * lr : lr;
            set => lr = parentT != null ? Quaternion.Inverse(parentT.rotation) * value : value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT != null ? Vector3.Scale(parentT.lossyScale, ls) : ls;

        // local -> world: scale, rotate, move, then the same for each parent.
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lr * Vector3.Scale(ls, p) + lp;
            return parentT != null ? parentT.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(lr) * (p - lp);
            return new Vector3(Div(v.x, ls.x), Div(v.y, ls.y), Div(v.z, ls.z));
        }
    }

    /// <summary>
    /// Adds nothing to Transform in this stub, unlike Unity's RectTransform, which has anchors,
    /// pivot, sizeDelta and rect.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform() { }
    }
}
