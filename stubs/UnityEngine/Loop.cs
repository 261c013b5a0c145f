// Stand-in for the Unity engine (written for this project's host, not the real engine):
// the frame loop and its driver (EngineLoop), Time, Input, Screen, Cursor, Application, scenes, Debug.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>The stand-in's own driver, used by the host program and the tests.</summary>
    public static class EngineLoop
    {
        /// <summary>Name of the uGUI object the last left click hit ("" when none).</summary>
        public static string LastUiClick { get; internal set; } = "";

        /// <summary>One frame: Start, uGUI click, Update, layout, OnGUI, then pending destroys.</summary>
        public static void RunFrame()
        {
            Time.Advance();
            Input.BeginFrame();
            foreach (var mb in Engine.behaviours.ToArray()) Engine.StartOnce(mb);
            if (Input.GetMouseButtonDown(0)) UISystem.Click();
            foreach (var mb in Engine.behaviours.ToArray())
            {
                if (!mb.enabledCalled) continue;
                Engine.StartOnce(mb);
                if (mb.enabledCalled) Engine.Send(mb, Message.Update);
            }
            UISystem.Layout();
            IMGUI.BeginPhase();
            foreach (var mb in Engine.behaviours.ToArray())
            {
                if (!mb.enabledCalled || !Engine.Has(mb, Message.OnGUI)) continue;
                IMGUI.BeginBehaviour();
                Engine.Send(mb, Message.OnGUI);
            }
            IMGUI.EndPhase();
            Engine.FlushDestroy();
            Input.EndFrame();
        }

        /// <summary>Screen pixel, top-left origin.</summary>
        public static void SetPointer(float x, float y) => Input.pointer = new Vector2(x, y);
        public static void PressKey(KeyCode key) => Input.pendingKeys.Add(key);
        /// <summary>0 left, 1 right, 2 middle.</summary>
        public static void PressMouse(int button) { if (button >= 0 && button < 3) Input.pendingMouse[button] = true; }
        /// <summary>Up is positive.</summary>
        public static void TurnWheel(float notches) => Input.pendingWheel += notches;

        /// <summary>The last frame's IMGUI draws, then the uGUI texts and images under active canvases.</summary>
        public static string Describe()
        {
            var text = new StringBuilder();
            foreach (var line in IMGUI.lines.Concat(UISystem.DescribeLines())) text.Append(line).Append('\n');
            return text.ToString();
        }

        /// <summary>Destroys every object (OnDisable, OnDestroy).</summary>
        public static void Quit()
        {
            Engine.FlushDestroy();
            for (int round = 0; round < 10 && Engine.roots.Count > 0; round++)
            {
                foreach (var t in Engine.roots.ToArray()) Object.DestroyImmediate(t.gameObject);
                Engine.FlushDestroy();
            }
        }

        internal static string Quote(string s)
        {
            var b = new StringBuilder("\"");
            foreach (var c in s ?? "")
                b.Append(c switch { '"' => "\\\"", '\\' => "\\\\", '\n' => "\\n", '\r' => "\\r", '\t' => "\\t", _ => c.ToString() });
            return b.Append('"').ToString();
        }
        internal static string Box(Rect r) =>
            $"{Mathf.RoundToInt(r.x)},{Mathf.RoundToInt(r.y)} {Mathf.RoundToInt(r.width)}x{Mathf.RoundToInt(r.height)}";
    }

    /// <summary>The clock runs at 60 frames a second.</summary>
    public static class Time
    {
        public static int frameCount { get; private set; }
        public static float time => frameCount / 60f;
        public static float unscaledTime => time;
        internal static void Advance() => frameCount++;
    }

    /// <summary>What EngineLoop's driver calls gave, visible for exactly one frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly bool[] pendingMouse = new bool[3];
        static readonly bool[] mouse = new bool[3];
        internal static float pendingWheel;
        static float wheel;
        internal static Vector2 pointer;

        /// <summary>Bottom-left origin, as the engine gives it.</summary>
        public static Vector3 mousePosition => new Vector3(pointer.x, Screen.height - pointer.y, 0);
        public static Vector2 mouseScrollDelta => new Vector2(0, wheel);
        public static bool GetKeyDown(KeyCode key) =>
            keys.Contains(key) || key >= KeyCode.Mouse0 && key <= KeyCode.Mouse2 && mouse[key - KeyCode.Mouse0];
        public static bool GetMouseButtonDown(int button) => button >= 0 && button < 3 && mouse[button];

        internal static void BeginFrame()
        {
            keys.Clear(); keys.UnionWith(pendingKeys); pendingKeys.Clear();
            for (int i = 0; i < 3; i++) { mouse[i] = pendingMouse[i]; pendingMouse[i] = false; }
            wheel = pendingWheel; pendingWheel = 0;
        }
        internal static void EndFrame()
        {
            keys.Clear();
            for (int i = 0; i < 3; i++) mouse[i] = false;
            wheel = 0;
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public static class Application
    {
        /// <summary>The host sets it to the game's save folder.</summary>
        public static string persistentDataPath { get; set; } = "";
    }

    /// <summary>No camera renders here; canvases are screen overlays and worldCamera is null.</summary>
    public sealed class Camera : Behaviour { }

    /// <summary>Writes to standard output as the loader's console shows the engine's log.</summary>
    public static class Debug
    {
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogException(Exception e) => Write("Error", e);
        static void Write(string level, object message) => Console.WriteLine($"[{level,-7}: Unity Log] {message}");
    }

    public enum KeyCode
    {
        None, Backspace, Delete, Tab, Return, Escape, Space,
        UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0, Mouse1, Mouse2,
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(int buildIndex) { this.buildIndex = buildIndex; }
        public int buildIndex { get; }
    }

    /// <summary>Scenes are only a build index here: loading one unloads no object.</summary>
    public static class SceneManager
    {
        static int active;
        public static Scene GetActiveScene() => new Scene(active);
        /// <summary>Makes this build index the active scene.</summary>
        public static void LoadScene(int buildIndex) => active = buildIndex;
    }
}
