// Stands in for Unity's new Input System package (UnityEngine.InputSystem): Keyboard, Mouse, Pointer and Key, over the stand-in's key state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None = 0, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, AltGr = RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta,
        LeftWindows = LeftMeta, RightWindows = RightMeta, LeftApple = LeftMeta, RightApple = RightMeta,
        LeftCommand = LeftMeta, RightCommand = RightMeta, ContextMenu, Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        // KeyCode-like names, so that Enum.TryParse<Key>(keyCode.ToString()) finds the key
        Return = Enter, LeftControl = LeftCtrl, RightControl = RightCtrl, BackQuote = Backquote,
        Alpha0 = Digit0, Alpha1 = Digit1, Alpha2 = Digit2, Alpha3 = Digit3, Alpha4 = Digit4, Alpha5 = Digit5,
        Alpha6 = Digit6, Alpha7 = Digit7, Alpha8 = Digit8, Alpha9 = Digit9,
        Keypad0 = Numpad0, Keypad1 = Numpad1, Keypad2 = Numpad2, Keypad3 = Numpad3, Keypad4 = Numpad4, Keypad5 = Numpad5,
        Keypad6 = Numpad6, Keypad7 = Numpad7, Keypad8 = Numpad8, Keypad9 = Numpad9, KeypadEnter = NumpadEnter,
        KeypadPlus = NumpadPlus, KeypadMinus = NumpadMinus, KeypadMultiply = NumpadMultiply, KeypadDivide = NumpadDivide,
        KeypadPeriod = NumpadPeriod, KeypadEquals = NumpadEquals, Numlock = NumLock, Print = PrintScreen,
    }

    public abstract class InputControl
    {
        public string name { get; protected set; } = "";
        public string displayName => name;
        public InputDevice device { get; internal set; }
        public abstract object ReadValueAsObject();
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public override object ReadValueAsObject() => ReadValue();
    }

    public class ButtonControl : InputControl<float>
    {
        readonly KeyCode m_Code;
        internal ButtonControl(KeyCode code, string name) { m_Code = code; this.name = name; }
        public virtual bool isPressed => Input.Held(m_Code);
        public virtual bool wasPressedThisFrame => Input.Pressed(m_Code);
        public virtual bool wasReleasedThisFrame => Input.Released(m_Code);
        public override float ReadValue() => isPressed ? 1f : 0f;
    }

    public class KeyControl : ButtonControl
    {
        /// <summary>
        /// Where a Key value has several names, such as Enter and Return, .NET's ToString may
        /// return any of them, so the name here can be an alias like "return" where the Input
        /// System names the control "enter".
        /// </summary>
        internal KeyControl(Key key, KeyCode code) : base(code, key.ToString().ToLowerInvariant()) { keyCode = key; }
        public Key keyCode { get; }
        /// <summary>
        /// Always 0 here, where the Input System reports the key's platform scan code.
        /// </summary>
        public int scanCode => 0;
    }

    public class Vector2Control : InputControl<Vector2>
    {
        readonly Func<Vector2> m_Read;
        internal Vector2Control(string name, Func<Vector2> read) { this.name = name; m_Read = read; }
        public override Vector2 ReadValue() => m_Read();
        /// <summary>
        /// Each read builds a new AxisControl with no name or device, where the Input System gives
        /// the same child control every time.
        /// </summary>
        public AxisControl x => new AxisControl(() => m_Read().x);
        public AxisControl y => new AxisControl(() => m_Read().y);
    }

    public class AxisControl : InputControl<float>
    {
        readonly Func<float> m_Read;
        internal AxisControl(Func<float> read) { m_Read = read; }
        public override float ReadValue() => m_Read();
    }

    public class InputDevice
    {
        public string displayName { get; protected set; } = "";
        public bool added => true;
        public bool enabled => true;
        public int deviceId { get; protected set; }
        /// <summary>
        /// Does nothing, and the device always reports added and enabled; in the Input System,
        /// MakeCurrent makes this device the current one of its type.
        /// </summary>
        public void MakeCurrent() { }
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Keyboard.current is this one instance and never null, where the Input System gives null
        /// when no keyboard is present.
        /// </summary>
        static readonly Keyboard s_Current = new Keyboard();
        public static Keyboard current => s_Current;

        readonly Dictionary<Key, KeyControl> m_Keys = new Dictionary<Key, KeyControl>();

        Keyboard()
        {
            displayName = "Keyboard";
            deviceId = 1;
            anyKey = new AnyKeyControl();
        }

        static KeyCode ToKeyCode(Key key)
        {
            switch (key)
            {
                case Key.Enter: return KeyCode.Return;
                case Key.LeftCtrl: return KeyCode.LeftControl;
                case Key.RightCtrl: return KeyCode.RightControl;
                case Key.Backquote: return KeyCode.BackQuote;
                case Key.LeftMeta: return KeyCode.LeftCommand;
                case Key.RightMeta: return KeyCode.RightCommand;
                case Key.ContextMenu: return KeyCode.Menu;
                case Key.NumLock: return KeyCode.Numlock;
                case Key.PrintScreen: return KeyCode.Print;
            }
            if (key >= Key.Digit1 && key <= Key.Digit9) return KeyCode.Alpha1 + (key - Key.Digit1);
            if (key == Key.Digit0) return KeyCode.Alpha0;
            if (key >= Key.Numpad0 && key <= Key.Numpad9) return KeyCode.Keypad0 + (key - Key.Numpad0);
            string n = key.ToString().Replace("Numpad", "Keypad");
            return Enum.TryParse(n, out KeyCode kc) ? kc : KeyCode.None;
        }

        public KeyControl this[Key key]
        {
            get
            {
                if (key == Key.None) throw new ArgumentOutOfRangeException(nameof(key));
                if (!m_Keys.TryGetValue(key, out var c)) m_Keys[key] = c = new KeyControl(key, ToKeyCode(key)) { device = this };
                return c;
            }
        }

        public ButtonControl anyKey { get; }
        sealed class AnyKeyControl : ButtonControl
        {
            public AnyKeyControl() : base(KeyCode.None, "anyKey") { }
            public override bool isPressed => Input.anyKey;
            public override bool wasPressedThisFrame => Input.anyKeyDown;
            /// <summary>
            /// Always false here, where the Input System's anyKey reports a release like any other
            /// button.
            /// </summary>
            public override bool wasReleasedThisFrame => false;
        }

        public KeyControl aKey => this[Key.A]; public KeyControl bKey => this[Key.B]; public KeyControl cKey => this[Key.C];
        public KeyControl dKey => this[Key.D]; public KeyControl eKey => this[Key.E]; public KeyControl fKey => this[Key.F];
        public KeyControl gKey => this[Key.G]; public KeyControl hKey => this[Key.H]; public KeyControl iKey => this[Key.I];
        public KeyControl jKey => this[Key.J]; public KeyControl kKey => this[Key.K]; public KeyControl lKey => this[Key.L];
        public KeyControl mKey => this[Key.M]; public KeyControl nKey => this[Key.N]; public KeyControl oKey => this[Key.O];
        public KeyControl pKey => this[Key.P]; public KeyControl qKey => this[Key.Q]; public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S]; public KeyControl tKey => this[Key.T]; public KeyControl uKey => this[Key.U];
        public KeyControl vKey => this[Key.V]; public KeyControl wKey => this[Key.W]; public KeyControl xKey => this[Key.X];
        public KeyControl yKey => this[Key.Y]; public KeyControl zKey => this[Key.Z];
        public KeyControl digit0Key => this[Key.Digit0]; public KeyControl digit1Key => this[Key.Digit1]; public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3]; public KeyControl digit4Key => this[Key.Digit4]; public KeyControl digit5Key => this[Key.Digit5];
        public KeyControl digit6Key => this[Key.Digit6]; public KeyControl digit7Key => this[Key.Digit7]; public KeyControl digit8Key => this[Key.Digit8];
        public KeyControl digit9Key => this[Key.Digit9];
        public KeyControl spaceKey => this[Key.Space]; public KeyControl enterKey => this[Key.Enter]; public KeyControl tabKey => this[Key.Tab];
        public KeyControl escapeKey => this[Key.Escape]; public KeyControl backspaceKey => this[Key.Backspace]; public KeyControl deleteKey => this[Key.Delete];
        public KeyControl upArrowKey => this[Key.UpArrow]; public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow]; public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl leftShiftKey => this[Key.LeftShift]; public KeyControl rightShiftKey => this[Key.RightShift];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl]; public KeyControl rightCtrlKey => this[Key.RightCtrl];
        public KeyControl leftAltKey => this[Key.LeftAlt]; public KeyControl rightAltKey => this[Key.RightAlt];
        public KeyControl f1Key => this[Key.F1]; public KeyControl f2Key => this[Key.F2]; public KeyControl f3Key => this[Key.F3];
        public KeyControl f4Key => this[Key.F4]; public KeyControl f5Key => this[Key.F5]; public KeyControl f6Key => this[Key.F6];
        public KeyControl f7Key => this[Key.F7]; public KeyControl f8Key => this[Key.F8]; public KeyControl f9Key => this[Key.F9];
        public KeyControl f10Key => this[Key.F10]; public KeyControl f11Key => this[Key.F11]; public KeyControl f12Key => this[Key.F12];
        public KeyControl pageUpKey => this[Key.PageUp]; public KeyControl pageDownKey => this[Key.PageDown];
        public KeyControl homeKey => this[Key.Home]; public KeyControl endKey => this[Key.End];
        public KeyControl minusKey => this[Key.Minus]; public KeyControl equalsKey => this[Key.Equals];
        public KeyControl numpadEnterKey => this[Key.NumpadEnter]; public KeyControl numpadPlusKey => this[Key.NumpadPlus]; public KeyControl numpadMinusKey => this[Key.NumpadMinus];
    }

    public class Pointer : InputDevice
    {
        static readonly Pointer s_Current = new Mouse();
        public static Pointer current => s_Current;

        protected Pointer()
        {
            displayName = "Pointer";
            position = new Vector2Control("position", () => Input.s_MousePosition);
            // Delta, and the Mouse scroll below, always read zero here, where the Input System
            // reports the change since the last update.
            delta = new Vector2Control("delta", () => Vector2.zero);
            press = new ButtonControl(KeyCode.Mouse0, "press");
        }
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; }
    }

    public class Mouse : Pointer
    {
        public static new Mouse current => (Mouse)Pointer.current;
        internal Mouse()
        {
            displayName = "Mouse";
            deviceId = 2;
            leftButton = new ButtonControl(KeyCode.Mouse0, "leftButton");
            rightButton = new ButtonControl(KeyCode.Mouse1, "rightButton");
            middleButton = new ButtonControl(KeyCode.Mouse2, "middleButton");
            scroll = new Vector2Control("scroll", () => Vector2.zero);
        }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }
    }

    public class Touchscreen : Pointer
    {
        /// <summary>
        /// Always null here, as the Input System gives when no touchscreen is connected; Gamepad
        /// below likewise always reports no device.
        /// </summary>
        public static new Touchscreen current => null;
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current => null;
        public static IReadOnlyList<Gamepad> all => Array.Empty<Gamepad>();
    }
}
