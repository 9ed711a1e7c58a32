// Stand-in for the Unity engine (not the engine itself): input, time, screen, application,
// player prefs (in memory), logging and scene loading, set by the host through Engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, LinuxPlayer = 13, IPhonePlayer = 8, Android = 11 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static HashSet<string> keys = new HashSet<string>();
        static bool mouse, mouseDown;
        internal static bool mouseReleased;
        public static Vector3 mousePosition { get; private set; }
        public static Touch[] touches { get; internal set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }

        /// <summary>
        /// An axis never set gives 0, where Unity throws for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0; }
        public static bool GetKeyDown(string name) { return keys.Contains(name); }
        public static bool GetMouseButton(int button) { return button == 0 && mouse; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }

        internal static void SetMouse(Vector3 pos, bool down)
        {
            mousePosition = pos;
            mouseDown = down && !mouse;
            mouseReleased = !down && mouse;
            mouse = down;
        }

        /// <summary>A touch that began is held (Stationary) from the next frame; one that ended is gone.</summary>
        internal static void EndFrame()
        {
            keys.Clear();
            mouseDown = mouseReleased = false;
            touches = touches.Where(t => t.phase != TouchPhase.Ended).Select(t => { if (t.phase == TouchPhase.Began) t.phase = TouchPhase.Stationary; return t; }).ToArray();
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 0.02f;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 800;
        public static int height { get; internal set; } = 600;
    }

    public static class Application
    {
        static bool cancel;
        public static string dataPath { get; internal set; } = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Game_Data");
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
        public static bool isMobilePlatform { get; internal set; }

        /// <summary>
        /// Only prints the address, where Unity opens it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
        public static void CancelQuit() { cancel = true; }

        /// <summary>Calls OnApplicationQuit on live behaviours; quits unless one cancels.</summary>
        public static void Quit()
        {
            cancel = false;
            foreach (MonoBehaviour b in Engine.behaviours.ToArray()) if (Engine.Live(b)) Engine.Call(b, "OnApplicationQuit");
            if (!cancel) Engine.Quitted = true;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only, so nothing outlasts the process, where Unity stores the values on
        /// the device.
        /// </summary>
        static Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static int GetInt(string key, int defaultValue = 0) { object v; return prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { object v; return prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
        public static void SetInt(string key, int value) { prefs[key] = value; }
        public static void SetString(string key, string value) { prefs[key] = value; }
        public static void DeleteAll() { prefs.Clear(); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene's objects go and the host builds the named scene at the end of the frame.</summary>
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
