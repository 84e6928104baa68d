// Plain stand-in for BepInEx's Paths. SetRoot is the stand-in's own: the host points every path
// into one BepInEx folder.
using System;
using System.IO;

namespace BepInEx
{
    public static class Paths
    {
        static Paths()
        {
            SetRoot(Path.Combine(Environment.CurrentDirectory, "BepInEx"));
        }

        public static string BepInExRootPath { get; private set; }
        public static string ConfigPath { get; private set; }
        public static string PluginPath { get; private set; }
        public static string CachePath { get; private set; }

        public static void SetRoot(string folder)
        {
            BepInExRootPath = Path.GetFullPath(folder);
            ConfigPath = Path.Combine(BepInExRootPath, "config");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
            CachePath = Path.Combine(BepInExRootPath, "cache");
        }
    }
}
