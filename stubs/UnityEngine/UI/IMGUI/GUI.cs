// Stands in for Unity's immediate-mode GUI (IMGUI): draws nothing; records what each OnGUI pass shows, and a console `tap LABEL` makes the next pass's Button or Toggle of that label report a click.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12,
        ValidateCommand = 13, ExecuteCommand = 14, ContextClick = 16, MouseEnterWindow = 20, MouseLeaveWindow = 21,
    }

    public sealed class Event
    {
        public EventType type { get; set; }

        public KeyCode keyCode { get; set; }

        public Vector2 mousePosition { get; set; }

        /// <summary>The event of the OnGUI pass in progress; null outside OnGUI.</summary>
        public static Event current { get; set; }

        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;

        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            richText = other.richText;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }

        public string name { get; set; } = "";

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public bool richText { get; set; }

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public bool wordWrap { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        public static GUIStyle none => new GUIStyle();
    }

    public class GUIContent
    {
        public GUIContent() { }

        public GUIContent(string text) { this.text = text; }

        public string text { get; set; } = "";

        public static GUIContent none => new GUIContent();
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new GUIStyle { name = "label", wordWrap = true };

        public GUIStyle button { get; set; } = new GUIStyle { name = "button", alignment = TextAnchor.MiddleCenter };

        public GUIStyle box { get; set; } = new GUIStyle { name = "box", alignment = TextAnchor.UpperCenter };

        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
    }

    public sealed class GUILayoutOption
    {
    }

    /// <summary>What the OnGUI passes show and the labels the console has tapped.</summary>
    internal static class IMGUIState
    {
        public struct Shown
        {
            public string kind;
            public string text;
        }

        static List<Shown> s_Current = new List<Shown>();
        static List<Shown> s_LastPass = new List<Shown>();
        static readonly List<string> s_Taps = new List<string>();
        static readonly List<string> s_PendingTaps = new List<string>();
        static int s_LastPassFrame = -1;

        public static void Install()
        {
            StandIn.Host.OnGUIPass = Pass;
        }

        /// <summary>
        /// Wraps one frame's OnGUI calls, which come after LateUpdate: first the canvas update of that frame, then the
        /// pass with a fresh event (a key pressed this frame, else Repaint) and the taps queued since the last pass.
        /// </summary>
        static void Pass(Action runOnGUI)
        {
            try { Canvas.UpdateCanvases(); }
            catch (Exception error) { Debug.LogException(error); }
            s_Taps.Clear();
            s_Taps.AddRange(s_PendingTaps);
            s_PendingTaps.Clear();
            s_Current = new List<Shown>();
            var e = new Event { type = EventType.Repaint, mousePosition = Input.mousePosition };
            foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
            {
                if (key == KeyCode.None || key.ToString().StartsWith("Mouse") || key.ToString().StartsWith("Joystick") || !Input.GetKeyDown(key)) continue;
                e.type = EventType.KeyDown;
                e.keyCode = key;
                break;
            }
            GUI.matrix = Matrix4x4.identity;
            GUI.color = Color.white;
            try
            {
                Event.current = e;
                runOnGUI();
            }
            finally
            {
                Event.current = null;
                s_Taps.Clear();
                s_LastPass = s_Current;
                s_LastPassFrame = Time.frameCount;
            }
        }

        /// <summary>Records a shown item; for a control, true if a tap of its label is due (the tap is then used up).</summary>
        public static bool Show(string kind, string text, bool control)
        {
            text ??= "";
            if (Event.current == null) return false;
            s_Current.Add(new Shown { kind = kind, text = text });
            if (!control) return false;
            int index = s_Taps.FindIndex(t => Matches(t, text));
            if (index < 0) return false;
            s_Taps.RemoveAt(index);
            return true;
        }

        static bool Matches(string tapped, string label) =>
            string.Equals(tapped.Trim(), label.Trim(), StringComparison.OrdinalIgnoreCase) ||
            string.Equals(tapped.Trim(), StripTags(label).Trim(), StringComparison.OrdinalIgnoreCase);

        static string StripTags(string s) => UI.TextMeasure.Visible(s, true, null);

        /// <summary>What the last OnGUI pass showed, if it ran on the last frame.</summary>
        public static List<Shown> LastPass => s_LastPassFrame >= Time.frameCount - 1 ? s_LastPass : new List<Shown>();

        /// <summary>Queues a tap for the next pass when the last pass showed a Button or Toggle of that label.</summary>
        public static bool QueueTap(string label)
        {
            foreach (var shown in LastPass)
            {
                if ((shown.kind == "Button" || shown.kind == "Toggle") && Matches(label, shown.text))
                {
                    s_PendingTaps.Add(label);
                    return true;
                }
            }
            return false;
        }
    }

    public class GUI
    {
        static GUISkin s_Skin;

        public static GUISkin skin
        {
            get => s_Skin != null ? s_Skin : (s_Skin = ScriptableObject.CreateInstance<GUISkin>());
            set => s_Skin = value;
        }

        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text) => IMGUIState.Show("Label", text, false);

        public static void Label(Rect position, string text, GUIStyle style) => IMGUIState.Show("Label", text, false);

        public static void Box(Rect position, GUIContent content) => IMGUIState.Show("Box", content?.text, false);

        public static void Box(Rect position, string text) => IMGUIState.Show("Box", text, false);

        public static bool Button(Rect position, string text) => IMGUIState.Show("Button", text, true);

        public static bool Button(Rect position, string text, GUIStyle style) => IMGUIState.Show("Button", text, true);

        public static void DrawTexture(Rect position, Texture image) { }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
    }

    public class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) => IMGUIState.Show("Label", text, false);

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => IMGUIState.Show("Label", text, false);

        public static bool Button(string text, params GUILayoutOption[] options) => IMGUIState.Show("Button", text, true);

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => IMGUIState.Show("Button", text, true);

        public static void Space(float pixels) { }

        public static void BeginArea(Rect screenRect) { }

        public static void BeginArea(Rect screenRect, GUIStyle style) { }

        public static void EndArea() { }
    }

    public class GUIUtility
    {
        /// <summary>The clipboard, kept in memory.</summary>
        public static string systemCopyBuffer { get; set; } = "";

        /// <summary>Turns later GUI drawing by angle degrees around the pivot (screen point).</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
            GUI.matrix = Matrix4x4.Translate(pivot) * Matrix4x4.Rotate(Quaternion.Euler(0f, 0f, angle)) * Matrix4x4.Translate(-pivot) * GUI.matrix;
        }
    }
}
