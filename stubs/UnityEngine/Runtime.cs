// Stand-in for the Unity engine's runtime services (UnityEngine.CoreModule, InputLegacyModule, IMGUIModule):
// time, key input that the host sets, the application and screen, the cursor, immediate-mode GUI and the log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Here the fixed step is just the last frame's delta; in Unity fixedDeltaTime is a
        /// separate settable physics interval, 0.02 seconds by default.
        /// </summary>
        public static float fixedDeltaTime => deltaTime;

        internal static void Advance(float dt)
        {
            time += dt;
            deltaTime = dt;
            unscaledDeltaTime = dt;
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Quote = 39, Minus = 45, Semicolon = 59, Equals = 61, LeftBracket = 91, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        AltGr = 313
    }

    // Key states that the host sets; GetKeyDown is true only in the frame where the key went down.
    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
        public static void SetAxis(string name, float value) => axes[name] = value;

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key))
            {
                down.Add(key);
            }
            else if (!pressed)
            {
                held.Remove(key);
            }
        }

        internal static void EndFrame() => down.Clear();
    }

    public static class Application
    {
        public static bool isBatchMode { get; set; }
        public static bool isFocused => true;
    }

    public static class SystemInfo
    {
        // A batch-mode process has no graphics device.
        public static Rendering.GraphicsDeviceType graphicsDeviceType
            => Application.isBatchMode ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.Vulkan;
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1920 by 1080 in this stub, while Unity's Screen gives the current window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum EventType
    {
        MouseDown,
        Layout = 8,
        Repaint = 7
    }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        // What was drawn, with the colour it was drawn in; the host reads and clears it.
        public static readonly List<(Rect rect, Color color)> Drawn = new List<(Rect, Color)>();

        /// <summary>
        /// Only records the rect and the current colour, and ignores the texture; Unity draws the
        /// texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) => Drawn.Add((position, color));
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
        public static void LogError(object message) => System.Console.WriteLine("error: " + message);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
            => EngineLoop.Scene.SelectMany(go => go.components).OfType<T>().ToArray();
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        Direct3D11 = 2,
        Null = 4,
        Vulkan = 21
    }
}
