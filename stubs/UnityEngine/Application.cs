// Stand-in for the Unity engine (UnityEngine): Application and Debug (log lines go to standard output).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "UnityStandIn", "persistent");
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("ERROR: " + message); }
        public static void LogException(Exception exception) { LogError(exception); }
    }
}
