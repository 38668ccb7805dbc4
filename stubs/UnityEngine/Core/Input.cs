// Stand-in for UnityEngine.Input and TouchScreenKeyboard: what the host delivered for the current frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Equals = 61, Question = 63, At = 64,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        LeftCommand = 310, RightCommand = 309, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
    }

    public static class Input
    {
        private static readonly Queue<(bool press, Vector2 pos, GameObject target)> s_Pointer = new Queue<(bool, Vector2, GameObject)>();
        private static readonly List<KeyCode> s_QueuedKeys = new List<KeyCode>();
        private static readonly List<string> s_QueuedText = new List<string>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static Vector3 s_Mouse;
        private static bool s_Pressed;
        private static Touch? s_Touch;

        public static Vector3 mousePosition { get { return s_Mouse; } }
        public static Vector3 acceleration { get { return Host.Acceleration; } }
        public static string inputString { get; private set; } = "";

        /// <summary>
        /// At most one touch, made from the pointer, so touchCount is 0 or 1; Unity reports every
        /// finger.
        /// </summary>
        public static int touchCount { get { return s_Touch.HasValue ? 1 : 0; } }
        public static Touch[] touches { get { return s_Touch.HasValue ? new[] { s_Touch.Value } : new Touch[0]; } }

        public static Touch GetTouch(int index)
        {
            if (index != 0 || !s_Touch.HasValue) throw new ArgumentException("Index out of bounds.");
            return s_Touch.Value;
        }

        /// <summary>
        /// Only button 0 follows the pointer; buttons 1 and 2 are true only in a frame where they
        /// were queued as keys.
        /// </summary>
        public static bool GetMouseButton(int button) { return s_Held.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return s_Down.Contains(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return s_Up.Contains(KeyCode.Mouse0 + button); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

        internal static void Queue(bool press, Vector2 pos, GameObject target = null) { s_Pointer.Enqueue((press, pos, target)); }
        internal static void QueueKey(KeyCode key) { s_QueuedKeys.Add(key); }
        internal static void QueueText(string text) { s_QueuedText.Add(text ?? ""); }

        // Applies one pointer event and all queued keys and text for the frame that begins; returns the pointer event.
        internal static (bool press, Vector2 pos, GameObject target)? BeginFrame()
        {
            (bool press, Vector2 pos, GameObject target)? applied = null;
            s_Down.Clear();
            s_Up.Clear();
            // Unlike Unity, a queued key is held for one frame only and counts as released the
            // next, with no release from the host needed.
            foreach (KeyCode k in s_Held)
                if (k != KeyCode.Mouse0) s_Up.Add(k);
            s_Held.RemoveWhere(k => k != KeyCode.Mouse0);
            inputString = "";
            if (s_Touch.HasValue)
            {
                Touch t = s_Touch.Value;
                if (t.phase == TouchPhase.Ended) s_Touch = null;
                else { t.phase = TouchPhase.Stationary; s_Touch = t; }
            }
            if (s_Pointer.Count > 0)
            {
                (bool press, Vector2 pos, GameObject target) ev = s_Pointer.Dequeue();
                applied = ev;
                Vector2 pos = ev.pos;
                s_Mouse = pos;
                if (ev.press && !s_Pressed)
                {
                    s_Pressed = true;
                    s_Held.Add(KeyCode.Mouse0);
                    s_Down.Add(KeyCode.Mouse0);
                    s_Touch = new Touch { fingerId = 0, position = pos, phase = TouchPhase.Began, deltaTime = Time.unscaledDeltaTime };
                }
                else if (ev.press)
                {
                    s_Touch = new Touch { fingerId = 0, position = pos, phase = TouchPhase.Moved, deltaTime = Time.unscaledDeltaTime };
                }
                else if (s_Pressed)
                {
                    s_Pressed = false;
                    s_Held.Remove(KeyCode.Mouse0);
                    s_Up.Add(KeyCode.Mouse0);
                    s_Touch = new Touch { fingerId = 0, position = pos, phase = TouchPhase.Ended, deltaTime = Time.unscaledDeltaTime };
                }
            }
            foreach (KeyCode k in s_QueuedKeys)
            {
                s_Down.Add(k);
                s_Held.Add(k);
                // Return adds nothing to inputString, whereas Unity gives "\n" for it.
                if (k == KeyCode.Backspace) inputString += "\b";
            }
            s_QueuedKeys.Clear();
            foreach (string text in s_QueuedText)
            {
                inputString += text;
                TouchScreenKeyboard.Deliver(text);
            }
            s_QueuedText.Clear();
            return applied;
        }

        internal static void Reset()
        {
            s_Pointer.Clear();
            s_QueuedKeys.Clear();
            s_QueuedText.Clear();
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Mouse = Vector3.zero;
            s_Pressed = false;
            s_Touch = null;
            inputString = "";
            TouchScreenKeyboard.s_Open = null;
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5,
        NamePhonePad = 6, EmailAddress = 7, NintendoNetworkAccount = 8, Social = 9, Search = 10, DecimalPad = 11
    }

    public class TouchScreenKeyboard
    {
        public enum Status { Visible = 0, Done = 1, Canceled = 2, LostFocus = 3 }

        internal static TouchScreenKeyboard s_Open;
        private string m_Text;

        public static bool visible { get { return s_Open != null && s_Open.active; } }
        /// <summary>
        /// A fixed rectangle at the origin, full width and 0.4 of the screen height, not the area a
        /// platform keyboard covers.
        /// </summary>
        public static Rect area { get { return visible ? new Rect(0f, 0f, Screen.width, Screen.height * 0.4f) : new Rect(); } }

        public string text
        {
            get { return m_Text; }
            set { m_Text = characterLimit > 0 && value != null && value.Length > characterLimit ? value.Substring(0, characterLimit) : value ?? ""; }
        }

        public bool active { get; set; }
        public Status status { get; private set; }
        public int characterLimit { get; set; }
        public TouchScreenKeyboardType type { get; private set; }

        /// <summary>
        /// autocorrection, multiline, secure, alert and textPlaceholder are ignored.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
            bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false,
            string textPlaceholder = "", int characterLimit = 0)
        {
            s_Open = new TouchScreenKeyboard { characterLimit = characterLimit, type = keyboardType, active = true, status = Status.Visible };
            s_Open.text = text;
            return s_Open;
        }

        // The host's typed text replaces the open keyboard's text and finishes it.
        internal static void Deliver(string typed)
        {
            if (s_Open == null || !s_Open.active) return;
            // All text arrives at once and closes the keyboard, so status goes from Visible
            // straight to Done; in Unity the text changes while the user types.
            s_Open.text = typed;
            s_Open.status = Status.Done;
            s_Open.active = false;
        }
    }
}
