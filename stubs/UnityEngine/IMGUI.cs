// Stand-in for the Unity engine (written for this project's host, not the real engine):
// immediate-mode GUI (GUI, styles, contents, textures), recording every draw with its screen rect.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Only the upper and middle rows of Unity's nine anchors are here, with no lower row; the
    /// values keep Unity's order, so a value divided by 3 gives its row and the value modulo 3
    /// gives its column.
    /// </summary>
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }
    public enum TextClipping { Overflow, Clip }
    public enum FilterMode { Point, Bilinear }
    /// <summary>
    /// Only four of Unity's event types, numbered 0 to 3 here and not with Unity's values; there is
    /// no Layout, MouseUp or key event, as each OnGUI phase here gets a single event.
    /// </summary>
    public enum EventType { MouseDown, ScrollWheel, Repaint, Used }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor, background = background };
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>A copy with its own states and offsets.</summary>
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize; alignment = other.alignment;
            richText = other.richText; wordWrap = other.wordWrap; clipping = other.clipping;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy();
            margin = other.margin.Copy(); padding = other.padding.Copy();
        }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; } = true;
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
    }

    public class GUISkin : Object
    {
        public GUIStyle box { get; set; } = Make(TextAnchor.UpperCenter, false, 4);
        public GUIStyle label { get; set; } = Make(TextAnchor.UpperLeft, true, 2);
        public GUIStyle button { get; set; } = Make(TextAnchor.MiddleCenter, false, 4);
        static GUIStyle Make(TextAnchor anchor, bool wrap, int pad)
        {
            var light = new Color(.9f, .9f, .9f);
            var s = new GUIStyle { alignment = anchor, wordWrap = wrap, padding = new RectOffset(pad, pad, pad, pad), margin = new RectOffset(4, 4, 4, 4) };
            foreach (var state in new[] { s.normal, s.hover, s.active, s.onNormal, s.onHover, s.onActive }) state.textColor = light;
            s.hover.textColor = s.onHover.textColor = Color.white;
            return s;
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text { get; set; } = "";
        public GUIContent(string text) { this.text = text; }
    }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        readonly int w, h;
        readonly Color[] pixels;
        public Texture2D(int width, int height) { w = width; h = height; pixels = new Color[width * height]; }
        /// <summary>Row 0 is the bottom row.</summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && x < w && y >= 0 && y < h) pixels[y * w + x] = color; }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>Nothing is uploaded anywhere; the pixels are already what GetPixels reads.</summary>
        public void Apply() { }
    }

    /// <summary>Thrown to leave OnGUI early; the loop swallows it.</summary>
    public sealed class ExitGUIException : Exception { }

    /// <summary>The one input event of an OnGUI phase (a mouse press, a key, the wheel, or a repaint).</summary>
    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; } = EventType.Repaint;
        public int button { get; set; }
        public void Use() => type = EventType.Used;
    }

    public static class GUI
    {
        static GUISkin defaultSkin, current;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get => current ?? (current = defaultSkin ?? (defaultSkin = new GUISkin())); set => current = value; }
        public static bool enabled { get; set; } = true;

        /// <summary>
        /// The style argument is ignored: only the kind, the rect and the text are recorded, while
        /// Unity draws the box with the style.
        /// </summary>
        public static void Box(Rect position, GUIContent content, GUIStyle style) => IMGUI.Record("box", position, content?.text, out _);

        /// <summary>
        /// Both Label overloads ignore the style and record only the rect and the text, while Unity
        /// lays the text out and draws it with the style's font size, alignment and wrapping.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => IMGUI.Record("label", position, content?.text, out _);

        /// <summary>True when the left button went down this frame with the pointer inside.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            if (!IMGUI.Record("button", position, content?.text, out var rect)) return false;
            var e = Event.current;
            // This fires on the press, within the same OnGUI call, whereas Unity's GUI.Button
            // returns true when the button is released over it; the style argument is ignored here
            // as well.
            if (!enabled || e == null || e.type != EventType.MouseDown || e.button != 0 || !IMGUI.Hit(rect)) return false;
            e.Use();
            return true;
        }

        /// <summary>Recorded with "grey" after it when every visible pixel of the picture is grey.</summary>
        public static void DrawTexture(Rect position, Texture image)
        {
            if (image == null || !IMGUI.Record("texture", position, null, out _)) return;
            if (image is Texture2D picture && picture.GetPixels().All(c => c.a <= 0f || c.r == c.g && c.g == c.b))
                IMGUI.lines[IMGUI.lines.Count - 1] += " grey";
        }

        /// <summary>Contents are offset by position - scroll and clipped to position; the wheel scrolls 20 px a notch.</summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) =>
            IMGUI.BeginScroll(position, scrollPosition, viewRect);
        /// <summary>
        /// This scroll view pair draws and records no scrollbars, and BeginScrollView ignores both
        /// alwaysShow flags, whereas Unity draws bars as those flags and the content size call for.
        /// </summary>
        public static void EndScrollView() => IMGUI.EndScroll();
    }

    /// <summary>The recorder behind GUI: GUI-space offsets and clips of open scroll views, and the draw list.</summary>
    internal static class IMGUI
    {
        internal static readonly List<string> lines = new List<string>();
        internal static Vector2 offset;
        static Rect? clip;
        static readonly Stack<(Vector2, Rect?)> scrolls = new Stack<(Vector2, Rect?)>();
        static bool wheelUsed;

        internal static void BeginPhase()
        {
            lines.Clear();
            wheelUsed = false;
            var e = new Event();
            for (int b = 0; b < 3; b++) if (Input.GetMouseButtonDown(b)) { e.type = EventType.MouseDown; e.button = b; break; }
            if (e.type == EventType.Repaint && Input.mouseScrollDelta.y != 0) e.type = EventType.ScrollWheel;
            Event.current = e;
        }
        internal static void BeginBehaviour()
        {
            GUI.matrix = Matrix4x4.identity;
            GUI.enabled = true;
            offset = Vector2.zero;
            clip = null;
            scrolls.Clear();
        }
        internal static void EndPhase() => Event.current = null;

        /// <summary>The pointer in GUI space before any scroll offset (GUI.matrix undone).</summary>
        internal static Vector2 PointerGui() => GUI.matrix.inverse.MultiplyPoint3x4(Input.pointer);
        internal static bool Hit(Rect guiRect)
        {
            var p = PointerGui();
            return (clip == null || clip.Value.Contains(p)) && guiRect.Contains(p);
        }

        /// <summary>Adds a line unless the rect lies fully outside the open scroll view; gives the GUI-space rect.</summary>
        internal static bool Record(string kind, Rect r, string text, out Rect guiRect)
        {
            guiRect = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
            if (clip != null && !clip.Value.Overlaps(guiRect)) return false;
            var a = GUI.matrix.MultiplyPoint3x4(new Vector3(guiRect.xMin, guiRect.yMin));
            var b = GUI.matrix.MultiplyPoint3x4(new Vector3(guiRect.xMax, guiRect.yMax));
            var screen = Rect.MinMaxRect(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Max(a.x, b.x), Math.Max(a.y, b.y));
            lines.Add($"gui {kind} {EngineLoop.Box(screen)}" + (text == null ? "" : " " + EngineLoop.Quote(text)));
            return true;
        }

        internal static Vector2 BeginScroll(Rect position, Vector2 scroll, Rect view)
        {
            var area = new Rect(position.x + offset.x, position.y + offset.y, position.width, position.height);
            var most = new Vector2(Math.Max(0, view.width - position.width), Math.Max(0, view.height - position.height));
            float wheel = Input.mouseScrollDelta.y;
            if (wheel != 0 && !wheelUsed && most.y > 0 && Hit(area)) { scroll.y -= wheel * 20f; wheelUsed = true; }
            scroll = new Vector2(Mathf.Clamp(scroll.x, 0, most.x), Mathf.Clamp(scroll.y, 0, most.y));
            scrolls.Push((offset, clip));
            clip = clip == null ? area : Intersect(clip.Value, area);
            offset = area.position - scroll;
            return scroll;
        }
        internal static void EndScroll()
        {
            if (scrolls.Count == 0) return;
            (offset, clip) = scrolls.Pop();
        }
        static Rect Intersect(Rect a, Rect b) =>
            Rect.MinMaxRect(Math.Max(a.xMin, b.xMin), Math.Max(a.yMin, b.yMin), Math.Max(Math.Max(a.xMin, b.xMin), Math.Min(a.xMax, b.xMax)),
                Math.Max(Math.Max(a.yMin, b.yMin), Math.Min(a.yMax, b.yMax)));
    }
}
