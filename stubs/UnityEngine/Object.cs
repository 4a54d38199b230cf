// Stand-in for the game engine (headless): Object base class (null semantics, names, ids, Destroy, Instantiate, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Mimics the engine's Object base class: destroyed objects compare equal to null, Destroy
    /// queues removal through Engine, and Instantiate clones a whole GameObject hierarchy, points
    /// references between the copies at each other and registers the copies as scene objects.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public enum FindObjectsSortMode { None = 0, InstanceID = 1 }

    public class Object
    {
        static int nextInstanceId;
        int instanceId;
        string objectName = "";
        internal bool IsDestroyed;
        internal bool DestroyQueued;

        public Object() { instanceId = NewInstanceId(); }

        internal static int NewInstanceId() { return ++nextInstanceId; }
        internal void AssignNewInstanceId() { instanceId = NewInstanceId(); }

        public string name { get { return GetNameInternal(); } set { SetNameInternal(value); } }
        internal virtual string GetNameInternal() { return objectName; }
        internal virtual void SetNameInternal(string value) { objectName = value ?? ""; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        protected internal virtual Object CloneObject() { return (Object)MemberwiseClone(); }

        internal virtual void OnDestroyedInternal() { }

        static bool IsNull(Object o) { return (object)o == null || o.IsDestroyed; }

        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return !IsNull(exists); }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.DestroyQueued) return;
            obj.DestroyQueued = true;
            Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
            Engine.CompactAfterDestroy();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)InstantiateInternal(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)InstantiateInternal(original, parent, true);
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
            {
                foreach (GameObject go in Engine.GameObjects)
                    if (!go.IsDestroyed && go.activeInHierarchy && go is T t) return t;
                return null;
            }
            List<Component> all = Engine.Components;
            for (int i = 0; i < all.Count; i++)
            {
                Component c = all[i];
                if (c is T t && IsFindable(c)) return t;
            }
            return null;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            var result = new List<T>();
            if (typeof(GameObject).IsAssignableFrom(typeof(T)))
            {
                foreach (GameObject go in Engine.GameObjects)
                    if (!go.IsDestroyed && go.activeInHierarchy && go is T t) result.Add(t);
            }
            else
            {
                List<Component> all = Engine.Components;
                for (int i = 0; i < all.Count; i++)
                    if (all[i] is T t && IsFindable(all[i])) result.Add(t);
            }
            if (sortMode == FindObjectsSortMode.InstanceID) result.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return result.ToArray();
        }

        static bool IsFindable(Component c)
        {
            if (c.IsDestroyed || c.gameObject == null || !c.gameObject.activeInHierarchy) return false;
            return !(c is Behaviour b) || b.enabled;
        }

        // ---- Instantiate ----

        static Object InstantiateInternal(Object original, Transform parent, bool hasParent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneHierarchy(go, parent, hasParent, out _);
            if (original is Component comp)
            {
                CloneHierarchy(comp.gameObject, parent, hasParent, out Dictionary<object, object> map);
                return map.TryGetValue(comp, out object mapped) ? (Object)mapped : null;
            }
            Object copy = original.CloneObject();
            copy.AssignNewInstanceId();
            copy.IsDestroyed = false;
            copy.DestroyQueued = false;
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneHierarchy(GameObject root, Transform parent, bool hasParent, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var originals = new List<GameObject>();
            Collect(root.transform, originals);
            var clones = new List<GameObject>(originals.Count);
            var clonedComponents = new List<Component>();
            foreach (GameObject o in originals)
            {
                GameObject c = GameObject.CreateBlank(o);
                map[o] = c;
                clones.Add(c);
            }
            for (int i = 0; i < originals.Count; i++)
            {
                GameObject o = originals[i], c = clones[i];
                foreach (Component oc in o.components)
                {
                    if (oc.IsDestroyed) continue;
                    // Each component is copied memberwise, private and non-serialized fields
                    // included, and its reference fields are remapped afterwards; Unity copies
                    // only serialized fields, so the other fields start at their defaults in a
                    // Unity clone.
                    Component cc = (Component)oc.CloneObject();
                    cc.ResetForClone(c);
                    c.components.Add(cc);
                    if (cc is Transform ct) c.SetTransformInternal(ct);
                    map[oc] = cc;
                    clonedComponents.Add(cc);
                }
            }
            // Hierarchy links of the copies.
            for (int i = 0; i < originals.Count; i++)
            {
                Transform ot = originals[i].transform, ct = clones[i].transform;
                foreach (Transform child in ot.ChildList)
                    if (map.TryGetValue(child, out object cch)) { Transform cchild = (Transform)cch; cchild.ParentInternal = ct; ct.ChildList.Add(cchild); }
            }
            GameObject rootClone = clones[0];
            rootClone.name = root.name + "(Clone)";
            Transform rt = rootClone.transform;
            rt.ParentInternal = null;
            // Remap references to the original hierarchy inside every copied component.
            foreach (Component cc in clonedComponents) RemapFields(cc, map);
            // Register the copies as scene objects.
            foreach (GameObject c in clones) Engine.RegisterGameObject(c);
            foreach (Component cc in clonedComponents) Engine.RegisterComponent(cc);
            if (hasParent && parent != null) rt.SetParentInternal(parent, false, false);
            else if (!hasParent && root.transform.parent != null)
            {
                // Keep the world pose of the original.
                rt.SetLocalPoseInternal(root.transform.position, root.transform.rotation, root.transform.lossyScale);
            }
            foreach (GameObject c in clones)
                if (!c.IsDestroyed && c.activeInHierarchy) c.RefreshComponents();
            return rootClone;
        }

        static void Collect(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform c in t.ChildList) if (!c.IsDestroyed) Collect(c, list);
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] RemapFieldsOf(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out FieldInfo[] f)) return f;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo fi in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (fi.IsInitOnly && fi.FieldType.IsValueType) continue;
                        if (fi.FieldType.IsPrimitive || fi.FieldType.IsEnum || fi.FieldType == typeof(string)) continue;
                        if (typeof(Delegate).IsAssignableFrom(fi.FieldType)) continue;
                        if (fi.FieldType.IsValueType) continue;
                        list.Add(fi);
                    }
                }
                f = list.ToArray();
                fieldCache[type] = f;
                return f;
            }
        }

        static void RemapFields(Component c, Dictionary<object, object> map)
        {
            foreach (FieldInfo fi in RemapFieldsOf(c.GetType()))
            {
                object v = fi.GetValue(c);
                if (v == null) continue;
                object nv = RemapValue(v, fi.FieldType, map);
                if (!ReferenceEquals(nv, v)) fi.SetValue(c, nv);
            }
        }

        /// <summary>
        /// Only engine objects, one-dimensional arrays and List&lt;T&gt; are handled here, so other
        /// class instances in fields stay shared with the original, whereas Unity makes deep copies
        /// of serializable classes.
        /// </summary>
        static object RemapValue(object v, Type declared, Dictionary<object, object> map)
        {
            if (v is Object)
                return map.TryGetValue(v, out object m) ? m : v;
            if (v is Array arr)
            {
                if (arr.Rank != 1) return v;
                Array copy = (Array)arr.Clone();
                Type et = arr.GetType().GetElementType();
                if (!et.IsValueType && et != typeof(string))
                    for (int i = 0; i < copy.Length; i++)
                    {
                        object e = copy.GetValue(i);
                        if (e != null) { object ne = RemapElement(e, map); if (!ReferenceEquals(ne, e)) copy.SetValue(ne, i); }
                    }
                return copy;
            }
            Type vt = v.GetType();
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var copy = (IList)Activator.CreateInstance(vt, src.Count);
                Type et = vt.GetGenericArguments()[0];
                bool remap = !et.IsValueType && et != typeof(string);
                foreach (object e in src) copy.Add(remap && e != null ? RemapElement(e, map) : e);
                return copy;
            }
            return v;
        }

        static object RemapElement(object e, Dictionary<object, object> map)
        {
            if (e is Object) return map.TryGetValue(e, out object m) ? m : e;
            return e;
        }
    }
}
