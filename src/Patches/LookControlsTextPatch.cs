/*
 * Empties LookUI's controls hint before each ShowLookText call, so the hint from an earlier look
 * or a held item does not linger. The controlsText field is reached through a field reference
 * built once. Prepare turns the patch off when that reference cannot be built.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    // Clears the controls hint so a stale one disappears as soon as you look at something new.
    [HarmonyPatch(typeof(LookUI), nameof(LookUI.ShowLookText))]
    internal static class LookControlsTextPatch
    {
        /// <summary>
        /// Built while the class is set up, before Harmony calls Prepare. It is null if the field
        /// is absent or is not a TextMesh.
        /// </summary>
        private static readonly AccessTools.FieldRef<LookUI, TextMesh> ControlsText = FindControlsText();

        // Warns at start when a referenced member is missing.
        private static bool Prepare()
        {
            bool supported = ControlsText != null && AccessTools.Method(typeof(LookUI), nameof(LookUI.ShowLookText)) != null;
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the look text members - the game may have updated. "
                    + "The controls hint of a held or earlier looked-at item may still show on other things.");
            }
            return supported;
        }

        // The text itself is written afterwards, so nothing of what you look at is lost.
        [HarmonyPriority(Priority.First)]
        private static void Prefix(LookUI __instance)
        {
            if (!FixGuard.IsOn(ModConfig.FixLeftoverControlsHint))
            {
                return;
            }

            var mesh = ControlsText(__instance);
            if (mesh != null)
            {
                // Only the text is emptied and the mesh itself is left in place, so the text
                // written later in the same call shows as usual.
                mesh.text = string.Empty;
            }
        }

        private static AccessTools.FieldRef<LookUI, TextMesh> FindControlsText()
        {
            var field = AccessTools.Field(typeof(LookUI), "controlsText");
            return field != null && field.FieldType == typeof(TextMesh)
                ? AccessTools.FieldRefAccess<LookUI, TextMesh>(field)
                : null;
        }
    }
}
