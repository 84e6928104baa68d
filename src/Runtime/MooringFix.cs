/*
 * Decides lazily, on the first read of IsAvailable, whether this mod's mooring line handling runs.
 * It runs only when no plugin with the MooringLineFix GUID is loaded and every mooring line member
 * was found.
 */
using BepInEx.Bootstrap;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Whether this mod handles mooring lines: not when MooringLineFix is installed or the
    /// line members are missing. Decided once.
    /// </summary>
    internal static class MooringFix
    {
        private const string MooringLineFixGuid = "SampleAuthor.Moorlinefix";

        private static bool isResolved;
        private static bool isAvailable;

        public static bool IsAvailable
        {
            get
            {
                if (!isResolved)
                {
                    Resolve();
                }

                return isAvailable;
            }
        }

        private static void Resolve()
        {
            // Set before the checks, so a failed check is not retried and its log line appears
            // only once.
            isResolved = true;
            // Chainloader.PluginInfos is keyed by plugin GUID.
            if (Chainloader.PluginInfos.ContainsKey(MooringLineFixGuid))
            {
                Plugin.Log.LogInfo("MooringLineFix is installed, so ZenraVo leaves mooring lines to it.");
                return;
            }

            if (!MooringLineFields.AreFound)
            {
                Plugin.Log.LogWarning(
                    "Could not find the mooring line members - the game may have updated. " +
                    "Moored boats may still come loose, and mooring lines may still change their length.");
                return;
            }

            isAvailable = true;
        }
    }
}
