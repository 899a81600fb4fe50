// Stand-in for the Unity engine: Input, read from what the host gave through Invoer before the frame.
// Down and Up hold for exactly one frame; the mouse position has its origin at the bottom left.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static readonly HashSet<KeyCode> _vast = new HashSet<KeyCode>(), _neer = new HashSet<KeyCode>(), _op = new HashSet<KeyCode>();
        internal static readonly bool[] _knop = new bool[3], _knopNeer = new bool[3], _knopOp = new bool[3];
        internal static Vector2 _muis, _wiel;
        internal static Touch[] _aanraking = new Touch[0];

        public static bool GetKey(KeyCode toets) => _vast.Contains(toets);
        public static bool GetKeyDown(KeyCode toets) => _neer.Contains(toets);
        public static bool GetMouseButton(int knop) => _knop[knop];
        public static bool GetMouseButtonDown(int knop) => _knopNeer[knop];
        public static bool GetMouseButtonUp(int knop) => _knopOp[knop];

        public static Vector3 mousePosition => new Vector3(_muis.x, Screen.height - _muis.y, 0f);
        public static Vector2 mouseScrollDelta => _wiel;

        public static int touchCount => _aanraking.Length;
        public static Touch GetTouch(int index) => _aanraking[index];
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Unity's TouchPhase also has Moved (1) and Stationary (2); this stub names only Began, Ended
    /// and Canceled.
    /// </summary>
    public enum TouchPhase { Began = 0, Ended = 3, Canceled = 4 }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Plus = 43, Minus = 45,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Equals = 61,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285,
        LeftShift = 304,
    }
}
