// Plain stand-in for the Unity engine (not Unity's code): input that the host feeds, one frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Escape, Space, Return }

    public static class Input
    {
        internal static readonly List<KeyCode> keysDown = new List<KeyCode>();
        internal static bool mouseDown;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
    }
}
