// Stand-in for the game engine (headless): start-up, the frame loop, message dispatch and deferred destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Per script type: execution order and the message methods it declares (most-derived declaration).
    internal sealed class ScriptInfo
    {
        static readonly string[] Names = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnGUI", "OnDisable", "OnDestroy" };
        static readonly Dictionary<Type, ScriptInfo> cache = new Dictionary<Type, ScriptInfo>();

        internal readonly Type Type;
        internal readonly int Order;
        internal readonly Action<MonoBehaviour>[] Msgs = new Action<MonoBehaviour>[Names.Length];
        readonly Dictionary<string, SendTarget> send = new Dictionary<string, SendTarget>();

        sealed class SendTarget { public Action<MonoBehaviour> Zero; public Action<MonoBehaviour, object> One; public Type ParamType; }

        ScriptInfo(Type type)
        {
            Type = type;
            var deo = type.GetCustomAttribute<DefaultExecutionOrder>(true);
            Order = deo == null ? 0 : deo.order;
            for (int i = 0; i < Names.Length; i++)
            {
                MethodInfo m = FindMethod(type, Names[i], 0);
                if (m != null) Msgs[i] = Build0(m);
            }
        }

        internal static ScriptInfo Get(Type type)
        {
            lock (cache)
            {
                if (!cache.TryGetValue(type, out ScriptInfo info)) { info = new ScriptInfo(type); cache[type] = info; }
                return info;
            }
        }

        static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMember(name, MemberTypes.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition) return m;
            }
            return null;
        }

        // The most-derived declaration of `name` with 0 or 1 parameter.
        static MethodInfo FindSendMethod(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo zero = null;
                foreach (MethodInfo m in t.GetMember(name, MemberTypes.Method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 1) return m;
                    if (n == 0) zero = m;
                }
                if (zero != null) return zero;
            }
            return null;
        }

        static Action<MonoBehaviour> Build0(MethodInfo m)
        {
            if (m.ReturnType == typeof(void) && !m.DeclaringType.IsValueType)
            {
                try
                {
                    return (Action<MonoBehaviour>)typeof(ScriptInfo).GetMethod(nameof(Wrap0), BindingFlags.NonPublic | BindingFlags.Static)
                        .MakeGenericMethod(m.DeclaringType).Invoke(null, new object[] { m });
                }
                catch (Exception) { }
            }
            // A method that returns a value is invoked and its result dropped. Unity runs an
            // IEnumerator Start as a coroutine, but here such a method never executes its body,
            // since calling an iterator only creates the enumerator.
            return mb => InvokeUnwrapped(m, mb, null);
        }

        static Action<MonoBehaviour> Wrap0<T>(MethodInfo m) where T : class
        {
            var d = (Action<T>)m.CreateDelegate(typeof(Action<T>));
            return mb => d((T)(object)mb);
        }

        static Action<MonoBehaviour, object> Wrap1<T, P>(MethodInfo m) where T : class
        {
            var d = (Action<T, P>)m.CreateDelegate(typeof(Action<T, P>));
            return (mb, o) => d((T)(object)mb, (P)o);
        }

        static void InvokeUnwrapped(MethodInfo m, object target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        // Returns false when the type declares no such method (or the argument does not fit).
        internal bool Send(MonoBehaviour mb, string message, object arg)
        {
            SendTarget st;
            lock (send)
            {
                if (!send.TryGetValue(message, out st))
                {
                    MethodInfo m = FindSendMethod(Type, message);
                    if (m != null)
                    {
                        st = new SendTarget();
                        if (m.GetParameters().Length == 0) st.Zero = Build0(m);
                        else
                        {
                            st.ParamType = m.GetParameters()[0].ParameterType;
                            if (m.ReturnType == typeof(void) && !st.ParamType.IsByRef && !st.ParamType.IsPointer)
                            {
                                try
                                {
                                    st.One = (Action<MonoBehaviour, object>)typeof(ScriptInfo).GetMethod(nameof(Wrap1), BindingFlags.NonPublic | BindingFlags.Static)
                                        .MakeGenericMethod(m.DeclaringType, st.ParamType).Invoke(null, new object[] { m });
                                }
                                catch (Exception) { st.One = null; }
                            }
                            if (st.One == null) { MethodInfo mm = m; st.One = (b, o) => InvokeUnwrapped(mm, b, new[] { o }); }
                        }
                    }
                    send[message] = st;
                }
            }
            if (st == null) return false;
            if (st.Zero != null) { st.Zero(mb); return true; }
            if (arg == null ? st.ParamType.IsValueType : !st.ParamType.IsInstanceOfType(arg)) return false;
            st.One(mb, arg);
            return true;
        }
    }

    internal static class Engine
    {
        internal const int MsgAwake = 0, MsgOnEnable = 1, MsgStart = 2, MsgFixedUpdate = 3, MsgUpdate = 4, MsgLateUpdate = 5,
            MsgOnGUI = 6, MsgOnDisable = 7, MsgOnDestroy = 8;

        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();

        // Behaviours that declare one per-frame message, kept in [DefaultExecutionOrder] then creation order.
        sealed class Phase
        {
            readonly List<MonoBehaviour> list = new List<MonoBehaviour>();
            MonoBehaviour[] snapshot = new MonoBehaviour[0];
            bool dirty;
            internal readonly int Msg;
            internal Phase(int msg) { Msg = msg; }

            internal void Add(MonoBehaviour mb)
            {
                int i = list.Count;
                while (i > 0 && Before(mb, list[i - 1])) i--;
                list.Insert(i, mb);
                dirty = true;
            }

            internal void Compact() { if (list.RemoveAll(b => b.IsDestroyed) > 0) dirty = true; }
            internal void Clear() { list.Clear(); dirty = true; }

            internal MonoBehaviour[] Snapshot()
            {
                if (dirty) { snapshot = list.ToArray(); dirty = false; }
                return snapshot;
            }
        }

        static bool Before(MonoBehaviour a, MonoBehaviour b)
        {
            if (a.Info.Order != b.Info.Order) return a.Info.Order < b.Info.Order;
            return a.Seq < b.Seq;
        }

        static readonly Phase fixedPhase = new Phase(MsgFixedUpdate), updatePhase = new Phase(MsgUpdate),
            latePhase = new Phase(MsgLateUpdate), guiPhase = new Phase(MsgOnGUI);
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<MonoBehaviour> guiList = new List<MonoBehaviour>();
        static readonly Action<MonoBehaviour> callOnGUI = mb => CallMessage(mb, MsgOnGUI);
        static long seqCounter;
        static bool needCompact;

        // ---- registration ----

        internal static void RegisterGameObject(GameObject go)
        {
            if (!go.IsAsset) GameObjects.Add(go);
        }

        internal static void RegisterComponent(Component c)
        {
            if (c.gameObject == null || c.gameObject.IsAsset) return;
            c.Seq = ++seqCounter;
            Components.Add(c);
            if (c is MonoBehaviour mb)
            {
                ScriptInfo info = mb.Info = ScriptInfo.Get(mb.GetType());
                if (info.Msgs[MsgFixedUpdate] != null) fixedPhase.Add(mb);
                if (info.Msgs[MsgUpdate] != null) updatePhase.Add(mb);
                if (info.Msgs[MsgLateUpdate] != null) latePhase.Add(mb);
                if (info.Msgs[MsgOnGUI] != null) guiPhase.Add(mb);
                if (info.Msgs[MsgStart] != null) { mb.Started = false; pendingStart.Add(mb); }
                else mb.Started = true;
            }
        }

        // ---- messages ----

        internal static void CallMessage(MonoBehaviour mb, int msg)
        {
            ScriptInfo info = mb.Info ?? (mb.Info = ScriptInfo.Get(mb.GetType()));
            Action<MonoBehaviour> a = info.Msgs[msg];
            if (a == null) return;
            try { a(mb); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Send(GameObject go, string message, object arg)
        {
            // Object activity is not checked, so scripts on an inactive object still receive the
            // message, unlike Unity, which sends no messages to inactive objects. A message with
            // no receiver is silently skipped, where Unity's default RequireReceiver option logs
            // an error.
            if (go == null || go.IsDestroyed || string.IsNullOrEmpty(message)) return;
            Component[] snap = go.components.ToArray();
            foreach (Component c in snap)
            {
                if (!(c is MonoBehaviour mb) || mb.IsDestroyed) continue;
                ScriptInfo info = mb.Info ?? (mb.Info = ScriptInfo.Get(mb.GetType()));
                try { info.Send(mb, message, arg); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void EnsureStarted(MonoBehaviour mb)
        {
            if (mb.Started) return;
            mb.Started = true;
            CallMessage(mb, MsgStart);
        }

        // ---- start-up ----

        internal static void StartUp(Assembly[] gameAssemblies)
        {
            foreach (Component c in Components) c.IsDestroyed = true;
            foreach (GameObject g in GameObjects) g.IsDestroyed = true;
            Components.Clear();
            GameObjects.Clear();
            fixedPhase.Clear(); updatePhase.Clear(); latePhase.Clear(); guiPhase.Clear();
            pendingStart.Clear();
            destroyQueue.Clear();
            guiList.Clear();
            needCompact = false;

            Time.ResetInternal();
            Input.ResetInternal();
            IMGUI.ResetInternal();
            Physics.ResetInternal();
            PlayerPrefs.ResetInternal();
            Screen.ResetInternal();
            Random.ResetInternal();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            AudioListener.ResetInternal();
            RenderSettings.ResetInternal();
            QualitySettings.ResetInternal();
            Resources.ResetInternal();

            if (gameAssemblies == null || gameAssemblies.Length == 0)
            {
                try { gameAssemblies = new[] { Assembly.Load("Game") }; }
                catch (Exception) { gameAssemblies = new Assembly[0]; }
            }
            var inits = new List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>>();
            foreach (Assembly asm in gameAssemblies)
            {
                if (asm == null) continue;
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                {
                    if (t == null || t.ContainsGenericParameters) continue;
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>(false);
                        if (a == null || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                        inits.Add(new KeyValuePair<RuntimeInitializeLoadType, MethodInfo>(a.loadType, m));
                    }
                }
            }
            RunInits(inits, RuntimeInitializeLoadType.SubsystemRegistration);
            RunInits(inits, RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInits(inits, RuntimeInitializeLoadType.BeforeSplashScreen);
            RunInits(inits, RuntimeInitializeLoadType.BeforeSceneLoad);
            CreateDefaultScene();
            RunInits(inits, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInits(List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>> inits, RuntimeInitializeLoadType type)
        {
            foreach (var kv in inits)
            {
                if (kv.Key != type) continue;
                try { kv.Value.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void CreateDefaultScene()
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            cam.transform.localPosition = new Vector3(0f, 1f, -10f);
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();

            var lightGo = new GameObject("Directional Light");
            lightGo.transform.localPosition = new Vector3(0f, 3f, 0f);
            lightGo.transform.localRotation = Quaternion.Euler(50f, -30f, 0f);
            Light light = lightGo.AddComponent<Light>();
            light.type = LightType.Directional;
            light.color = new Color(1f, 0.9568627f, 0.8392157f);
            light.intensity = 1f;
            light.shadows = LightShadows.Soft;
        }

        internal static void Quit()
        {
            PlayerPrefs.Save();
        }

        // ---- the frame ----

        internal static void Frame()
        {
            Time.BeginFrame();
            RunStarts();
            double fdt = Time.fixedDeltaTime;
            if (fdt <= 0) fdt = 0.02;
            while (Time.FixedTimeD + fdt <= Time.TimeD + 1e-9)
            {
                Time.FixedTimeD += fdt;
                Time.InFixedStep = true;
                try
                {
                    RunPhase(fixedPhase);
                    try { Physics.StepInternal(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                finally { Time.InFixedStep = false; }
            }
            RunPhase(updatePhase);
            RunPhase(latePhase);
            guiList.Clear();
            foreach (MonoBehaviour mb in guiPhase.Snapshot())
            {
                if (mb.IsDestroyed || !mb.NotifiedEnabled) continue;
                if (!mb.Started) { EnsureStarted(mb); if (mb.IsDestroyed || !mb.NotifiedEnabled) continue; }
                guiList.Add(mb);
            }
            try { IMGUI.Frame(guiList, callOnGUI); }
            catch (Exception e) { Debug.LogException(e); }
            Input.EndFrameInternal();
            ProcessDestroys();
        }

        static readonly List<MonoBehaviour> startBatch = new List<MonoBehaviour>();

        static void RunStarts()
        {
            for (int round = 0; round < 100 && pendingStart.Count > 0; round++)
            {
                startBatch.Clear();
                foreach (MonoBehaviour mb in pendingStart)
                    if (!mb.Started && !mb.IsDestroyed && mb.NotifiedEnabled) startBatch.Add(mb);
                if (startBatch.Count == 0) break;
                startBatch.Sort((a, b) => a == b ? 0 : (Before(a, b) ? -1 : 1));
                foreach (MonoBehaviour mb in startBatch)
                    if (!mb.Started && !mb.IsDestroyed && mb.NotifiedEnabled) EnsureStarted(mb);
                pendingStart.RemoveAll(b => b.Started || b.IsDestroyed);
            }
        }

        static void RunPhase(Phase phase)
        {
            MonoBehaviour[] arr = phase.Snapshot();
            int msg = phase.Msg;
            for (int i = 0; i < arr.Length; i++)
            {
                MonoBehaviour mb = arr[i];
                if (!mb.NotifiedEnabled || mb.IsDestroyed) continue;
                if (!mb.Started)
                {
                    EnsureStarted(mb);
                    if (!mb.NotifiedEnabled || mb.IsDestroyed) continue;
                }
                Action<MonoBehaviour> a = mb.Info.Msgs[msg];
                try { a(mb); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj) { destroyQueue.Add(obj); }

        static void ProcessDestroys()
        {
            for (int round = 0; round < 1000 && destroyQueue.Count > 0; round++)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            CompactAfterDestroy();
        }

        internal static void CompactAfterDestroy()
        {
            if (!needCompact) return;
            needCompact = false;
            Components.RemoveAll(c => c.IsDestroyed);
            GameObjects.RemoveAll(g => g.IsDestroyed);
            fixedPhase.Compact(); updatePhase.Compact(); latePhase.Compact(); guiPhase.Compact();
            pendingStart.RemoveAll(b => b.IsDestroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.IsDestroyed) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t)
            {
                obj.DestroyQueued = false;
                if (t.gameObject != null && !t.gameObject.IsDestroyed)
                    Debug.LogWarning("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c) DestroyComponent(c);
            else
            {
                obj.IsDestroyed = true;
                SafeDestroyed(obj);
            }
        }

        static void SafeDestroyed(Object o)
        {
            try { o.OnDestroyedInternal(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void CollectTree(Transform t, List<GameObject> list)
        {
            list.Add(t.gameObject);
            foreach (Transform c in t.ChildList) if (!c.IsDestroyed) CollectTree(c, list);
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            if (go.transform != null) CollectTree(go.transform, all); else all.Add(go);
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray())
                    if (c is Behaviour b && !b.IsDestroyed && b.NotifiedEnabled)
                    {
                        b.NotifiedEnabled = false;
                        if (b is MonoBehaviour mb) CallMessage(mb, MsgOnDisable);
                    }
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour mb && !mb.IsDestroyed && mb.Awoken) CallMessage(mb, MsgOnDestroy);
            Transform t = go.transform;
            if (t != null && t.ParentInternal != null)
            {
                t.ParentInternal.ChildList.Remove(t);
                t.ParentInternal = null;
            }
            foreach (GameObject g in all)
            {
                if (g.IsDestroyed) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (c.IsDestroyed) continue;
                    c.IsDestroyed = true;
                    SafeDestroyed(c);
                }
                g.IsDestroyed = true;
                SafeDestroyed(g);
            }
            needCompact = true;
        }

        /// <summary>
        /// RequireComponent is not checked, so a component that another component requires is
        /// removed anyway. Unity refuses the removal and logs an error.
        /// </summary>
        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.NotifiedEnabled)
            {
                b.NotifiedEnabled = false;
                if (b is MonoBehaviour mb) CallMessage(mb, MsgOnDisable);
            }
            if (c.IsDestroyed) return;
            if (c is MonoBehaviour m && m.Awoken) CallMessage(m, MsgOnDestroy);
            if (c.IsDestroyed) return;
            if (c.gameObject != null) c.gameObject.components.Remove(c);
            c.IsDestroyed = true;
            SafeDestroyed(c);
            needCompact = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // The game imports this namespace without using any type from it.
    internal static class SceneNamespace { }
}
