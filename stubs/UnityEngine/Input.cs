// Stand-in for the game engine (headless): keyboard, axes, mouse scroll and touch input, set by the host or tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        internal Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
        {
            this.fingerId = fingerId; this.position = position; this.deltaPosition = deltaPosition; this.phase = phase;
        }
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly List<Touch> touches = new List<Touch>();
        static Vector2 scroll;
        static Vector2 mouseDelta; // GUI coordinates (y down), this frame

        // Last known mouse position in GUI coordinates (top-left origin).
        internal static Vector2 MousePositionInternal { get; set; }

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector2 mouseScrollDelta => scroll;
        public static int touchCount => touches.Count;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= touches.Count) throw new ArgumentException("Index out of bounds.");
            return touches[index];
        }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>
        /// This stub knows only "Jump", which it reads from the Space key, and gives false for
        /// every other name. Unity reads its buttons from the Input Manager and throws an
        /// ArgumentException for a name that is not set up.
        /// </summary>
        public static bool GetButtonDown(string buttonName)
        {
            if (buttonName == "Jump") return down.Contains(KeyCode.Space);
            return false;
        }

        /// <summary>
        /// These axes are fixed in code, not read from the Input Manager. Each key axis is -1, 0 or
        /// 1, and holding both directions cancels to 0. Each mouse axis is a tenth of this frame's
        /// pixel movement, with y flipped so that up is positive. An unknown name throws, as it
        /// does in Unity.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
                case "Vertical": return Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
                case "Mouse X": return mouseDelta.x * 0.1f;
                case "Mouse Y": return -mouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return scroll.y * 0.1f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        static float Axis(KeyCode neg1, KeyCode neg2, KeyCode pos1, KeyCode pos2)
        {
            float v = 0f;
            if (held.Contains(neg1) || held.Contains(neg2)) v -= 1f;
            if (held.Contains(pos1) || held.Contains(pos2)) v += 1f;
            return v;
        }

        internal static void ResetInternal()
        {
            held.Clear(); down.Clear(); touches.Clear();
            scroll = new Vector2(0f, 0f); mouseDelta = new Vector2(0f, 0f);
            MousePositionInternal = new Vector2(-1000f, -1000f);
            multiTouchEnabled = true;
        }

        // Called by the engine loop after the frame's IMGUI pass.
        internal static void EndFrameInternal()
        {
            down.Clear();
            scroll = new Vector2(0f, 0f); mouseDelta = new Vector2(0f, 0f);
            for (int i = touches.Count - 1; i >= 0; i--)
            {
                Touch t = touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) { touches.RemoveAt(i); continue; }
                touches[i] = new Touch(t.fingerId, t.position, new Vector2(0f, 0f), TouchPhase.Stationary);
            }
        }

        internal static void PressKeyInternal(KeyCode key)
        {
            if (held.Add(key)) down.Add(key);
        }

        internal static void ReleaseKeyInternal(KeyCode key) => held.Remove(key);

        internal static void SetMouseInternal(Vector2 guiPosition)
        {
            Vector2 old = MousePositionInternal;
            MousePositionInternal = guiPosition;
            if (old.x > -1000f) mouseDelta = mouseDelta + (guiPosition - old);
        }

        // Moves the mouse without counting the jump as a movement delta (a fresh press elsewhere).
        internal static void WarpMouseInternal(Vector2 guiPosition) => MousePositionInternal = guiPosition;

        internal static void SetScrollInternal(Vector2 delta) => scroll = scroll + delta;

        // Sets the state of one finger for this frame; position in GUI coordinates (converted to bottom-left).
        internal static void SetTouchInternal(int fingerId, Vector2 guiPosition, TouchPhase phase)
        {
            Vector2 p = new Vector2(guiPosition.x, Screen.height - guiPosition.y);
            for (int i = 0; i < touches.Count; i++)
            {
                if (touches[i].fingerId != fingerId) continue;
                touches[i] = new Touch(fingerId, p, phase == TouchPhase.Began ? new Vector2(0f, 0f) : p - touches[i].position, phase);
                return;
            }
            touches.Add(new Touch(fingerId, p, new Vector2(0f, 0f), phase));
        }

        // Character produced by a key (for key-down events); '\0' when none.
        internal static char CharFor(KeyCode key)
        {
            int k = (int)key;
            if (key >= KeyCode.A && key <= KeyCode.Z) return (char)k;
            if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (char)k;
            if (key >= KeyCode.Keypad0 && key <= KeyCode.Keypad9) return (char)('0' + (k - (int)KeyCode.Keypad0));
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter) return '\n';
            if (key == KeyCode.Backspace) return '\b';
            if (key == KeyCode.Tab) return '\t';
            if (k >= 32 && k < 127) return (char)k;
            return '\0';
        }

        // Key that types a character (None when there is none).
        internal static KeyCode KeyFor(char c)
        {
            if (c >= 'a' && c <= 'z') return (KeyCode)c;
            if (c >= 'A' && c <= 'Z') return (KeyCode)char.ToLowerInvariant(c);
            if (c >= '0' && c <= '9') return (KeyCode)c;
            if (c == '\n' || c == '\r') return KeyCode.Return;
            if (c == '\b') return KeyCode.Backspace;
            if (c == '\t') return KeyCode.Tab;
            if (c >= 32 && c < 127 && Enum.IsDefined(typeof(KeyCode), (int)c)) return (KeyCode)c;
            return KeyCode.None;
        }
    }
}
