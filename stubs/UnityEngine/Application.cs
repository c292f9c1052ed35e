// Stand-in for the Unity engine (UnityEngine): Application and Debug (log lines go to standard output).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
        public static bool isPlaying { get { return true; } }
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
        public static void Quit() { }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.WriteLine("WARNING: " + message); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { LogError(exception); }
        public static void LogException(Exception exception, Object context) { LogError(exception); }
    }
}
