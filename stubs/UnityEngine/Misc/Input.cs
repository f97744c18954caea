// Part of the engine stand-in: UnityEngine.Input. Nothing reads a real keyboard: the start or a
// test feeds key, mouse and text events with the stand-in control methods (SetKey, SetMouseButton,
// SetMousePosition, SetAxis, SetInputString); the frame loop calls NextFrame once per frame to turn
// the queued events into GetKey/GetKeyDown/GetKeyUp state for that frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly object gate = new object();

        // fed between frames, applied by NextFrame
        static readonly List<KeyValuePair<KeyCode, bool>> pendingKeys = new List<KeyValuePair<KeyCode, bool>>();
        static string pendingText = "";

        // the state of the current frame
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axisOverrides = new Dictionary<string, float>();
        static string frameText = "";
        static Vector3 mouse;

        // --- stand-in control methods ----------------------------------------------------------

        /// <summary>Queues a key (or mouse button, KeyCode.Mouse0...) going down or up; it shows from the next frame.
        /// A key that goes down and up before a frame is seen down for one frame and up in the next.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            lock (gate) {
                pendingKeys.Add(new KeyValuePair<KeyCode, bool>(key, pressed));
            }
        }

        /// <summary>Queues mouse button 0 (left), 1 (right), 2 (middle) ... going down or up.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            SetKey(KeyCode.Mouse0 + button, pressed);
        }

        /// <summary>Moves the mouse, in screen pixels from the bottom left; takes effect at once.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            lock (gate) {
                mouse = position;
            }
        }

        /// <summary>Fixes an axis ("Horizontal", "Vertical", ...) at a value until ClearAxis; otherwise the axes follow the arrow and WASD keys.</summary>
        public static void SetAxis(string axisName, float value)
        {
            lock (gate) {
                axisOverrides[axisName] = value;
            }
        }

        public static void ClearAxis(string axisName)
        {
            lock (gate) {
                axisOverrides.Remove(axisName);
            }
        }

        /// <summary>Queues typed text; it is Input.inputString for the next frame.</summary>
        public static void SetInputString(string text)
        {
            lock (gate) {
                pendingText += text ?? "";
            }
        }

        /// <summary>Forgets all keys, queued events, axis values and text (for tests).</summary>
        public static void ResetAll()
        {
            lock (gate) {
                pendingKeys.Clear();
                pendingText = "";
                held.Clear();
                down.Clear();
                up.Clear();
                axisOverrides.Clear();
                frameText = "";
                mouse = Vector3.zero;
            }
        }

        /// <summary>Called by the frame loop once at the start of every frame.</summary>
        internal static void NextFrame()
        {
            Debug.MainThreadId = System.Environment.CurrentManagedThreadId;
            lock (gate) {
                down.Clear();
                up.Clear();
                int used = 0;
                var changed = new HashSet<KeyCode>();
                for (; used < pendingKeys.Count; ++used) {
                    var e = pendingKeys[used];
                    if (changed.Contains(e.Key)) {
                        break;    // the key changes again: that shows in a later frame
                    }
                    if (e.Value && held.Add(e.Key)) {
                        down.Add(e.Key);
                        changed.Add(e.Key);
                    } else if (!e.Value && held.Remove(e.Key)) {
                        up.Add(e.Key);
                        changed.Add(e.Key);
                    }
                }
                pendingKeys.RemoveRange(0, used);
                frameText = pendingText;
                pendingText = "";
            }
        }

        // --- the engine's API ------------------------------------------------------------------

        public static bool GetKey(KeyCode key)
        {
            lock (gate) {
                return held.Contains(key);
            }
        }

        public static bool GetKeyDown(KeyCode key)
        {
            lock (gate) {
                return down.Contains(key);
            }
        }

        public static bool GetKeyUp(KeyCode key)
        {
            lock (gate) {
                return up.Contains(key);
            }
        }

        public static bool GetKey(string name)
        {
            return GetKey(KeyFromName(name));
        }

        public static bool GetKeyDown(string name)
        {
            return GetKeyDown(KeyFromName(name));
        }

        public static bool GetKeyUp(string name)
        {
            return GetKeyUp(KeyFromName(name));
        }

        /// <summary>The engine's key names: "a", "1", "space", "up", "left shift", "[1]", "f1", "mouse 0", ...</summary>
        static KeyCode KeyFromName(string name)
        {
            string n = (name ?? "").ToLowerInvariant();
            if (n.Length == 1) {
                char c = n[0];
                if (c >= 'a' && c <= 'z') {
                    return KeyCode.A + (c - 'a');
                }
                if (c >= '0' && c <= '9') {
                    return KeyCode.Alpha0 + (c - '0');
                }
                if (c >= (char)33 && c <= (char)127) {
                    return (KeyCode)c;
                }
            }
            if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9') {
                return KeyCode.Keypad0 + (n[1] - '0');
            }
            int number;
            if (n.Length > 1 && n[0] == 'f' && int.TryParse(n.Substring(1), out number) && number >= 1 && number <= 15) {
                return KeyCode.F1 + (number - 1);
            }
            if (n.StartsWith("mouse ") && int.TryParse(n.Substring(6), out number) && number >= 0 && number <= 6) {
                return KeyCode.Mouse0 + number;
            }
            switch (n) {
                case "space": return KeyCode.Space;
                case "return": return KeyCode.Return;
                case "enter": return KeyCode.KeypadEnter;
                case "escape": return KeyCode.Escape;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "delete": return KeyCode.Delete;
                case "insert": return KeyCode.Insert;
                case "home": return KeyCode.Home;
                case "end": return KeyCode.End;
                case "page up": return KeyCode.PageUp;
                case "page down": return KeyCode.PageDown;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "left cmd": return KeyCode.LeftCommand;
                case "right cmd": return KeyCode.RightCommand;
                default: throw new System.ArgumentException("Input Key named: " + name + " is unknown");
            }
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool anyKey {
            get {
                lock (gate) {
                    return held.Count > 0;
                }
            }
        }

        public static bool anyKeyDown {
            get {
                lock (gate) {
                    return down.Count > 0;
                }
            }
        }

        public static string inputString {
            get {
                lock (gate) {
                    return frameText;
                }
            }
        }

        public static Vector3 mousePosition {
            get {
                lock (gate) {
                    return mouse;
                }
            }
        }

        public static float GetAxis(string axisName)
        {
            return GetAxisRaw(axisName);
        }

        public static float GetAxisRaw(string axisName)
        {
            lock (gate) {
                float value;
                if (axisOverrides.TryGetValue(axisName, out value)) {
                    return value;
                }
                switch (axisName) {
                    case "Horizontal":
                        return Direction(KeyCode.RightArrow, KeyCode.D, KeyCode.LeftArrow, KeyCode.A);
                    case "Vertical":
                        return Direction(KeyCode.UpArrow, KeyCode.W, KeyCode.DownArrow, KeyCode.S);
                    default:
                        return 0f;
                }
            }
        }

        /// <summary>The default input manager's buttons: Submit, Cancel, Jump, Fire1-3.</summary>
        public static bool GetButtonDown(string buttonName)
        {
            foreach (var key in ButtonKeys(buttonName)) {
                if (GetKeyDown(key)) {
                    return true;
                }
            }
            return false;
        }

        static float Direction(KeyCode plus, KeyCode plusAlt, KeyCode minus, KeyCode minusAlt)
        {
            float value = 0f;
            if (held.Contains(plus) || held.Contains(plusAlt)) {
                value += 1f;
            }
            if (held.Contains(minus) || held.Contains(minusAlt)) {
                value -= 1f;
            }
            return value;
        }

        static KeyCode[] ButtonKeys(string buttonName)
        {
            switch (buttonName) {
                case "Submit": return new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0 };
                case "Cancel": return new[] { KeyCode.Escape, KeyCode.JoystickButton1 };
                case "Jump": return new[] { KeyCode.Space, KeyCode.JoystickButton3 };
                case "Fire1": return new[] { KeyCode.LeftControl, KeyCode.Mouse0, KeyCode.JoystickButton0 };
                case "Fire2": return new[] { KeyCode.LeftAlt, KeyCode.Mouse1, KeyCode.JoystickButton1 };
                case "Fire3": return new[] { KeyCode.LeftShift, KeyCode.Mouse2, KeyCode.JoystickButton2 };
                default: throw new System.ArgumentException("Input Button " + buttonName + " is not setup.");
            }
        }
    }
}
