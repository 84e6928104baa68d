/*
 * Loads the mod under BepInEx. It binds the settings from the config file, writes every setting to
 * the log, applies the Harmony patches found in this assembly and calls SpatializerVoices.Raise
 * when the sound-direction setting is on. A failure in binding, logging or patch setup stops
 * loading with one error. A failing patch class or a failing spatializer step is contained, so the
 * rest still loads. Window focus changes are passed to FocusClick.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PLUGIN_GUID = "com.melterio.fixes";
        public const string PLUGIN_NAME = "ZenraVo";
        public const string PLUGIN_VERSION = "1.1.0";

        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Log = Logger;

            // The order matters: settings are bound before they are logged or read through
            // FixGuard checks.
            try
            {
                ModConfig.Bind(Config);
                LogSettings();
                ApplyHarmonyPatches();
                RaiseSpatializerVoices();
            }
            catch (Exception e)
            {
                Log.LogError($"{PLUGIN_NAME} failed to load and will not activate: {e}");
                // Returning here skips the loaded message, so a missing loaded line in the log
                // marks a failed start.
                return;
            }

            Log.LogInfo($"{PLUGIN_NAME} v{PLUGIN_VERSION} loaded.");
        }

        private static void RaiseSpatializerVoices()
        {
            try
            {
                if (FixGuard.IsOn(ModConfig.FixSoundDirection))
                {
                    SpatializerVoices.Raise();
                }
            }
            catch (Exception e)
            {
                // A failure here goes to FixGuard.Stop for that one setting instead of reaching
                // the catch in Awake, so the rest of the mod stays loaded.
                FixGuard.Stop(ModConfig.FixSoundDirection, e);
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            FocusClick.OnFocusChanged(hasFocus);
        }

        private void LogSettings()
        {
            Log.LogInfo("Configuration:");
            foreach (KeyValuePair<ConfigDefinition, ConfigEntryBase> setting in Config)
            {
                Log.LogInfo($"  {setting.Key.Key}: {setting.Value.BoxedValue}");
            }
        }

        private static void ApplyHarmonyPatches()
        {
            var harmony = new Harmony(PLUGIN_GUID);

            // Each type gets its own class processor and try block, so a class whose target has
            // changed logs an error without stopping the patches in the other classes.
            foreach (Type patch in AccessTools.GetTypesFromAssembly(Assembly.GetExecutingAssembly()))
            {
                try
                {
                    harmony.CreateClassProcessor(patch).Patch();
                }
                catch (Exception e)
                {
                    Log.LogError($"Could not apply the patches in {patch.Name} - the game may have updated. The fix may not work: {e}");
                }
            }

            foreach (MethodBase patched in harmony.GetPatchedMethods())
            {
                Log.LogInfo($"Patched {patched.DeclaringType}.{patched.Name}");
            }
        }
    }
}
