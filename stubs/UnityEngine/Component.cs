// Stand-in for the game engine (headless): Component, Behaviour and MonoBehaviour.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject m_gameObject;
        internal long Seq;
        internal bool Awoken;

        public Component() { m_gameObject = GameObject.Constructing; }

        internal void AttachInternal(GameObject go) { m_gameObject = go; }

        internal virtual void ResetForClone(GameObject go)
        {
            m_gameObject = go;
            AssignNewInstanceId();
            IsDestroyed = false;
            DestroyQueued = false;
            Awoken = false;
            Seq = 0;
        }

        internal override string GetNameInternal() { return m_gameObject == null ? "" : m_gameObject.name; }
        internal override void SetNameInternal(string value) { if (m_gameObject != null) m_gameObject.name = value; }

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject == null ? null : m_gameObject.transform; } }

        // Brings Awake/OnEnable/OnDisable up to date with the object's activity.
        internal virtual void RefreshState()
        {
            if (IsDestroyed || m_gameObject == null || m_gameObject.IsAsset) return;
            bool active = m_gameObject.activeInHierarchy;
            if (active && !Awoken)
            {
                Awoken = true;
                if (this is MonoBehaviour mb) Engine.CallMessage(mb, Engine.MsgAwake);
                if (IsDestroyed) return;
                active = m_gameObject.activeInHierarchy;
            }
            if (this is Behaviour b) b.SyncEnabled(active);
        }

        public Component GetComponent(string type) { return m_gameObject.GetComponentByName(type); }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public bool TryGetComponent<T>(out T component) { return m_gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(false); }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        internal bool NotifiedEnabled;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                RefreshState();
            }
        }

        public bool isActiveAndEnabled { get { return NotifiedEnabled && !IsDestroyed; } }

        internal override void ResetForClone(GameObject go)
        {
            base.ResetForClone(go);
            NotifiedEnabled = false;
        }

        internal void SyncEnabled(bool active)
        {
            bool want = active && Awoken && m_enabled && !IsDestroyed;
            if (want == NotifiedEnabled) return;
            NotifiedEnabled = want;
            if (this is MonoBehaviour mb) Engine.CallMessage(mb, want ? Engine.MsgOnEnable : Engine.MsgOnDisable);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal ScriptInfo Info;
        internal bool Started;

        internal override void ResetForClone(GameObject go)
        {
            base.ResetForClone(go);
            Info = null;
            Started = false;
        }
    }
}
