// Stand-in for the engine's immediate-mode GUI (UnityEngine): GUI, GUILayout, GUIStyle; nothing is drawn, fields keep their text.
using System;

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
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DragWindow(Rect position) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(height); }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return text; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
    }
}
