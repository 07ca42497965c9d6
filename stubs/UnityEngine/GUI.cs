// Stand-in for the engine's immediate-mode GUI (UnityEngine): GUI, GUILayout, GUIStyle; nothing is drawn: each OnGUI pass lays
// its windows, scroll views, labels, buttons and fields out as lines (EngineHost.GUIControls); a host press or typing answers once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill }
    public enum FontStyle { Normal }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }
    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public static GUIStyle none { get { return new GUIStyle(); } }
    }
    public class GUIContent
    {
        public GUIContent() { }
        public static GUIContent none { get { return new GUIContent(); } }
    }
    public sealed class GUILayoutOption { internal readonly float value; internal GUILayoutOption(float v) { value = v; } }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        // The pass being laid out (a line a control, indented by the windows and scroll views it is in) and the last one laid out.
        internal static List<string> s_pass = new List<string>(), s_lastPass = new List<string>();
        static int s_indent;
        static string s_press, s_fieldLabel, s_typed, s_lastLabel;
        static bool s_taken;

        internal static void BeginPass(string press, string fieldLabel, string typed)
        {
            s_pass = new List<string>();
            s_indent = 0;
            s_press = press; s_fieldLabel = fieldLabel; s_typed = typed; s_lastLabel = null; s_taken = false;
        }

        /// <summary>Ends the pass; true when its press or typing was taken.</summary>
        internal static bool EndPass() { s_lastPass = s_pass; return s_taken; }

        internal static void LayOut(string kind, string text)
        {
            s_pass.Add(new string(' ', s_indent * 2) + kind + (text == null ? "" : " \"" + text + "\""));
            s_lastLabel = kind == "label" ? text : null;
        }

        internal static void Indent(int by) { s_indent = Math.Max(0, s_indent + by); }

        internal static bool Button(string text)
        {
            LayOut("button", text);
            if (s_taken || text?.Trim() != s_press?.Trim()) return false;
            return s_taken = true;
        }

        internal static string TextField(string text, int maxLength)
        {
            if (!s_taken && s_fieldLabel != null && s_lastLabel == s_fieldLabel)
            {
                text = s_typed.Length > maxLength ? s_typed.Substring(0, maxLength) : s_typed;
                s_taken = true;
            }
            LayOut("field", text);
            return text;
        }

        /// <summary>
        /// Only stored in this stub, so Button and TextField still answer while it is false.
        /// Unity's disabled controls ignore input.
        /// </summary>
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static void Label(Rect position, string text) { LayOut("label", text); }
        public static void Label(Rect position, string text, GUIStyle style) { LayOut("label", text); }
        /// <summary>
        /// In this stub a texture or GUIContent label is neither drawn nor laid out as a line, so
        /// it never appears in s_pass.
        /// </summary>
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        /// <summary>
        /// This does nothing here, while Unity lets the user drag the window by that area.
        /// </summary>
        public static void DragWindow(Rect position) { }

        /// <summary>The window's contents are laid out at once, inside it; it keeps its rect.</summary>
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            LayOut("window", text);
            Indent(1);
            func(id);
            Indent(-1);
            return clientRect;
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// The layout ignores these options in this stub.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(height); }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.LayOut("label", text); }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.LayOut("label", text); }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Button(text); }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUI.TextField(text, maxLength); }
        /// <summary>
        /// This returns the given position unchanged, whereas Unity returns the position after the
        /// user scrolls.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { GUI.LayOut("scroll view", null); GUI.Indent(1); return scrollPosition; }
        public static void EndScrollView() { GUI.Indent(-1); }
    }
}
