/*
 * Keeps the set of ConfigEntry<bool> settings whose code has thrown; IsOn reads a setting's value
 * together with that set, and Stop adds to the set and logs the error once.
 */
using BepInEx.Configuration;
using System;
using System.Collections.Generic;

namespace ZenraVo.Configuration
{
    /// <summary>
    /// Stops one fix from doing anything when something inside it throws - which a game update is the
    /// likely cause of - instead of breaking everything else this mod is doing.
    /// Checked at the top of every fix's own code rather than by a single gate on its patches, since
    /// one patch can serve several fixes. A stopped fix stays off until the game restarts.
    /// </summary>
    internal static class FixGuard
    {
        private static readonly HashSet<ConfigEntry<bool>> Stopped = new HashSet<ConfigEntry<bool>>();

        public static bool IsOn(ConfigEntry<bool> fix)
        {
            // A setting counts as on only while its value is true and it has not been stopped; the
            // Count test skips the hash lookup while nothing has failed.
            return fix.Value && (Stopped.Count == 0 || !Stopped.Contains(fix));
        }

        public static void Stop(ConfigEntry<bool> fix, Exception error)
        {
            // Add returns false for a setting already stopped, so only its first error is logged.
            if (Stopped.Add(fix))
            {
                Plugin.Log.LogError(string.Format(
                    "\"{0}\" ran into an error and is off until the game restarts: {1}",
                    fix.Definition.Key, error));
            }
        }
    }
}
