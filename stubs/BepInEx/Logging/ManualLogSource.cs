// Plain stand-in for BepInEx's ManualLogSource: each line goes to the console and to
// LogOutput.log in Paths.BepInExRootPath.
using System;
using System.IO;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info   ", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error  ", data);

        private void Write(string level, object data)
        {
            // BepInEx's source only raises LogEvent; listeners write the console and
            // LogOutput.log.
            var line = "[" + level + ":" + sourceName + "] " + data;
            Console.WriteLine(line);
            Directory.CreateDirectory(Paths.BepInExRootPath);
            File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
        }
    }
}
