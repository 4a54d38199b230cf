// Stand-in for the game engine (headless): Transform (hierarchy, local and world pose, directions, matrices).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        Vector3 lp;
        Quaternion lr = Quaternion.identity;
        Vector3 ls = Vector3.one;
        Transform m_parent;
        List<Transform> children = new List<Transform>();
        bool hasEulerHint;
        Vector3 eulerHint;

        internal Transform ParentInternal { get { return m_parent; } set { m_parent = value; } }
        internal List<Transform> ChildList { get { return children; } }

        internal override void ResetForClone(GameObject go)
        {
            base.ResetForClone(go);
            m_parent = null;
            children = new List<Transform>();
        }

        // ---- hierarchy ----

        public Transform parent
        {
            // The parent can only be read in this stub, whereas Unity's parent property also has a
            // setter that acts like SetParent with the world pose kept.
            get { return m_parent; }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            // A bad index throws ArgumentOutOfRangeException in this stub, whereas Unity throws
            // UnityException with this same message.
            if (index < 0 || index >= children.Count) throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            return children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            if (n.IndexOf('/') >= 0)
            {
                Transform t = this;
                foreach (string part in n.Split('/'))
                {
                    if (part.Length == 0) continue;
                    t = t.FindDirect(part);
                    if (t == null) return null;
                }
                return t;
            }
            return FindDirect(n);
        }

        Transform FindDirect(string n)
        {
            foreach (Transform c in children) if (!c.IsDestroyed && c.name == n) return c;
            return null;
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public int GetSiblingIndex()
        {
            if (m_parent != null) return m_parent.children.IndexOf(this);
            int i = 0;
            foreach (GameObject g in Engine.GameObjects)
            {
                if (g.IsDestroyed || g.transform.m_parent != null) continue;
                if (ReferenceEquals(g.transform, this)) return i;
                i++;
            }
            return 0;
        }

        public bool IsChildOf(Transform parent)
        {
            if ((object)parent == null) return false;
            for (Transform t = this; t != null; t = t.m_parent) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            SetParentInternal(parent, worldPositionStays, true);
        }

        internal void SetParentInternal(Transform p, bool worldPositionStays, bool refresh)
        {
            if ((object)p != null && p.IsDestroyed) p = null;
            if (ReferenceEquals(p, m_parent)) return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("SetParent: cannot make " + name + " a child of its own descendant.");
                return;
            }
            GameObject go = gameObject;
            bool wasActive = go != null && go.activeInHierarchy;
            Vector3 wp = default(Vector3), wsc = default(Vector3);
            Quaternion wr = default(Quaternion);
            if (worldPositionStays) { wp = position; wr = rotation; wsc = lossyScale; }
            if (m_parent != null) m_parent.children.Remove(this);
            m_parent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays) SetLocalPoseInternal(wp, wr, wsc);
            if (refresh && go != null && !go.IsAsset && go.activeInHierarchy != wasActive) go.RefreshTree();
        }

        // Sets the local pose so that the world pose is (pos, rot) with lossy scale close to scale.
        internal void SetLocalPoseInternal(Vector3 pos, Quaternion rot, Vector3 scale)
        {
            position = pos;
            rotation = rot;
            if (m_parent == null) localScale = scale;
            else
            {
                Vector3 ps = m_parent.lossyScale;
                localScale = new Vector3(SafeDiv(scale.x, ps.x), SafeDiv(scale.y, ps.y), SafeDiv(scale.z, ps.z));
            }
        }

        static float SafeDiv(float a, float b) { return b == 0f ? 0f : a / b; }

        // ---- local pose ----

        public Vector3 localPosition { get { return lp; } set { lp = value; } }

        public Quaternion localRotation
        {
            get { return lr; }
            set { lr = value; hasEulerHint = false; }
        }

        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 localEulerAngles
        {
            get { return hasEulerHint ? eulerHint : EulerOf(lr); }
            set
            {
                lr = Quaternion.Euler(value);
                eulerHint = new Vector3(Wrap360(value.x), Wrap360(value.y), Wrap360(value.z));
                hasEulerHint = true;
            }
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            lp = localPosition;
            this.localRotation = localRotation;
        }

        // ---- world pose ----

        public Vector3 position
        {
            get
            {
                Vector3 p = lp;
                for (Transform t = m_parent; t != null; t = t.m_parent) p = t.lr * Vector3.Scale(t.ls, p) + t.lp;
                return p;
            }
            set { lp = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get
            {
                Quaternion r = lr;
                for (Transform t = m_parent; t != null; t = t.m_parent) r = t.lr * r;
                return r;
            }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            // Read-only in this stub, unlike Unity, where assigning eulerAngles sets the world
            // rotation.
            get { return EulerOf(rotation); }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (m_parent == null) return ls;
                Quaternion r = rotation;
                return new Vector3(
                    Vector3.Dot(r * Vector3.right, TransformVector(Vector3.right)),
                    Vector3.Dot(r * Vector3.up, TransformVector(Vector3.up)),
                    Vector3.Dot(r * Vector3.forward, TransformVector(Vector3.forward)));
            }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        /// <summary>
        /// Only forward can be assigned in this stub, whereas Unity also lets right and up be
        /// assigned to turn the transform.
        /// </summary>
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(xAngle, yAngle, zAngle, Space.Self); }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Quaternion e = Quaternion.Euler(xAngle, yAngle, zAngle);
            if (relativeTo == Space.Self) localRotation = lr * e;
            else rotation = e * rotation;
        }

        // ---- conversions ----

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = position;
            for (Transform t = this; t != null; t = t.m_parent) p = t.lr * Vector3.Scale(t.ls, p) + t.lp;
            return p;
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            return InvScale(Quaternion.Inverse(lr) * (p - lp), ls);
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = vector;
            for (Transform t = this; t != null; t = t.m_parent) v = t.lr * Vector3.Scale(t.ls, v);
            return v;
        }

        static Vector3 InvScale(Vector3 v, Vector3 s)
        {
            return new Vector3(SafeDiv(v.x, s.x), SafeDiv(v.y, s.y), SafeDiv(v.z, s.z));
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 m = TRS(lp, lr, ls);
                for (Transform t = m_parent; t != null; t = t.m_parent) m = TRS(t.lp, t.lr, t.ls) * m;
                return m;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 m = InverseTRS(lp, lr, ls);
                for (Transform t = m_parent; t != null; t = t.m_parent) m = m * InverseTRS(t.lp, t.lr, t.ls);
                return m;
            }
        }

        // ---- private maths helpers ----

        static Matrix4x4 TRS(Vector3 p, Quaternion q, Vector3 s)
        {
            return Columns(q * new Vector3(s.x, 0, 0), q * new Vector3(0, s.y, 0), q * new Vector3(0, 0, s.z), p);
        }

        // (T R S)^-1 = S^-1 R^-1 T^-1
        static Matrix4x4 InverseTRS(Vector3 p, Quaternion q, Vector3 s)
        {
            Quaternion qi = Quaternion.Inverse(q);
            Vector3 ix = new Vector3(SafeDiv(1f, s.x), SafeDiv(1f, s.y), SafeDiv(1f, s.z));
            // Rows of S^-1 R^-1: columns of R^-1 scaled per row.
            Vector3 c0 = Vector3.Scale(ix, qi * Vector3.right), c1 = Vector3.Scale(ix, qi * Vector3.up), c2 = Vector3.Scale(ix, qi * Vector3.forward);
            return Columns(c0, c1, c2, Vector3.Scale(ix, qi * -p));
        }

        // An affine matrix from its three axis columns and its translation.
        static Matrix4x4 Columns(Vector3 c0, Vector3 c1, Vector3 c2, Vector3 t) =>
            new Matrix4x4(new Vector4(c0.x, c0.y, c0.z, 0f), new Vector4(c1.x, c1.y, c1.z, 0f), new Vector4(c2.x, c2.y, c2.z, 0f), new Vector4(t.x, t.y, t.z, 1f));

        static float Wrap360(float a)
        {
            a %= 360f;
            if (a < 0f) a += 360f;
            if (a >= 360f) a -= 360f;
            return a;
        }

        // Euler angles (degrees, 0..360) of a rotation, for the engine's Z, X, Y order.
        internal static Vector3 EulerOf(Quaternion q)
        {
            Vector3 r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward;
            double cx = Math.Sqrt((double)f.x * f.x + (double)f.z * f.z);
            double x = Math.Atan2(-f.y, cx), y, z;
            if (cx > 3e-4)
            {
                y = Math.Atan2(f.x, f.z);
                z = Math.Atan2(r.y, u.y);
            }
            else
            {
                y = Math.Atan2(-r.z, r.x);
                z = 0;
            }
            const double k = 180.0 / Math.PI;
            return new Vector3(Wrap360((float)(x * k)), Wrap360((float)(y * k)), Wrap360((float)(z * k)));
        }
    }
}
