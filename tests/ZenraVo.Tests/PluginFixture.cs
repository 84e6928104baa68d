using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenraVo.Tests
{
    // Starts the plug-in the way the host does: BepInEx's paths in a fresh folder, then Plugin added
    // to a GameObject, whose Awake binds the settings and applies the patches.
    public sealed class PluginFixture
    {
        public PluginFixture()
        {
            Start(null);
        }

        public string Folder { get; private set; }

        public string Log => File.ReadAllText(Path.Combine(Folder, "LogOutput.log"));

        public string SettingsFile => Path.Combine(Folder, "config", Plugin.PLUGIN_GUID + ".cfg");

        // Runs the body with the option set to the value, then sets it back.
        public static void With<T>(ConfigEntry<T> option, T value, Action body)
        {
            T was = option.Value;
            option.Value = value;
            try
            {
                body();
            }
            finally
            {
                option.Value = was;
            }
        }

        public static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual.ToString("F4")}");
        }

        // Calls a method by name, private ones too, as the game calls its own.
        public static void Run(object target, string method, params object[] args)
        {
            AccessTools.Method(target.GetType(), method).Invoke(target, args);
        }

        // Takes out the patches of an earlier start, then starts again with the given settings file.
        public Plugin Start(string settings)
        {
            new Harmony(Plugin.PLUGIN_GUID).UnpatchAll(Plugin.PLUGIN_GUID);
            Folder = Path.Combine(Path.GetTempPath(), "zenravo-" + Guid.NewGuid().ToString("N"));
            Paths.SetRoot(Folder);
            if (settings != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
                File.WriteAllText(SettingsFile, settings);
            }
            return new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        }
    }

    [CollectionDefinition("Plugin")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
