// Stand-in for Unity's immediate-mode GUI (IMGUI): not the renderer. The input pass hands the
// pending click or typed text to the first control it fits; the repaint pass records what is drawn
// as lines of text: the window title, a line per control in a vertical group, one line per
// horizontal group (controls two spaces apart, a leading Space indenting it), a label as its text,
// a button as [text], a text field as {text}, and the colour of a control drawn while GUI.color
// (else GUI.backgroundColor) is not white as #RRGGBB.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }

        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
    }

    public class GUILayoutOption
    {
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        internal static List<string> lines = new List<string>();
        internal static bool repaint;

        sealed class Group
        {
            public bool horizontal;
            public bool leading = true;
            public string indent = string.Empty;
            public readonly StringBuilder line = new StringBuilder();
        }

        static readonly Stack<Group> groups = new Stack<Group>();

        internal static void BeginPass(bool repaint)
        {
            GUI.repaint = repaint;
            lines = new List<string>();
            groups.Clear();
            color = Color.white;
            backgroundColor = Color.white;
        }

        public static void DragWindow(Rect position) { }

        internal static void Title(string text)
        {
            if (repaint) lines.Add(text);
        }

        internal static void Begin(bool horizontal)
        {
            if (groups.Count > 0) Flush(groups.Peek());
            groups.Push(new Group { horizontal = horizontal });
        }

        internal static void End()
        {
            if (groups.Count > 0) Flush(groups.Pop());
        }

        internal static void Space(float pixels)
        {
            if (groups.Count == 0) return;
            Group group = groups.Peek();
            // Nine pixels of leading space indent the line by one character.
            if (group.horizontal && group.leading) group.indent += new string(' ', (int)(pixels / 9f));
        }

        internal static void Control(string text)
        {
            if (!repaint) return;
            if (!color.IsWhite) text += " " + color.Hex;
            else if (!backgroundColor.IsWhite) text += " " + backgroundColor.Hex;

            if (groups.Count == 0 || !groups.Peek().horizontal)
            {
                lines.Add(text);
                return;
            }

            Group group = groups.Peek();
            group.leading = false;
            if (group.line.Length > 0) group.line.Append("  ");
            group.line.Append(text);
        }

        static void Flush(Group group)
        {
            group.leading = false;
            if (group.line.Length == 0) return;
            lines.Add(group.indent + group.line);
            group.line.Clear();
        }

        /// <summary>The input pass gives the pending click to the first button showing its label.</summary>
        internal static bool Clicked(string label)
        {
            if (repaint || Engine.pendingClick != label) return false;
            Engine.pendingClick = null;
            return true;
        }

        internal static string Typed(string text)
        {
            if (repaint || Engine.pendingText == null) return text;
            text = Engine.pendingText;
            Engine.pendingText = null;
            return text;
        }
    }

    public static class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options)
        {
            GUI.Title(text);
            GUI.Begin(horizontal: false);
            func(id);
            GUI.End();
            return screenRect;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) => GUI.Begin(horizontal: true);
        public static void EndHorizontal() => GUI.End();
        public static void BeginVertical(params GUILayoutOption[] options) => GUI.Begin(horizontal: false);
        public static void EndVertical() => GUI.End();

        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
            params GUILayoutOption[] options)
        {
            GUI.Begin(horizontal: false);
            return scrollPosition;
        }

        public static void EndScrollView() => GUI.End();

        public static void Space(float pixels) => GUI.Space(pixels);
        public static void FlexibleSpace() { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Control(text);

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Control("[" + text + "]");
            return GUI.Clicked(text);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            text = GUI.Typed(text);
            GUI.Control("{" + text + "}");
            return text;
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }
}
