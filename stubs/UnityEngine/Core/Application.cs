// Stand-in for Unity: Application, Screen, SystemInfo, Time and Debug of a 1080 x 1920 Android phone.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }

        public static int targetFrameRate { get; set; } = -1;

        public static bool runInBackground { get; set; }

        /// <summary>
        /// Only logs the URL and adds it to EngineHost.OpenedUrls, whereas Unity's OpenURL opens
        /// it.
        /// </summary>
        public static void OpenURL(string url)
        {
            EngineHost.Log?.Invoke("OpenURL: " + url);
            EngineHost.OpenedUrls.Add(url);
        }

        /// <summary>
        /// Only logs and sets EngineHost.QuitRequested, whereas a Unity player build shuts down.
        /// </summary>
        public static void Quit()
        {
            EngineHost.Log?.Invoke("Application.Quit");
            EngineHost.QuitRequested = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These sizes are fixed, whereas Unity reports the current resolution.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }

    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "0f1e2d3c4b5a69788796a5b4c3d2e1f0"; } }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public static class Debug
    {
        private static void write(string prefix, object message)
        {
            EngineHost.Log?.Invoke(prefix + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message)
        {
            write("", message);
        }

        public static void LogWarning(object message)
        {
            write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            write("Exception: ", exception);
        }

        public static void Break()
        {
            write("", "Debug.Break");
        }
    }
}
