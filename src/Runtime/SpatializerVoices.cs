/*
 * Raises the Oculus spatializer's global voice limit to 256 through its native export. Raise
 * records that the limit is wanted and applies it. RaiseAgain reapplies it only after Raise has
 * run, for when the game has since set its own limit. Apply reads the game's limit from the
 * spatializer settings by reflection and does nothing if it is already 256 or more. Otherwise it
 * calls the native setter and logs the change. It also warns if spatialized sounds were already
 * playing.
 */
using System;
using System.Runtime.InteropServices;
using HarmonyLib;
using UnityEngine;

namespace ZenraVo.Runtime
{
    internal static class SpatializerVoices
    {
        private const string SpatializerLibrary = "AudioPluginOculusSpatializer";
        /// <summary>
        /// The native call returns 0 when it takes the new limit.
        /// </summary>
        private const int Accepted = 0;
        /// <summary>
        /// Assumed when the settings cannot be read.
        /// </summary>
        private const int GameDefaultLimit = 64;
        private const int VoiceLimit = 256;
        /// <summary>
        /// Set by Raise, so RaiseAgain does nothing before the first Raise.
        /// </summary>
        private static bool raised;

        [DllImport(SpatializerLibrary)]
        private static extern int OSP_SetGlobalVoiceLimit(int voiceLimit);

        public static void Raise()
        {
            raised = true;
            Apply("Set");
        }

        public static void RaiseAgain()
        {
            if (raised)
            {
                Apply("Set again, after the game set its own,");
            }
        }

        private static void Apply(string verb)
        {
            var gameLimit = GameVoiceLimit();
            // With settings at 64, the limit is raised to 256. With settings at 300, nothing is
            // changed.
            if (gameLimit >= VoiceLimit)
            {
                return;
            }

            if (!SetLimit())
            {
                return;
            }

            Plugin.Log.LogInfo(
                string.Format("{0} the spatializer's voice limit from {1} to {2}.", verb, gameLimit, VoiceLimit)
            );

            if (SpatializedSoundsPlaying())
            {
                Plugin.Log.LogWarning(
                    "The spatializer was already playing sounds, so the new voice limit may not take effect."
                    + " Footsteps and other sounds may still come from the wrong side after loading a save."
                );
            }
        }

        private static bool SetLimit()
        {
            int result;
            try
            {
                // A missing library or export surfaces here as an exception, such as
                // DllNotFoundException or EntryPointNotFoundException. It is logged and reported
                // as failure.
                result = OSP_SetGlobalVoiceLimit(VoiceLimit);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning(
                    "Could not call the spatializer - the game may have updated."
                    + " Footsteps and other sounds may come from the wrong side after loading a save. "
                    + e.GetType().Name
                    + ": "
                    + e.Message
                );
                return false;
            }

            if (result != Accepted)
            {
                Plugin.Log.LogWarning(
                    string.Format(
                        "The spatializer refused a voice limit of {0} (code {1})."
                        + " Footsteps and other sounds may come from the wrong side after loading a save.",
                        VoiceLimit,
                        result
                    )
                );
                return false;
            }

            return true;
        }

        private static int GameVoiceLimit()
        {
            try
            {
                // Each reflection step is checked in turn. A missing type, property, instance or
                // field, a field that is not an int, or any exception all fall back to the
                // default.
                var settingsType = AccessTools.TypeByName("ONSPSettings");
                var instance = settingsType != null ? AccessTools.Property(settingsType, "Instance") : null;
                var voiceLimit = settingsType != null ? AccessTools.Field(settingsType, "voiceLimit") : null;
                var settings = instance != null ? instance.GetValue(null, null) : null;
                if (settings != null && voiceLimit != null && voiceLimit.FieldType == typeof(int))
                {
                    return (int)voiceLimit.GetValue(settings);
                }
            }
            catch (Exception)
            {
                return GameDefaultLimit;
            }

            return GameDefaultLimit;
        }

        private static bool SpatializedSoundsPlaying()
        {
            foreach (var source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
            {
                if (source.spatialize && source.isPlaying)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
