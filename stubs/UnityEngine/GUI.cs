// Stand-in for the game engine (headless): immediate-mode GUI (Event, GUI, GUIUtility) and its per-frame driver IMGUI that records the screen.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Simulates immediate-mode GUI without drawing anything. IMGUI.Frame replays each queued input
    /// event through the OnGUI callback of every live behaviour, then runs one Repaint pass. During
    /// that pass, labels, boxes, buttons, text fields and sliders record their clipped screen rects
    /// into a list that is published as LastScreen. Controls keep their focus and drag state across
    /// passes through keys counted per behaviour and per kind, so each OnGUI must make its control
    /// calls in the same order on every pass.
    /// </summary>
    internal enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, ScrollWheel, Repaint, Layout, Used }

    public class Event
    {
        public static Event current { get; internal set; }

        internal EventType type;
        internal KeyCode keyCode;
        internal char character;
        internal Vector2 delta;          // drag movement (GUI coords) or scroll amount (wheel up > 0)
        internal Vector2 screenMouse;    // mouse in screen GUI coordinates (top-left origin, before matrix/offsets)

        internal Event(EventType type, Vector2 screenMouse)
        {
            this.type = type; this.screenMouse = screenMouse;
        }

        public Vector2 mousePosition => IMGUI.ToLocal(screenMouse);

        internal void Use() { if (type != EventType.Repaint && type != EventType.Layout) type = EventType.Used; }
    }

    public static class GUIUtility
    {
        // Rotation is not modelled: the matrix is left as is, so rotated elements are recorded unrotated.
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }

    public static class GUI
    {
        static GUISkin skinValue;
        public static GUISkin skin
        {
            get => skinValue ?? (skinValue = IMGUI.DefaultSkin);
            set => skinValue = value ? value : IMGUI.DefaultSkin;
        }

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static bool enabled { get; set; } = true;

        internal static void ResetState()
        {
            skinValue = null;
            matrix = Matrix4x4.identity;
            color = new Color(1f, 1f, 1f, 1f);
            enabled = true;
        }

        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);

        /// <summary>
        /// The style argument is ignored, unlike Unity, which draws the text with it.
        /// </summary>
        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
            string text = content?.text ?? "";
            if (text.Length > 0) IMGUI.Record("label", position, text);
        }

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            string text = content?.text ?? "";
            if (text.Length > 0) IMGUI.Record("box", position, text);
        }

        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Event e = Event.current;
            if (e == null) return false;
            if (e.type == EventType.Repaint) { IMGUI.Record("button", position, content?.text ?? ""); return false; }
            if (!enabled) return false;
            Rect r = IMGUI.ToScreen(position, out bool visible);
            if (!visible) return false;
            if (e.type == EventType.MouseDown && IMGUI.Inside(r, e.screenMouse)) { e.Use(); return false; }
            if (e.type == EventType.MouseUp && IMGUI.Inside(r, e.screenMouse) && IMGUI.Inside(r, IMGUI.PressPosition))
            {
                e.Use();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Textures are neither drawn nor recorded in this stub, unlike Unity, which draws them.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }

        /// <summary>
        /// Unlike Unity, there is no cursor or selection here: a typed printable character is
        /// always appended at the end, Backspace removes the last character, and the style is
        /// ignored.
        /// </summary>
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            text = text ?? "";
            Event e = Event.current;
            if (e == null) return text;
            var key = IMGUI.NextControl("textfield");
            if (e.type == EventType.Repaint) { IMGUI.Record("textfield", position, text); return text; }
            if (!enabled) return text;
            Rect r = IMGUI.ToScreen(position, out bool visible);
            if (e.type == EventType.MouseDown && visible && IMGUI.Inside(r, e.screenMouse))
            {
                IMGUI.Focus = key; IMGUI.FocusTakenThisEvent = true; e.Use();
                return text;
            }
            if (e.type == EventType.KeyDown && key.Equals(IMGUI.Focus))
            {
                char c = e.character;
                if (c == '\b' || e.keyCode == KeyCode.Backspace)
                {
                    if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                    e.Use();
                }
                else if (c >= ' ' && c != (char)127)
                {
                    if (maxLength <= 0 || text.Length < maxLength) text += c;
                    e.Use();
                }
            }
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            Event e = Event.current;
            if (e == null) return value;
            var key = IMGUI.NextControl("slider");
            if (e.type == EventType.Repaint)
            {
                IMGUI.Record("slider", position, value.ToString("0.00", CultureInfo.InvariantCulture));
                return value;
            }
            Rect r = IMGUI.ToScreen(position, out bool visible);
            bool hot = key.Equals(IMGUI.HotSlider);
            if (e.type == EventType.MouseDown && enabled && visible && IMGUI.Inside(r, e.screenMouse))
            {
                IMGUI.HotSlider = key; e.Use();
                return FromX(r, e.screenMouse.x, leftValue, rightValue);
            }
            if (e.type == EventType.MouseDrag && hot)
            {
                e.Use();
                return enabled ? FromX(r, e.screenMouse.x, leftValue, rightValue) : value;
            }
            if (e.type == EventType.MouseUp && hot)
            {
                IMGUI.HotSlider = null; e.Use();
            }
            return value;
        }

        static float FromX(Rect r, float x, float left, float right)
        {
            float t = r.width <= 0f ? 0f : (x - r.x) / r.width;
            if (t < 0f) t = 0f; else if (t > 1f) t = 1f;
            return left + (right - left) * t;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
            => BeginScrollView(position, scrollPosition, viewRect, false, false, null, null);

        /// <summary>
        /// No scrollbars are drawn or handled, and the flags and scrollbar styles are ignored,
        /// unlike Unity, which shows scrollbars when the view rect is larger than the position.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            Event e = Event.current;
            Rect clip = IMGUI.ToScreen(position, out bool visible);
            if (e != null && visible && e.type != EventType.Repaint && e.type != EventType.Used)
            {
                float maxX = Math.Max(0f, viewRect.width - position.width), maxY = Math.Max(0f, viewRect.height - position.height);
                bool changed = false;
                if (e.type == EventType.ScrollWheel && IMGUI.Inside(clip, e.screenMouse))
                {
                    scrollPosition = new Vector2(scrollPosition.x, scrollPosition.y - e.delta.y * 20f);
                    changed = true; e.Use();
                }
                else if (e.type == EventType.MouseDrag && IMGUI.HotSlider == null && IMGUI.Inside(clip, IMGUI.PressPosition))
                {
                    scrollPosition = scrollPosition - e.delta;
                    changed = true; e.Use();
                }
                if (changed)
                    scrollPosition = new Vector2(Math.Min(maxX, Math.Max(0f, scrollPosition.x)), Math.Min(maxY, Math.Max(0f, scrollPosition.y)));
            }
            IMGUI.PushScroll(position, scrollPosition, viewRect, clip);
            return scrollPosition;
        }

        public static void EndScrollView() => IMGUI.PopScroll();

        /// <summary>
        /// Unlike Unity, which gives keyboard focus to the control named through
        /// GUI.SetNextControlName, this stub only stores the name and clears the current focus.
        /// </summary>
        public static void FocusControl(string name)
        {
            IMGUI.FocusName = name;
            IMGUI.Focus = null;
        }
    }

    // Drives OnGUI each frame: one pass per pending input event, then a Repaint pass that records the screen.
    internal static class IMGUI
    {
        sealed class ControlKey
        {
            public object Owner; public string Kind; public int Index;
            public override bool Equals(object o) => o is ControlKey k && ReferenceEquals(k.Owner, Owner) && k.Kind == Kind && k.Index == Index;
            public override int GetHashCode() => Kind.GetHashCode() ^ Index;
        }

        struct Frame_ { public Rect Clip; public float Ox, Oy; }

        static readonly List<Event> pending = new List<Event>();
        static readonly List<Frame_> stack = new List<Frame_>();
        static readonly Dictionary<string, int> counters = new Dictionary<string, int>();
        static List<ScreenElement> recording;
        static GUISkin defaultSkin;
        static object owner;

        internal static IReadOnlyList<ScreenElement> LastScreen { get; private set; } = new List<ScreenElement>();
        internal static Vector2 PressPosition = new Vector2(-1000f, -1000f);
        internal static object Focus;
        internal static object HotSlider;
        internal static string FocusName = "";
        internal static bool FocusTakenThisEvent;

        internal static GUISkin DefaultSkin
        {
            get
            {
                if (!defaultSkin)
                {
                    defaultSkin = ScriptableObject.CreateInstance<GUISkin>();
                    defaultSkin.name = "GameSkin";
                }
                return defaultSkin;
            }
        }

        internal static void ResetInternal()
        {
            pending.Clear(); stack.Clear(); counters.Clear();
            recording = null; defaultSkin = null; owner = null;
            LastScreen = new List<ScreenElement>();
            PressPosition = new Vector2(-1000f, -1000f);
            Focus = null; HotSlider = null; FocusName = ""; FocusTakenThisEvent = false;
            Event.current = null;
            GUI.ResetState();
        }

        // Queues an input event for the next frame's OnGUI passes (mouse in GUI coordinates).
        internal static void QueueMouse(EventType type, Vector2 guiPos, Vector2 delta)
        {
            pending.Add(new Event(type, guiPos) { delta = delta });
        }

        internal static void QueueKey(KeyCode key, char character)
        {
            pending.Add(new Event(EventType.KeyDown, Input.MousePositionInternal) { keyCode = key, character = character });
        }

        /// <summary>
        /// Unlike Unity, no Layout event precedes these passes.
        /// </summary>
        internal static void Frame(IReadOnlyList<MonoBehaviour> withOnGUI, Action<MonoBehaviour> callOnGUI)
        {
            var events = new List<Event>(pending);
            pending.Clear();
            foreach (Event e in events)
            {
                if (e.type == EventType.MouseDown) { PressPosition = e.screenMouse; FocusTakenThisEvent = false; }
                Run(withOnGUI, callOnGUI, e);
                if (e.type == EventType.MouseDown && !FocusTakenThisEvent) Focus = null;
                if (e.type == EventType.MouseUp) HotSlider = null;
            }
            recording = new List<ScreenElement>();
            try { Run(withOnGUI, callOnGUI, new Event(EventType.Repaint, Input.MousePositionInternal)); }
            finally { LastScreen = recording; recording = null; }
        }

        static void Run(IReadOnlyList<MonoBehaviour> list, Action<MonoBehaviour> call, Event e)
        {
            for (int i = 0; i < list.Count; i++)
            {
                MonoBehaviour b = list[i];
                if (!b) continue;
                GUI.ResetState();
                stack.Clear(); counters.Clear(); owner = b;
                Event.current = e;
                try { call(b); }
                finally { Event.current = null; stack.Clear(); owner = null; }
            }
            GUI.ResetState();
        }

        internal static object NextControl(string kind)
        {
            counters.TryGetValue(kind, out int n);
            counters[kind] = n + 1;
            return new ControlKey { Owner = owner, Kind = kind, Index = n };
        }

        static float OffsetX => stack.Count == 0 ? 0f : stack[stack.Count - 1].Ox;
        static float OffsetY => stack.Count == 0 ? 0f : stack[stack.Count - 1].Oy;
        static Rect CurrentClip => stack.Count == 0 ? new Rect(0f, 0f, Screen.width, Screen.height) : stack[stack.Count - 1].Clip;

        // Local GUI rect -> screen rect (offsets, then GUI.matrix), clipped to the current clip.
        internal static Rect ToScreen(Rect local, out bool visible)
        {
            Rect full = Transform(new Rect(local.x + OffsetX, local.y + OffsetY, local.width, local.height));
            Rect r = Intersect(full, CurrentClip);
            visible = r.width > 0f && r.height > 0f;
            return r;
        }

        static Rect Transform(Rect g)
        {
            Matrix4x4 m = GUI.matrix;
            Vector3 a = m.MultiplyPoint3x4(new Vector3(g.x, g.y, 0f));
            Vector3 b = m.MultiplyPoint3x4(new Vector3(g.x + g.width, g.y + g.height, 0f));
            float x0 = Math.Min(a.x, b.x), y0 = Math.Min(a.y, b.y);
            return new Rect(x0, y0, Math.Abs(b.x - a.x), Math.Abs(b.y - a.y));
        }

        static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.x, b.x), y0 = Math.Max(a.y, b.y);
            float x1 = Math.Min(a.x + a.width, b.x + b.width), y1 = Math.Min(a.y + a.height, b.y + b.height);
            return new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
        }

        internal static bool Inside(Rect r, Vector2 p) => p.x >= r.x && p.y >= r.y && p.x < r.x + r.width && p.y < r.y + r.height;

        // Screen GUI point -> local GUI coordinates (inverse of GUI.matrix as a 2D affine map, then offsets).
        internal static Vector2 ToLocal(Vector2 screen)
        {
            Matrix4x4 m = GUI.matrix;
            Vector3 o = m.MultiplyPoint3x4(new Vector3(0f, 0f, 0f));
            Vector3 ex = m.MultiplyPoint3x4(new Vector3(1f, 0f, 0f));
            Vector3 ey = m.MultiplyPoint3x4(new Vector3(0f, 1f, 0f));
            float a = ex.x - o.x, b = ey.x - o.x, c = ex.y - o.y, d = ey.y - o.y;
            float det = a * d - b * c;
            float px = screen.x - o.x, py = screen.y - o.y;
            float gx = px, gy = py;
            if (Math.Abs(det) > 1e-8f) { gx = (d * px - b * py) / det; gy = (-c * px + a * py) / det; }
            return new Vector2(gx - OffsetX, gy - OffsetY);
        }

        internal static void PushScroll(Rect position, Vector2 scroll, Rect viewRect, Rect screenClip)
        {
            float ox = OffsetX + position.x - scroll.x - viewRect.x;
            float oy = OffsetY + position.y - scroll.y - viewRect.y;
            stack.Add(new Frame_ { Clip = screenClip, Ox = ox, Oy = oy });
        }

        internal static void PopScroll()
        {
            if (stack.Count > 0) stack.RemoveAt(stack.Count - 1);
        }

        internal static void Record(string kind, Rect position, string text)
        {
            Event e = Event.current;
            if (recording == null || e == null || e.type != EventType.Repaint) return;
            Rect r = ToScreen(position, out bool visible);
            if (!visible) return;
            recording.Add(new ScreenElement { Kind = kind, Rect = r, Enabled = GUI.enabled, Text = text ?? "" });
        }
    }
}
