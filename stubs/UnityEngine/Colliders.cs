// Stand-in for the game engine (headless): colliders, the character controller and the (kinematic) rigidbody.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4, CollidedSides = 1, CollidedAbove = 2, CollidedBelow = 4 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    public class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;
        // Cached world shape (see Physics.Refresh) and the slot of the collider in the physics list.
        internal PhysShape shape;
        internal bool shapeValid;
        internal int shapeEpoch = -1, slot = -1;
        internal Rigidbody cBody;
        internal int cBodyVersion = -1;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public Bounds bounds
        {
            get
            {
                PhysShape s;
                if (!Physics.LiveShape(this, out s)) return new Bounds(transform.position, Vector3.zero);
                Bounds b = new Bounds(Vector3.zero, Vector3.zero);
                b.SetMinMax(s.Min, s.Max);
                return b;
            }
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            PhysShape s;
            if (!Physics.LiveShape(this, out s)) return position;
            return PhysMath.ClosestPoint(ref s, position);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (IsDestroyed || !m_Enabled || !gameObject.activeInHierarchy) return false;
            PhysShape s;
            if (!Physics.LiveShape(this, out s)) return false;
            Vector3 d = ray.direction;
            if (d.sqrMagnitude < 1e-12f) return false;
            d = d.normalized;
            float t; Vector3 n, p;
            if (!PhysMath.Cast(ref s, ray.origin, d, 0f, maxDistance, out t, out n, out p)) return false;
            hitInfo = new RaycastHit(this, p, n, t);
            return true;
        }

        internal void Invalidate() { Physics.ShapeChanged(this); }

        // Builds the world shape of this collider for a transform pose; false when it has no shape.
        internal virtual bool BuildShape(Vector3 pos, Quaternion rot, Vector3 scale, out PhysShape s) { s = default(PhysShape); return false; }

        protected internal override Object CloneObject()
        {
            Collider c = (Collider)base.CloneObject();
            c.shapeEpoch = -1; c.slot = -1; c.shapeValid = false; c.cBody = null; c.cBodyVersion = -1;
            return c;
        }

        internal override void OnDestroyedInternal() { base.OnDestroyedInternal(); Physics.ForgetCollider(this); }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero, m_Size = Vector3.one;
        public Vector3 center { get { return m_Center; } set { m_Center = value; Invalidate(); } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; Invalidate(); } }
        internal override bool BuildShape(Vector3 pos, Quaternion rot, Vector3 scale, out PhysShape s)
        {
            s = PhysShape.Box(pos, rot, scale, m_Center, m_Size);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// There is no public center or radius here, so every sphere has center zero and radius 0.5
        /// times the largest absolute scale. Unity exposes both as settable properties.
        /// </summary>
        Vector3 m_Center = Vector3.zero;
        float m_Radius = .5f;
        internal override bool BuildShape(Vector3 pos, Quaternion rot, Vector3 scale, out PhysShape s)
        {
            Vector3 c = pos + rot * Vector3.Scale(m_Center, scale);
            float k = Math.Max(Math.Abs(scale.x), Math.Max(Math.Abs(scale.y), Math.Abs(scale.z)));
            s = PhysShape.Capsule(c, c, Math.Abs(m_Radius) * k);
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = .5f, m_Height = 2f;
        int m_Direction = 1;
        public Vector3 center { get { return m_Center; } set { m_Center = value; Invalidate(); } }
        public float radius { get { return m_Radius; } set { m_Radius = value; Invalidate(); } }
        public float height { get { return m_Height; } set { m_Height = value; Invalidate(); } }
        public int direction { get { return m_Direction; } set { m_Direction = value; Invalidate(); } }
        internal override bool BuildShape(Vector3 pos, Quaternion rot, Vector3 scale, out PhysShape s)
        {
            Vector3 c = pos + rot * Vector3.Scale(m_Center, scale);
            float sx = Math.Abs(scale.x), sy = Math.Abs(scale.y), sz = Math.Abs(scale.z);
            float along, across; Vector3 axis;
            if (m_Direction == 0) { along = sx; across = Math.Max(sy, sz); axis = Vector3.right; }
            else if (m_Direction == 2) { along = sz; across = Math.Max(sx, sy); axis = Vector3.forward; }
            else { along = sy; across = Math.Max(sx, sz); axis = Vector3.up; }
            float r = Math.Abs(m_Radius) * across;
            float half = Math.Max(Math.Abs(m_Height) * along * .5f - r, 0f);
            Vector3 a = rot * axis * half;
            s = PhysShape.Capsule(c - a, c + a, r);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; Invalidate(); } }
        public bool convex { get; set; }
        internal override bool BuildShape(Vector3 pos, Quaternion rot, Vector3 scale, out PhysShape s)
        {
            if ((object)m_Mesh == null || m_Mesh.IsDestroyed) { s = default(PhysShape); return false; }
            // The mesh collides as its bounds box, and its triangles and the convex flag are
            // ignored. Unity collides against the actual mesh or its convex hull.
            Bounds b = m_Mesh.bounds;
            s = PhysShape.Box(pos, rot, scale, b.center, b.size);
            return true;
        }
    }

    public class CharacterController : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Height = 2f, m_Radius = .5f, m_Skin = .08f, m_Step = .3f;
        /// <summary>
        /// This property is read-only in this stub, whereas Unity's CharacterController.center can
        /// be set.
        /// </summary>
        public Vector3 center { get { return m_Center; } }
        public float height { get { return m_Height; } set { m_Height = value; Invalidate(); } }
        public float radius { get { return m_Radius; } set { m_Radius = value; Invalidate(); } }
        public float skinWidth { get { return m_Skin; } set { m_Skin = value; } }
        public float stepOffset { get { return m_Step; } set { m_Step = value; } }
        public bool isGrounded { get; internal set; }
        public CollisionFlags collisionFlags { get; internal set; }
        public Vector3 velocity { get; internal set; }

        public CollisionFlags Move(Vector3 motion) { return Physics.MoveController(this, motion); }

        // Upright capsule (world up), as the engine's controller is; radius scaled by the larger horizontal scale.
        internal void Capsule(Vector3 pos, Quaternion rot, Vector3 scale, out Vector3 center, out float halfSegment, out float r)
        {
            center = pos + rot * Vector3.Scale(m_Center, scale);
            r = Math.Abs(m_Radius) * Math.Max(Math.Abs(scale.x), Math.Abs(scale.z));
            float half = Math.Abs(m_Height) * Math.Abs(scale.y) * .5f;
            halfSegment = Math.Max(half - r, 0f);
        }

        internal override bool BuildShape(Vector3 pos, Quaternion rot, Vector3 scale, out PhysShape s)
        {
            Vector3 c; float h, r;
            Capsule(pos, rot, scale, out c, out h, out r);
            s = PhysShape.Capsule(c - Vector3.up * h, c + Vector3.up * h, r);
            return true;
        }
    }

    public class ControllerColliderHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal, m_MoveDirection;
        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Vector3 moveDirection { get { return m_MoveDirection; } }
    }

    public class Rigidbody : Component
    {
        internal bool hasPendingPosition, hasPendingRotation, queued;
        internal Vector3 pendingPosition;
        internal Quaternion pendingRotation;
        bool m_Kinematic;
        public bool isKinematic { get { return m_Kinematic; } set { m_Kinematic = value; } }
        public bool useGravity { get; set; } = true;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 position
        {
            get { return transform.position; }
            set { hasPendingPosition = false; transform.position = value; Physics.TransformsChanged(); }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { hasPendingRotation = false; transform.rotation = value; Physics.TransformsChanged(); }
        }

        public void MovePosition(Vector3 position) { pendingPosition = position; hasPendingPosition = true; Physics.QueueBody(this); }
        public void MoveRotation(Quaternion rot) { pendingRotation = rot; hasPendingRotation = true; Physics.QueueBody(this); }

        protected internal override Object CloneObject()
        {
            Rigidbody r = (Rigidbody)base.CloneObject();
            r.hasPendingPosition = r.hasPendingRotation = r.queued = false;
            return r;
        }
    }
}
