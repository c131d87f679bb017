// Stand-in for Unity's Time, Input, Screen, Cursor, SystemInfo and IMGUI (GUI, GUILayout): state that the host
// sets and the code reads. IMGUI records what was drawn each frame, and a button returns true once when the host
// clicks it.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public static class Time
    {
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// deltaTime is always the unscaled step here. Unity's deltaTime is scaled by
        /// Time.timeScale, which this stub does not have.
        /// </summary>
        public static float deltaTime => unscaledDeltaTime;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt) { unscaledDeltaTime = dt; unscaledTime += dt; frameCount++; }
        internal static void Reset() { unscaledTime = 0f; unscaledDeltaTime = 0f; frameCount = 0; }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>(), s_previousKeys = new HashSet<KeyCode>();
        private static readonly bool[] s_buttons = new bool[3], s_previousButtons = new bool[3];

        public static Vector3 mousePosition { get; set; }
        /// <summary>Set by the host for one frame.</summary>
        public static Vector2 mouseScrollDelta { get; set; }

        public static void SetKey(KeyCode key, bool held) { if (held) s_keys.Add(key); else s_keys.Remove(key); }
        public static void SetMouseButton(int button, bool held) => s_buttons[button] = held;

        public static bool GetKey(KeyCode key) => s_keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_keys.Contains(key) && !s_previousKeys.Contains(key);
        public static bool GetMouseButton(int button) => s_buttons[button];
        public static bool GetMouseButtonDown(int button) => s_buttons[button] && !s_previousButtons[button];

        internal static void EndFrame()
        {
            s_previousKeys.Clear();
            s_previousKeys.UnionWith(s_keys);
            s_buttons.CopyTo(s_previousButtons, 0);
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            s_keys.Clear();
            for (int i = 0; i < s_buttons.Length; i++) s_buttons[i] = false;
            EndFrame();
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size can be set here, while Unity's Screen.width and Screen.height are
        /// read-only and follow the window.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This can be set here, while Unity's SystemInfo.graphicsDeviceType is read-only.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = Rendering.GraphicsDeviceType.Vulkan;
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public class GUIStyle { }

    public class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        private static string s_click;
        private static float? s_slider;

        public static GUISkin skin { get; } = new GUISkin();
        /// <summary>What OnGUI drew in the last frame, one entry per control.</summary>
        public static List<string> drawn { get; } = new List<string>();

        /// <summary>The next button drawn with this text (ignoring a leading "&gt; " marker) returns true once.</summary>
        public static void Click(string text) => s_click = text;
        /// <summary>The next slider drawn returns this value once.</summary>
        public static void SetSlider(float value) => s_slider = value;

        internal static void BeginFrame() => drawn.Clear();

        public static void Box(Rect position, GUIContent content) => drawn.Add("box " + position);

        internal static bool Button(string text)
        {
            drawn.Add("button " + text);
            if (s_click == null || text.TrimStart('>', ' ') != s_click) return false;
            s_click = null;
            return true;
        }

        internal static float Slider(float value, float left, float right)
        {
            float result = s_slider.HasValue ? Mathf.Clamp(s_slider.Value, left, right) : value;
            s_slider = null;
            drawn.Add("slider " + result.ToString("0.00", CultureInfo.InvariantCulture));
            return result;
        }
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect, GUIStyle style) => GUI.drawn.Add("area " + screenRect);
        public static void EndArea() { }
        public static void Label(string text) => GUI.drawn.Add("label " + text.Replace("\n", " / "));
        public static bool Button(string text) => GUI.Button(text);
        /// <summary>
        /// The position comes back unchanged, whereas Unity's scroll view returns it moved by the
        /// user's scrolling.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static float HorizontalSlider(float value, float leftValue, float rightValue) => GUI.Slider(value, leftValue, rightValue);
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, Direct3D11, OpenGLCore, Vulkan }
}
