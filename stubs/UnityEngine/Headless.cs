// Stand-in for the game engine (headless): the stand-in's own calls that the host and tests use to start the game, run frames, feed input and read the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public sealed class ScreenElement
    {
        public string Kind;
        public Rect Rect;
        public bool Enabled;
        public string Text;

        public override string ToString()
        {
            var ci = CultureInfo.InvariantCulture;
            string text = (Text ?? "").Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\"", "\\\"");
            return string.Format(ci, "{0} ({1:0.#}, {2:0.#}, {3:0.#}, {4:0.#}) {5} \"{6}\"",
                Kind, Rect.x, Rect.y, Rect.width, Rect.height, Enabled ? "enabled" : "disabled", text);
        }
    }

    public static class Headless
    {
        const int TouchFinger = 0;

        public static void Start(string dataPath = null, bool mobile = false, SystemLanguage? language = null)
        {
            Application.persistentDataPath = dataPath; // null: a fresh temporary folder
            Application.isMobilePlatform = mobile;
            Application.systemLanguage = language ?? SystemLanguage.English;
            Engine.StartUp(null);
        }

        public static void Frame() => Engine.Frame();

        public static void Wait(float seconds)
        {
            int n = (int)Math.Round(seconds * 60.0);
            for (int i = 0; i < n; i++) Engine.Frame();
        }

        public static IReadOnlyList<ScreenElement> Screen => IMGUI.LastScreen;

        public static string ScreenText()
        {
            var sb = new StringBuilder();
            foreach (ScreenElement e in IMGUI.LastScreen) sb.Append(e).Append('\n');
            return sb.ToString();
        }

        public static bool Click(string text)
        {
            text = text ?? "";
            ScreenElement hit = null;
            foreach (ScreenElement e in IMGUI.LastScreen)
                if (e.Kind == "button" && e.Enabled && Shows(e, text)) { hit = e; break; }
            // A label drawn over an image-less button: an enabled one showing TEXT as whole words
            // ("PLAY" in "▶  PLAY", not in "LOCAL PLAYER") comes before any that merely contains it.
            if (hit == null)
                foreach (ScreenElement e in IMGUI.LastScreen)
                    if (e.Enabled && System.Text.RegularExpressions.Regex.IsMatch(e.Text ?? "", @"(?<!\w)" + System.Text.RegularExpressions.Regex.Escape(text) + @"(?!\w)", System.Text.RegularExpressions.RegexOptions.IgnoreCase)) { hit = e; break; }
            if (hit == null)
                foreach (ScreenElement e in IMGUI.LastScreen)
                    if (Shows(e, text)) { hit = e; break; }
            if (hit == null) return false;
            Click(hit.Rect.x + hit.Rect.width / 2f, hit.Rect.y + hit.Rect.height / 2f);
            return true;
        }

        static bool Shows(ScreenElement e, string text) =>
            (e.Text ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;

        public static void Click(float x, float y)
        {
            var p = new Vector2(x, y);
            Input.WarpMouseInternal(p);
            IMGUI.QueueMouse(EventType.MouseDown, p, new Vector2(0f, 0f));
            IMGUI.QueueMouse(EventType.MouseUp, p, new Vector2(0f, 0f));
            Engine.Frame();
            Engine.Frame();
        }

        // Mouse-wheel scroll at a point (wheel up > 0), one frame; not a host command.
        internal static void Scroll(float x, float y, float delta)
        {
            var p = new Vector2(x, y);
            Input.WarpMouseInternal(p);
            Input.SetScrollInternal(new Vector2(0f, delta));
            IMGUI.QueueMouse(EventType.ScrollWheel, p, new Vector2(0f, delta));
            Engine.Frame();
        }

        public static void Key(KeyCode k)
        {
            Input.PressKeyInternal(k);
            IMGUI.QueueKey(k, Input.CharFor(k));
            try { Engine.Frame(); }
            finally { Input.ReleaseKeyInternal(k); }
        }

        public static void Hold(float seconds, params KeyCode[] keys)
        {
            keys = keys ?? new KeyCode[0];
            foreach (KeyCode k in keys) { Input.PressKeyInternal(k); IMGUI.QueueKey(k, Input.CharFor(k)); }
            try
            {
                int n = Math.Max(1, (int)Math.Round(seconds * 60.0));
                for (int i = 0; i < n; i++) Engine.Frame();
            }
            finally { foreach (KeyCode k in keys) Input.ReleaseKeyInternal(k); }
        }

        public static void Type(string text)
        {
            foreach (char c in text ?? "")
            {
                KeyCode k = Input.KeyFor(c);
                if (k != KeyCode.None) Input.PressKeyInternal(k);
                IMGUI.QueueKey(k, c == '\r' ? '\n' : c);
                try { Engine.Frame(); }
                finally { if (k != KeyCode.None) Input.ReleaseKeyInternal(k); }
            }
        }

        public static void Touch(float x, float y, float seconds)
        {
            var p = new Vector2(x, y);
            int n = Math.Max(1, (int)Math.Round(seconds * 60.0));
            Input.SetTouchInternal(TouchFinger, p, TouchPhase.Began);
            Input.WarpMouseInternal(p);
            IMGUI.QueueMouse(EventType.MouseDown, p, new Vector2(0f, 0f));
            for (int i = 0; i < n; i++) Engine.Frame(); // held: Stationary after the first frame
            Input.SetTouchInternal(TouchFinger, p, TouchPhase.Ended);
            IMGUI.QueueMouse(EventType.MouseUp, p, new Vector2(0f, 0f));
            Engine.Frame();
            Engine.Frame();
        }

        public static void Drag(float x1, float y1, float x2, float y2, float seconds)
        {
            var a = new Vector2(x1, y1);
            var b = new Vector2(x2, y2);
            int n = Math.Max(1, (int)Math.Round(seconds * 60.0));
            Input.SetTouchInternal(TouchFinger, a, TouchPhase.Began);
            Input.WarpMouseInternal(a);
            IMGUI.QueueMouse(EventType.MouseDown, a, new Vector2(0f, 0f));
            Engine.Frame();
            Vector2 last = a;
            for (int i = 1; i <= n; i++)
            {
                float t = (float)i / n;
                var p = new Vector2(x1 + (x2 - x1) * t, y1 + (y2 - y1) * t);
                Input.SetTouchInternal(TouchFinger, p, TouchPhase.Moved);
                Input.SetMouseInternal(p);
                IMGUI.QueueMouse(EventType.MouseDrag, p, p - last);
                last = p;
                Engine.Frame();
            }
            Input.SetTouchInternal(TouchFinger, b, TouchPhase.Ended);
            IMGUI.QueueMouse(EventType.MouseUp, b, new Vector2(0f, 0f));
            Engine.Frame();
            Engine.Frame();
        }

        public static string Find(string name)
        {
            var sb = new StringBuilder();
            var seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            var ci = CultureInfo.InvariantCulture;
            foreach (Component c in Engine.Components.ToArray())
            {
                if (!c) continue;
                GameObject go = c.gameObject;
                if (!go || go.name != name || !seen.Add(go)) continue;
                string active = go.activeInHierarchy ? "active" : go.activeSelf ? "inactive (parent inactive)" : "inactive";
                Vector3 p = go.transform.position;
                sb.Append(PathOf(go.transform)).Append(' ').Append(active)
                  .Append(string.Format(ci, " ({0:0.00}, {1:0.00}, {2:0.00})", p.x, p.y, p.z)).Append('\n');
            }
            return sb.ToString();
        }

        static string PathOf(Transform t)
        {
            var parts = new List<string>();
            for (Transform x = t; x; x = x.parent) parts.Add(x.gameObject.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        public static void Quit() => Engine.Quit();
    }
}
