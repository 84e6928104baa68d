/*
 * Holds the settings plumbing the patches share. FixGuard answers whether a fix, or one named part
 * of it, may run by combining the config value with an in-memory record of fixes that failed.
 * Patches call IsOn before doing work and Stop from their catch blocks, so a stop lasts until the
 * process ends. LegacyConfig moves a value saved under an old key into its new entry by taking it
 * out of ConfigFile's orphaned entries and saving the file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace ZenraVo.Configuration
{
    // A part of the mod stops itself for the rest of the session when the game throws while it's running, because a
    // patch that keeps failing would write to the log for the whole play session.
    internal static class FixGuard
    {
        private static readonly HashSet<ConfigEntryBase> Stopped = new HashSet<ConfigEntryBase>();
        private static readonly Dictionary<ConfigEntryBase, HashSet<string>> StoppedParts = new Dictionary<ConfigEntryBase, HashSet<string>>();

        // The flag, and nothing stopped.
        public static bool IsOn(ConfigEntry<bool> fix)
        {
            // The Count test skips the lookup in the usual case where nothing has failed. A
            // stopped entry stays off even if the user turns its setting back on.
            return fix.Value && (Stopped.Count == 0 || !Stopped.Contains(fix));
        }

        // A mode rather than a flag: the same go-ahead, but only while the mode is the one the fix uses.
        public static bool IsOn<T>(ConfigEntry<T> fix, T mode)
        {
            return EqualityComparer<T>.Default.Equals(fix.Value, mode) && (Stopped.Count == 0 || !Stopped.Contains(fix));
        }

        // One part of a fix, while the rest of that fix stays on. For the places a fix has more than one home.
        public static bool IsOn(ConfigEntry<bool> fix, string part)
        {
            // A whole-fix stop also covers every part, because this goes through IsOn(fix). A part
            // stop leaves the other parts and the part-less callers running.
            return IsOn(fix) && (StoppedParts.Count == 0 || !StoppedParts.TryGetValue(fix, out var parts) || !parts.Contains(part));
        }

        public static void Stop(ConfigEntryBase fix, Exception error)
        {
            // HashSet.Add returns false for a repeat, so each fix logs its error only once however
            // often it fails.
            if (Stopped.Add(fix))
            {
                Plugin.Log.LogError("\"" + fix.Definition.Key + "\" ran into an error and is off until the game restarts: " + error);
            }
        }

        public static void Stop(ConfigEntryBase fix, string part, Exception error)
        {
            if (!StoppedParts.TryGetValue(fix, out var parts))
            {
                parts = new HashSet<string>();
                StoppedParts.Add(fix, parts);
            }
            if (parts.Add(part))
            {
                Plugin.Log.LogError("\"" + fix.Definition.Key + "\" ran into an error and is off for " + part + " until the game restarts: " + error);
            }
        }
    }

    // The settings screen's old flag for a fix, for anyone who set it before the modes: a flag that was on moves over to
    // the mode it turned on, and either way the old entry is asked for no longer so it doesn't stay in the file unused.
    // BepInEx keeps an entry its mod no longer asks for in a list it leaves alone.
    internal static class LegacyConfig
    {
        private static readonly PropertyInfo OrphanedEntries = AccessTools.Property(typeof(ConfigFile), "OrphanedEntries");

        public static void CarryOver(ConfigFile config, ConfigDefinition oldDefinition, ConfigEntry<bool> target)
        {
            // When nothing is taken, either because the old key was never saved, was already
            // carried over, or the orphan list couldn't be read, the target keeps its current
            // value and the file isn't saved.
            if (!TryTake(config, oldDefinition, out var saved))
            {
                return;
            }
            // bool.TryParse ignores case, so "True" or "false" both carry over. A value that isn't
            // a bool leaves the target alone but is still dropped from the file.
            if (bool.TryParse(saved, out var on))
            {
                target.Value = on;
            }
            config.Save();
        }

        public static void Remove(ConfigFile config, ConfigDefinition oldDefinition)
        {
            if (TryTake(config, oldDefinition, out _))
            {
                config.Save();
            }
        }

        private static bool TryTake(ConfigFile config, ConfigDefinition oldDefinition, out string value)
        {
            value = null;
            var orphans = OrphanedEntries?.GetValue(config, null) as Dictionary<ConfigDefinition, string>;
            if (orphans == null)
            {
                Plugin.Log.LogWarning("Could not read the old settings in the settings file - BepInEx may have updated. " +
                    "\"" + oldDefinition.Key + "\" stays in the file unused.");
                return false;
            }
            if (!orphans.TryGetValue(oldDefinition, out value))
            {
                return false;
            }
            // Taking the key out of the orphan list is what keeps it out of the file the next Save
            // writes.
            orphans.Remove(oldDefinition);
            return true;
        }
    }
}
