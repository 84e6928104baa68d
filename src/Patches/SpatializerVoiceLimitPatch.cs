/*
 * Patches ONSPAudioSource.OnBeforeSceneLoadRuntimeMethod, found by name at runtime, with a postfix
 * that calls SpatializerVoices.RaiseAgain when the FixSoundDirection setting is on. The type is
 * looked up with AccessTools.TypeByName instead of being referenced directly, so when it is absent
 * only this patch is skipped. Prepare and TargetMethod both resolve the target through Setup.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using System;
using System.Reflection;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Keeps sounds spatialized after loading a save. After the spatializer's own setup runs, the
    /// voice limit is raised again.
    /// </summary>
    [HarmonyPatch]
    internal static class SpatializerVoiceLimitPatch
    {
        private const string SetupType = "ONSPAudioSource";
        private const string SetupMethod = "OnBeforeSceneLoadRuntimeMethod";

        static bool Prepare()
        {
            bool found = Setup() != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the game's spatializer setup - the game may have updated. Footsteps and other sounds may still come from one side after loading a save.");
            }
            return found;
        }

        /// <summary>
        /// Harmony patches whatever this returns; it is reached only after Prepare returned true,
        /// so it is not null here.
        /// </summary>
        static MethodBase TargetMethod()
        {
            return Setup();
        }

        static void Postfix()
        {
            try
            {
                if (!FixGuard.IsOn(ModConfig.FixSoundDirection)) return;
                Runtime.SpatializerVoices.RaiseAgain();
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixSoundDirection, error);
            }
        }

        /// <summary>
        /// Null when either the type or the method cannot be found.
        /// </summary>
        private static MethodInfo Setup()
        {
            Type type = AccessTools.TypeByName(SetupType);
            return type != null ? AccessTools.Method(type, SetupMethod) : null;
        }
    }
}
