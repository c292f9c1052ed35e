// Stand-in for the Unity engine (UnityEngine): transforms with parent/child hierarchy and world/local math.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity transforms: each keeps local position, rotation and scale plus a parent link,
    /// world values are composed up the parent chain, and reparenting moves the object between a
    /// parent's children and the engine's root list. Space has only Self here, while Unity also has
    /// World.
    /// </summary>
    public enum Space { Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] internal Vector3 lp = Vector3.zero;
        [NonSerialized] internal Quaternion lr = Quaternion.identity;
        [NonSerialized] internal Vector3 ls = Vector3.one;

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }
        public Vector3 localEulerAngles { get { return lr.eulerAngles; } set { lr = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return parentT == null ? lp : parentT.TransformPoint(lp); }
            set { lp = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentT == null ? lr : parentT.rotation * lr; }
            set { lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// lossyScale multiplies scales component by component and ignores parent rotation, unlike
        /// Unity, which derives it from the full world matrix.
        /// </summary>
        public Vector3 lossyScale { get { return parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lp + lr * Vector3.Scale(ls, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(lr) * (v - lp), ls);
        }

        static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentT != null)
                    t = t.parentT;
                return t;
            }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == parentT)
                return;
            for (Transform t = p; t != null; t = t.parentT)
                if (t == this)
                {
                    Debug.LogError("SetParent: " + name + " cannot be its own ancestor");
                    return;
                }
            Vector3 wp = position, wscale = lossyScale;
            Quaternion wr = rotation;
            if (parentT != null)
                parentT.children.Remove(this);
            else
                Engine.RemoveRoot(go);
            parentT = p;
            if (p != null)
                p.children.Add(this);
            else
                Engine.AddRoot(go);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                ls = p == null ? wscale : Divide(wscale, p.lossyScale);
            }
            Engine.Refresh(go);
        }

        public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self)
                lr = lr * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self)
                lr = lr * q;
            else
                rotation = q * rotation;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string path) { return Find(path); }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    /// <summary>
    /// RectTransform adds nothing here, unlike Unity's, which carries anchors, pivot and rect size.
    /// </summary>
    public class RectTransform : Transform { }
}
