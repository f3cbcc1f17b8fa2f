// Stand-in for the Unity engine (UnityEngine): headless, not rebuilt. Written for this project from the game's calls.
// Input (keys and mouse set by the host), KeyCode, Screen, Debug (log to standard output), Application.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keys and mouse as the host sets them. An Up reads true for the one frame after the release.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        /// <summary>Host-facing: press or release a key.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) held.Add(key);
            else if (held.Remove(key)) up.Add(key);
        }
        /// <summary>Host-facing: press or release a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }

        internal static void EndFrame() { up.Clear(); }
        internal static void Reset() { EndFrame(); held.Clear(); mousePosition = Vector3.zero; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    /// <summary>Screen size in pixels, settable by the host.</summary>
    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
    }

    /// <summary>Log lines go to standard output.</summary>
    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        static void Write(string prefix, object message) { global::System.Console.Out.WriteLine(prefix + (message ?? "Null")); }
    }

    public static class Application
    {
        /// <summary>Host-facing: set once Quit has been called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Sends OnApplicationQuit to the live scripts and raises QuitRequested.</summary>
        public static void Quit()
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Lifecycle.Broadcast("OnApplicationQuit");
        }
    }
}
