// Stands in for Unity's legacy UnityEngine.Input and KeyCode: keys come from Host.SetKey and the console's `key` verb.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Delete = 127, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
        KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        F13 = 294, F14 = 295, F15 = 296,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47, Colon = 58, Semicolon = 59, Less = 60, Equals = 61,
        Greater = 62, Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95,
        BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110,
        O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightMeta = 309, RightCommand = 309, RightApple = 309, LeftMeta = 310, LeftCommand = 310,
        LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
        JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333,
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }
    public enum IMECompositionMode { Auto, On, Off }
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public static class Input
    {
        static readonly object s_Lock = new object();
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_PendingUp = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_HeldThisFrame = new HashSet<KeyCode>();
        static string s_PendingString = "", s_String = "";
        internal static Vector2 s_MousePosition = new Vector2(960f, 540f);

        internal static bool TryParseKey(string name, out KeyCode code)
        {
            code = KeyCode.None;
            if (string.IsNullOrEmpty(name)) return false;
            string n = name.Trim();
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            if (Enum.TryParse(n, true, out code) && Enum.IsDefined(typeof(KeyCode), code)) return true;
            switch (n.ToLowerInvariant().Replace(" ", "").Replace("_", ""))
            {
                case "up": code = KeyCode.UpArrow; return true;
                case "down": code = KeyCode.DownArrow; return true;
                case "left": code = KeyCode.LeftArrow; return true;
                case "right": code = KeyCode.RightArrow; return true;
                case "enter": code = KeyCode.Return; return true;
                case "esc": code = KeyCode.Escape; return true;
                case "leftctrl": case "ctrl": case "control": code = KeyCode.LeftControl; return true;
                case "rightctrl": code = KeyCode.RightControl; return true;
                case "shift": code = KeyCode.LeftShift; return true;
                case "alt": code = KeyCode.LeftAlt; return true;
                case "mouse": code = KeyCode.Mouse0; return true;
                case "[0]": case "[1]": case "[2]": case "[3]": case "[4]": case "[5]": case "[6]": case "[7]": case "[8]": case "[9]":
                    code = KeyCode.Keypad0 + (n[1] - '0'); return true;
                case "[+]": code = KeyCode.KeypadPlus; return true;
                case "[-]": code = KeyCode.KeypadMinus; return true;
                case "[enter]": code = KeyCode.KeypadEnter; return true;
            }
            if (n.StartsWith("digit", StringComparison.OrdinalIgnoreCase) && n.Length == 6 && char.IsDigit(n[5])) { code = KeyCode.Alpha0 + (n[5] - '0'); return true; }
            if (n.StartsWith("numpad", StringComparison.OrdinalIgnoreCase) && n.Length == 7 && char.IsDigit(n[6])) { code = KeyCode.Keypad0 + (n[6] - '0'); return true; }
            return false;
        }

        internal static void SetKeyState(KeyCode code, bool down)
        {
            lock (s_Lock)
            {
                if (down)
                {
                    if (s_Held.Add(code))
                    {
                        s_PendingDown.Add(code);
                        char c = CharOf(code);
                        if (c != '\0') s_PendingString += c;
                    }
                }
                else if (s_Held.Remove(code)) s_PendingUp.Add(code);
            }
        }

        /// <summary>
        /// Letters always give lowercase characters here, because Shift and Caps Lock are ignored.
        /// Keys other than letters, digits, Space, Enter and Backspace add nothing to inputString.
        /// Unity's inputString holds the characters actually typed, including uppercase letters and
        /// symbols.
        /// </summary>
        static char CharOf(KeyCode code)
        {
            if (code >= KeyCode.A && code <= KeyCode.Z) return (char)('a' + (code - KeyCode.A));
            if (code >= KeyCode.Alpha0 && code <= KeyCode.Alpha9) return (char)('0' + (code - KeyCode.Alpha0));
            if (code == KeyCode.Space) return ' ';
            if (code == KeyCode.Return || code == KeyCode.KeypadEnter) return '\n';
            if (code == KeyCode.Backspace) return '\b';
            return '\0';
        }

        // at the start of each frame: presses and releases since the last frame become this frame's Down/Up
        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                s_Down = new HashSet<KeyCode>(s_PendingDown);
                s_Up = new HashSet<KeyCode>(s_PendingUp);
                s_HeldThisFrame = new HashSet<KeyCode>(s_Held);
                s_PendingDown.Clear();
                s_PendingUp.Clear();
                s_String = s_PendingString;
                s_PendingString = "";
            }
        }

        internal static void ResetState()
        {
            lock (s_Lock)
            {
                s_Held.Clear(); s_PendingDown.Clear(); s_PendingUp.Clear();
                s_Down = new HashSet<KeyCode>(); s_Up = new HashSet<KeyCode>(); s_HeldThisFrame = new HashSet<KeyCode>();
                s_PendingString = s_String = "";
                s_MousePosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            }
        }

        internal static bool Held(KeyCode k) { lock (s_Lock) return s_HeldThisFrame.Contains(k) || s_Down.Contains(k); }
        internal static bool Pressed(KeyCode k) { lock (s_Lock) return s_Down.Contains(k); }
        internal static bool Released(KeyCode k) { lock (s_Lock) return s_Up.Contains(k); }

        static KeyCode Named(string name)
        {
            if (TryParseKey(name, out var k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        public static bool GetKey(KeyCode key) => Held(key);
        public static bool GetKey(string name) => Held(Named(name));
        public static bool GetKeyDown(KeyCode key) => Pressed(key);
        public static bool GetKeyDown(string name) => Pressed(Named(name));
        public static bool GetKeyUp(KeyCode key) => Released(key);
        public static bool GetKeyUp(string name) => Released(Named(name));

        public static bool GetMouseButton(int button) => Held(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => Pressed(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => Released(KeyCode.Mouse0 + button);

        /// <summary>
        /// Button names and their keys are fixed in code here, so any other name throws. Unity
        /// reads both the names and their bindings from the project's Input Manager settings.
        /// </summary>
        static KeyCode[] ButtonKeys(string buttonName)
        {
            switch (buttonName)
            {
                case "Jump": return new[] { KeyCode.Space };
                case "Fire1": return new[] { KeyCode.LeftControl, KeyCode.Mouse0 };
                case "Fire2": return new[] { KeyCode.LeftAlt, KeyCode.Mouse1 };
                case "Fire3": return new[] { KeyCode.LeftShift, KeyCode.Mouse2 };
                case "Submit": return new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space };
                case "Cancel": return new[] { KeyCode.Escape };
                case "Horizontal": return new[] { KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D };
                case "Vertical": return new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.W, KeyCode.S };
                default: throw new ArgumentException("Input Button " + buttonName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
            }
        }
        public static bool GetButton(string buttonName) => ButtonKeys(buttonName).Any(Held);
        public static bool GetButtonDown(string buttonName) => ButtonKeys(buttonName).Any(Pressed);
        public static bool GetButtonUp(string buttonName) => ButtonKeys(buttonName).Any(Released);

        /// <summary>
        /// In this stub GetAxis returns the raw value with no smoothing, so keyboard axes jump
        /// straight between -1, 0 and 1. Unity's GetAxis eases keyboard axes toward their target
        /// over several frames, using the sensitivity and gravity set in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return (Held(KeyCode.RightArrow) || Held(KeyCode.D) ? 1f : 0f) - (Held(KeyCode.LeftArrow) || Held(KeyCode.A) ? 1f : 0f);
                case "Vertical": return (Held(KeyCode.UpArrow) || Held(KeyCode.W) ? 1f : 0f) - (Held(KeyCode.DownArrow) || Held(KeyCode.S) ? 1f : 0f);
                // These mouse axes always read 0 here. In Unity they report how far the mouse
                // moved or the wheel scrolled during the frame.
                case "Mouse X": case "Mouse Y": case "Mouse ScrollWheel": return 0f;
                case "Jump": case "Fire1": case "Fire2": case "Fire3": case "Submit": case "Cancel": return GetButton(axisName) ? 1f : 0f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.\n To change the input settings use: Edit -> Settings -> Input");
            }
        }
        public static void ResetInputAxes() { lock (s_Lock) { s_Held.Clear(); s_HeldThisFrame.Clear(); s_Down.Clear(); s_Up.Clear(); } }

        public static bool anyKey { get { lock (s_Lock) return s_HeldThisFrame.Count > 0 || s_Down.Count > 0; } }
        public static bool anyKeyDown { get { lock (s_Lock) return s_Down.Count > 0; } }
        public static string inputString { get { lock (s_Lock) return s_String; } }
        public static Vector3 mousePosition => new Vector3(s_MousePosition.x, s_MousePosition.y, 0f);
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool mousePresent => true;

        public static int touchCount => 0;
        public static Touch[] touches => Array.Empty<Touch>();
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");
        public static bool touchSupported => false;
        public static bool touchPressureSupported => false;
        public static bool stylusTouchSupported => false;
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool backButtonLeavesApp { get; set; }
        public static Vector3 acceleration => Vector3.zero;
        public static int accelerationEventCount => 0;
        public static DeviceOrientation deviceOrientation => DeviceOrientation.Unknown;
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static string compositionString => "";
        public static bool imeIsSelected => false;
        public static Vector2 compositionCursorPos { get; set; }
        public static bool compensateSensors { get; set; }
        public static string[] GetJoystickNames() => Array.Empty<string>();
    }
}
