// Stand-in for BepInEx 5's logging, written for this project: a log source that prints each
// message as one line on the console.

using System;

namespace BepInEx.Logging
{
    /// <summary>A named log source. Each message is one line "[Level  :    Source] message" on Console.Out.</summary>
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        private void Log(string level, object data)
        {
            // Console.Out is looked up at each call, so a redirected console sees the line.
            Console.Out.WriteLine($"[{level,-7}:{_sourceName,10}] {data}");
        }

        public void LogError(object data)
        {
            Log("Error", data);
        }

        public void LogWarning(object data)
        {
            Log("Warning", data);
        }

        public void LogInfo(object data)
        {
            Log("Info", data);
        }
    }
}
