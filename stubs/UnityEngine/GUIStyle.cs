// Stand-in for the game engine (headless): GUIStyle with a plain fixed text metric, GUIStyleState, GUISkin, GUIContent, RectOffset and the IMGUI enums.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextClipping { Overflow = 0, Clip = 1 }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class RectOffset
    {
        internal int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left; this.right = right; this.top = top; this.bottom = bottom;
        }
        internal int Horizontal => left + right;
        internal int Vertical => top + bottom;
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text { get; set; }
        public GUIContent(string text) { this.text = text ?? ""; }
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public class GUIStyle
    {
        static GUIStyle noneStyle;
        public static GUIStyle none => noneStyle ?? (noneStyle = new GUIStyle());

        public GUIStyleState normal { get; private set; } = new GUIStyleState();
        public GUIStyleState hover { get; private set; } = new GUIStyleState();
        public GUIStyleState active { get; private set; } = new GUIStyleState();
        public GUIStyleState focused { get; private set; } = new GUIStyleState();
        public TextAnchor alignment { get; set; }
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public TextClipping clipping { get; set; }
        public float fixedHeight { get; set; }
        public float fixedWidth { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        internal string name = "";

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            alignment = other.alignment; clipping = other.clipping;
            border = other.border?.Copy() ?? new RectOffset();
            margin = other.margin?.Copy() ?? new RectOffset();
            padding = other.padding?.Copy() ?? new RectOffset();
            fixedHeight = other.fixedHeight; fixedWidth = other.fixedWidth;
            fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; name = other.name;
        }

        internal float EffectiveFontSize => fontSize <= 0 ? 13f : fontSize;
        internal float CharWidth => EffectiveFontSize / 2f;
        internal float LineHeight => EffectiveFontSize * 1.2f;
        int PadH => padding == null ? 0 : padding.Horizontal;
        int PadV => padding == null ? 0 : padding.Vertical;

        /// <summary>
        /// At the default size, "ab\ncde" measures 3 × 6.5 = 19.5 wide and 2 × 15.6 = 31.2 tall,
        /// plus padding. The width comes from the character count of the longest line, not from any
        /// font.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string text = content?.text ?? "";
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * CharWidth + PadH, lines.Length * LineHeight + PadV);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            string text = content?.text ?? "";
            int lines = wordWrap ? WrapLineCount(text, width - PadH) : text.Split('\n').Length;
            return lines * LineHeight + PadV;
        }

        // Greedy word wrap with every character CharWidth wide; words longer than a line are broken.
        internal int WrapLineCount(string text, float width)
        {
            int perLine = Math.Max(1, (int)Math.Floor(width / CharWidth + 1e-4));
            int count = 0;
            foreach (string paragraph in text.Split('\n'))
            {
                int used = 0; count++;
                foreach (string raw in paragraph.Split(' '))
                {
                    int len = raw.Length;
                    int need = used == 0 ? len : used + 1 + len;
                    if (need <= perLine) { used = need; continue; }
                    if (used > 0) { count++; used = 0; }
                    while (len > perLine) { count++; len -= perLine; }
                    used = len;
                }
            }
            return Math.Max(1, count);
        }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = Named("box");
        public GUIStyle button { get; set; } = Named("button", TextAnchor.MiddleCenter);
        public GUIStyle horizontalSlider { get; set; } = Named("horizontalslider");
        public GUIStyle horizontalSliderThumb { get; set; } = Named("horizontalsliderthumb");
        public GUIStyle label { get; set; } = Named("label", TextAnchor.UpperLeft, true);
        public GUIStyle textField { get; set; } = Named("textfield");
        public GUIStyle verticalScrollbar { get; set; } = Named("verticalscrollbar");
        public GUIStyle verticalScrollbarDownButton { get; set; } = Named("verticalscrollbardownbutton");
        public GUIStyle verticalScrollbarThumb { get; set; } = Named("verticalscrollbarthumb");
        public GUIStyle verticalScrollbarUpButton { get; set; } = Named("verticalscrollbarupbutton");

        static GUIStyle Named(string n, TextAnchor anchor = TextAnchor.UpperLeft, bool wrap = false)
        {
            var s = new GUIStyle { alignment = anchor, wordWrap = wrap };
            s.name = n;
            s.normal.textColor = new Color(1f, 1f, 1f, 1f);
            return s;
        }

        static GUIStyle Copy(GUIStyle s) => s == null ? null : new GUIStyle(s);

        protected internal override Object CloneObject()
        {
            var c = (GUISkin)base.CloneObject();
            c.box = Copy(box); c.button = Copy(button); c.horizontalSlider = Copy(horizontalSlider);
            c.horizontalSliderThumb = Copy(horizontalSliderThumb); c.label = Copy(label); c.textField = Copy(textField);
            c.verticalScrollbar = Copy(verticalScrollbar); c.verticalScrollbarDownButton = Copy(verticalScrollbarDownButton);
            c.verticalScrollbarThumb = Copy(verticalScrollbarThumb); c.verticalScrollbarUpButton = Copy(verticalScrollbarUpButton);
            return c;
        }
    }
}
