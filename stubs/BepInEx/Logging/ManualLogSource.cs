// Replacement for BepInEx's ManualLogSource and Logger: writes "[Level:Source] text" lines to the console and to listeners.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);

        public void LogWarning(object data) => Log("Warning", data);

        public void LogError(object data) => Log("Error", data);

        public void LogDebug(object data) => Log("Debug", data);

        private void Log(string level, object data) => Logger.Write($"[{level}:{_sourceName}] {data}");
    }

    public static class Logger
    {
        // Lets hosts and tests collect what was logged.
        public static event Action<string> LineLogged;

        // BepInEx writes out only the sources made here.
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);

        internal static void Write(string line)
        {
            Console.Out.WriteLine(line);
            LineLogged?.Invoke(line);
        }
    }
}
