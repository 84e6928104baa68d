/*
 * A postfix on SaveLoadManager.SaveModData calls MooringLineSave.Write after the game's own mod
 * data is written. It is applied only when MooringLineSave reports support and MooringLineFields
 * found its fields, and an error stops the FixMooringLineLength setting.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using System;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Writes each boat's saved mooring lines into the save once the save has written its usual mod data.
    /// </summary>
    [HarmonyPatch(typeof(SaveLoadManager), "SaveModData")]
    internal static class MooringLineSavePatch
    {
        static bool Prepare()
        {
            // The warning covers only the save side; when MooringLineFields.AreFound is false the
            // patch is still skipped, without this message.
            if (!MooringLineSave.IsSupported)
            {
                Plugin.Log.LogWarning("Could not find the save's mod data - the game may have updated. Mooring lines may not keep their length after loading.");
            }
            return MooringLineSave.IsSupported && MooringLineFields.AreFound;
        }

        static void Postfix()
        {
            try
            {
                MooringLineSave.Write();
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixMooringLineLength, error);
            }
        }
    }
}
