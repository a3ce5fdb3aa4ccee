// Stand-in for the Unity engine's services (not the engine's code): Debug, Application, Screen, Input, Resources, small components, and the stand-ins' settings file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    // stubs/host.json next to the binaries: flat string keys; Set overrides for this run.
    public static class HostSettings
    {
        static Dictionary<string, string> values;
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                var path = Path.Combine(AppContext.BaseDirectory, "host.json");
                if (File.Exists(path))
                    foreach (var p in JsonDocument.Parse(File.ReadAllText(path)).RootElement.EnumerateObject())
                        values[p.Name] = p.Value.ToString();
                return values;
            }
        }
        public static string Get(string key, string fallback) => Values.TryGetValue(key, out var v) ? v : fallback;
        public static void Set(string key, string value)
        {
            if (value == null) Values.Remove(key);
            else Values[key] = value;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        internal static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.RaiseLog(text, type);
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        /// <summary>
        /// The stack trace argument is always empty here, unlike Unity, which passes the message's
        /// stack trace.
        /// </summary>
        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);

        /// <summary>
        /// These are settable here so a run can pick a platform; in Unity, platform and isEditor
        /// are read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static bool isEditor { get; set; }
        public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;

        static string dataPath;
        // The setting "persistentDataPath" (relative to the current directory), created on first use.
        public static string persistentDataPath
        {
            get
            {
                dataPath ??= Path.GetFullPath(HostSettings.Get("persistentDataPath", "persistent"));
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            set => dataPath = value;
        }

        /// <summary>
        /// This only logs the address; Unity opens it in the system's browser or handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public static class Screen
    {
        /// <summary>
        /// This is fixed at 96 unless a run sets it; Unity reports the device's dpi.
        /// </summary>
        public static float dpi { get; set; } = 96;
    }

    public enum KeyCode { R = 114 }

    // Set by whoever drives the frames.
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) keys.Add(key);
            else keys.Remove(key);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        internal TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        // Reads <bin>/Resources/<path>.* ; null when missing.
        public static T Load<T>(string path) where T : Object
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            // Any match becomes a TextAsset, so other asset types give null, unlike Unity, which
            // loads any asset kind kept under a Resources folder.
            return file == null ? null : new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } as T;
        }
    }

    // No clips: Play records the state so a run can observe it.
    public class Animator : Behaviour
    {
        public int CurrentStateHash { get; private set; }
        public static int StringToHash(string name)
        {
            int h = 0;
            foreach (var ch in name) h = h * 31 + ch;
            return h;
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) => CurrentStateHash = stateNameHash;
        /// <summary>
        /// This does nothing here; Unity's Animator.Update evaluates the animator by the given
        /// time.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public class Collider : Component { }
    public class Camera : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
    }

    public static class RectTransformUtility
    {
        // Screen space is world space (an overlay canvas).
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
