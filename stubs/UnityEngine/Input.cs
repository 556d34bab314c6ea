// Stand-in for UnityEngine.Input (Unity engine): keys, mouse and one touch as the host sets them.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];

        static Input()
        {
            Engine.FrameEnded += () =>
            {
                keysDown.Clear();
                System.Array.Clear(buttonsDown); System.Array.Clear(buttonsUp);
            };
        }

        /// <summary>Releases every key and button (Engine.Reset: a new run starts with nothing held).</summary>
        internal static void Clear()
        {
            keys.Clear(); keysDown.Clear();
            System.Array.Clear(buttons); System.Array.Clear(buttonsDown); System.Array.Clear(buttonsUp);
        }

        // Host-facing: the host delivers key, mouse button and pointer changes between frames.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down == keys.Contains(key)) return;
            if (down) { keys.Add(key); keysDown.Add(key); } else keys.Remove(key);
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (buttons[button] == down) return;
            buttons[button] = down;
            (down ? buttonsDown : buttonsUp)[button] = true;
        }

        public static void SetMousePosition(Vector3 pos) { mousePosition = pos; }

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => buttonsUp[button];

        // As on the phone the game is made for: a finger on the screen is the left button held.
        public static int touchCount => buttons[0] || buttonsUp[0] ? 1 : 0;
        public static Touch GetTouch(int index) => new Touch { position = mousePosition };

        // Axes follow the arrow keys and WASD, without Unity's smoothing.
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
                default: return 0f;
            }
        }

        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        static float Axis(KeyCode a, KeyCode b) => keys.Contains(a) || keys.Contains(b) ? 1f : 0f;

        public static bool GetButtonDown(string buttonName)
        {
            switch (buttonName)
            {
                case "Submit": return GetKeyDown(KeyCode.Return) || GetKeyDown(KeyCode.KeypadEnter) || GetKeyDown(KeyCode.Space);
                case "Cancel": return GetKeyDown(KeyCode.Escape);
                default: return false;
            }
        }
    }
}
