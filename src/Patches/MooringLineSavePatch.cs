/*
 * Adds the mooring line lengths to the save's mod data each time the game writes it, through a
 * postfix on SaveModData.
 */
using HarmonyLib;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>Writes the mooring line lengths into the save's mod data when the game saves it.</summary>
    [HarmonyPatch(typeof(SaveLoadManager), "SaveModData")]
    internal static class MooringLineSavePatch
    {
        private static bool Prepare()
        {
            if (!MooringLineSave.IsSupported)
            {
                Plugin.Log.LogWarning("Could not find the save's mod data - the game may have updated. Mooring lines may not keep their length after loading.");
            }
            // The warning covers only missing mod data, but patching also needs the rope fields.
            return MooringLineSave.IsSupported && MooringLineFields.AreFound;
        }

        private static void Postfix()
        {
            try
            {
                MooringLineSave.Write();
            }
            catch (System.Exception error)
            {
                // A failing write switches off only the line length fix, and the game's save has
                // already run.
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixMooringLineLength, error);
            }
        }
    }
}
