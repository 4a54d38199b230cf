// Stand-in for the game engine (headless): GameObject (components, activation, Find, primitives).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        Transform m_transform;
        bool m_activeSelf = true;
        internal bool IsAsset;

        [ThreadStatic] internal static GameObject Constructing;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.RegisterGameObject(this);
            m_transform = (Transform)CreateComponent(typeof(Transform));
        }

        GameObject(bool asset, string name)
        {
            this.name = name;
            IsAsset = asset;
        }

        internal static GameObject CreateAsset(string name)
        {
            var go = new GameObject(true, name);
            go.m_transform = (Transform)go.CreateComponent(typeof(Transform));
            return go;
        }

        // A copy shell for Instantiate: same name, layer, tag and active flag, no components yet.
        internal static GameObject CreateBlank(GameObject original)
        {
            var go = new GameObject(false, original.name);
            go.layer = original.layer;
            go.tag = original.tag;
            go.m_activeSelf = original.m_activeSelf;
            go.hideFlags = original.hideFlags;
            return go;
        }

        internal void SetTransformInternal(Transform t) { m_transform = t; }

        public Transform transform { get { return m_transform; } }

        public int layer { get; set; }
        /// <summary>
        /// This stub accepts any string as a tag. Unity throws a UnityException when the tag is not
        /// defined in its tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (IsDestroyed) return false;
                for (GameObject g = this; ;)
                {
                    if (!g.m_activeSelf) return false;
                    Transform p = g.m_transform == null ? null : g.m_transform.ParentInternal;
                    if ((object)p == null) return true;
                    g = p.gameObject;
                    if ((object)g == null) return true;
                }
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            m_activeSelf = value;
            if (IsAsset || IsDestroyed) return;
            Transform p = m_transform == null ? null : m_transform.ParentInternal;
            if ((object)p != null && !p.gameObject.activeInHierarchy) return;
            RefreshTree();
        }

        internal void RefreshComponents()
        {
            if (components.Count == 0) return;
            Component[] snap = components.ToArray();
            foreach (Component c in snap)
                if (!c.IsDestroyed && ReferenceEquals(c.gameObject, this)) c.RefreshState();
        }

        internal void RefreshTree()
        {
            if (IsDestroyed) return;
            RefreshComponents();
            if (m_transform == null || m_transform.ChildList.Count == 0) return;
            Transform[] kids = m_transform.ChildList.ToArray();
            foreach (Transform k in kids)
                if (!k.IsDestroyed && k.gameObject.m_activeSelf) k.gameObject.RefreshTree();
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: cannot add a component of type " + (type == null ? "null" : type.Name));
                return null;
            }
            if (type == typeof(Transform)) return m_transform;
            Type single = DisallowMultipleBase(type);
            if (single != null)
                foreach (Component c in components)
                    if (!c.IsDestroyed && single.IsInstanceOfType(c))
                    {
                        Debug.LogWarning("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
                        return null;
                    }
            foreach (RequireComponent rc in (RequireComponent[])type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                AddRequired(rc.m_Type0);
                AddRequired(rc.m_Type1);
                AddRequired(rc.m_Type2);
            }
            Component comp = CreateComponent(type);
            if (!IsAsset && activeInHierarchy) comp.RefreshState();
            return comp;
        }

        void AddRequired(Type t)
        {
            if (t == null || !typeof(Component).IsAssignableFrom(t)) return;
            if (GetComponent(t) != null) return;
            if (t.IsAbstract)
            {
                // An abstract requirement (e.g. Collider) cannot be created; leave it to the caller.
                return;
            }
            AddComponent(t);
        }

        static readonly Dictionary<Type, Type> disallowCache = new Dictionary<Type, Type>();

        static Type DisallowMultipleBase(Type type)
        {
            lock (disallowCache)
            {
                if (disallowCache.TryGetValue(type, out Type r)) return r;
                r = null;
                for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
                    if (t.IsDefined(typeof(DisallowMultipleComponent), false)) r = t;
                disallowCache[type] = r;
                return r;
            }
        }

        Component CreateComponent(Type type)
        {
            GameObject saved = Constructing;
            Constructing = this;
            Component comp;
            try { comp = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { Constructing = saved; }
            comp.AttachInternal(this);
            components.Add(comp);
            if (!IsAsset) Engine.RegisterComponent(comp);
            return comp;
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.IsDestroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        internal Component GetComponentByName(string type)
        {
            foreach (Component c in components)
                if (!c.IsDestroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            List<Component> list = components;
            for (int i = 0; i < list.Count; i++) if (list[i] is T t && !list[i].IsDestroyed) return t;
            return default(T);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (Component c in components) if (c is T t && !c.IsDestroyed) r.Add(t);
            return r.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            return FindInChildren<T>(this, includeInactive);
        }

        static T FindInChildren<T>(GameObject g, bool includeInactive)
        {
            T own = g.GetComponent<T>();
            if (own != null) return own;
            if (g.m_transform == null) return default(T);
            foreach (Transform k in g.m_transform.ChildList)
            {
                if (k.IsDestroyed) continue;
                GameObject kg = k.gameObject;
                if (!includeInactive && !kg.m_activeSelf) continue;
                T r = FindInChildren<T>(kg, includeInactive);
                if (r != null) return r;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            if (includeInactive || activeInHierarchy) CollectInChildren(this, includeInactive, r);
            return r.ToArray();
        }

        static void CollectInChildren<T>(GameObject g, bool includeInactive, List<T> r)
        {
            foreach (Component c in g.components) if (c is T t && !c.IsDestroyed) r.Add(t);
            if (g.m_transform == null) return;
            foreach (Transform k in g.m_transform.ChildList)
            {
                if (k.IsDestroyed) continue;
                GameObject kg = k.gameObject;
                if (!includeInactive && !kg.m_activeSelf) continue;
                CollectInChildren(kg, includeInactive, r);
            }
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; (object)t != null; t = t.ParentInternal)
            {
                GameObject g = t.gameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                T r = g.GetComponent<T>();
                if (r != null) return r;
            }
            return default(T);
        }

        // ---- statics ----

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') >= 0)
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject g in Engine.GameObjects)
                {
                    if (g.IsDestroyed || g.m_transform.ParentInternal != null || g.name != parts[0]) continue;
                    Transform t = g.m_transform;
                    for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject g in Engine.GameObjects)
                if (!g.IsDestroyed && g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            MeshFilter mf = go.AddComponent<MeshFilter>();
            mf.sharedMesh = Mesh.CreatePrimitiveMesh(type);
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                default:
                    MeshCollider mc = go.AddComponent<MeshCollider>();
                    mc.sharedMesh = mf.sharedMesh;
                    break;
            }
            return go;
        }
    }
}
