/*
 * Binds the mod's settings, logs each one, then applies every patch class in this assembly through
 * Harmony. If binding or logging fails, the error is logged and the loaded message is never
 * written. Each change of window focus is passed on to FocusClick.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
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
        public const string PLUGIN_VERSION = "1.2.0";

        /// <summary>
        /// Replaces the base Logger so that static code elsewhere can log through Plugin.Log. It is
        /// set first in Awake, before anything that might log.
        /// </summary>
        internal static new ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Log = Logger;
            try
            {
                ModConfig.Bind(Config);
                LogSettings();
                ApplyHarmonyPatches();
            }
            catch (Exception error)
            {
                // Failures in binding or logging the settings land here. Patch failures are caught
                // per class inside ApplyHarmonyPatches, so they do not stop loading.
                Log.LogError(PLUGIN_NAME + " failed to load and will not activate: " + error);
                return;
            }
            Log.LogInfo(PLUGIN_NAME + " v" + PLUGIN_VERSION + " loaded.");
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            FocusClick.OnFocusChanged(hasFocus);
        }

        private void LogSettings()
        {
            Log.LogInfo("Configuration:");
            foreach (var entry in Config)
            {
                // Config enumerates definition and entry pairs, and BoxedValue prints the current
                // value whatever its type.
                Log.LogInfo("  " + entry.Key.Key + ": " + entry.Value.BoxedValue);
            }
        }

        // Each patch is applied on its own so that one pattern the game changed only takes that
        // fix out, not all of them. A failed fix is logged by name, together with every fix that
        // did apply.
        private static void ApplyHarmonyPatches()
        {
            Harmony harmony = new Harmony(PLUGIN_GUID);
            foreach (Type patchClass in AccessTools.GetTypesFromAssembly(Assembly.GetExecutingAssembly()))
            {
                try
                {
                    harmony.CreateClassProcessor(patchClass).Patch();
                }
                catch (Exception error)
                {
                    Log.LogError("Could not apply the patches in " + patchClass.Name
                        + " - the game may have updated. The fix may not work: " + error);
                }
            }

            // Lists only the methods patched under this Harmony id, so the log shows which targets
            // were reached.
            foreach (var patched in harmony.GetPatchedMethods())
            {
                Log.LogInfo("Patched " + patched.DeclaringType + "." + patched.Name);
            }
        }
    }
}
