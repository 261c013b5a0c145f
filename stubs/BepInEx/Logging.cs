// Stand-in for the BepInEx mod loader (written for this project's host, not the real loader):
// log sources, written to standard output and to BepInEx/LogOutput.log.
using System;
using System.IO;

namespace BepInEx.Logging
{
    /// <summary>A named log source. Each line reads <c>[Info   :Source] text</c>.</summary>
    public class ManualLogSource
    {
        private static readonly object Gate = new object();

        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogError(object data) => Write("Error", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogMessage(object data) => Write("Message", data);
        public void LogInfo(object data) => Write("Info", data);

        private void Write(string level, object data)
        {
            // An exception's ToString() carries its type, message and stack trace.
            string line = "[" + level.PadRight(7) + ":" + SourceName + "] " + (data?.ToString() ?? "null");
            lock (Gate)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
                try
                {
                    if (Directory.Exists(Paths.BepInExRootPath))
                        File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
                }
                catch (IOException) { }
            }
        }
    }
}
