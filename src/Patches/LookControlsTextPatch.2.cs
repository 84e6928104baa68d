/*
 * Clears the look UI's controls hint at the start of every LookUI.ShowLookText. The private
 * controlsText field is read through a field reference bound once.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// A previous look's controls hint outlives the look: nothing removes it when the look
    /// moves away. Cleared whenever the look text is put up; a hint that is still wanted is
    /// put up again inside the same step. Skipped if a game update renamed the
    /// field; the other fixes keep working.
    /// </summary>
    [HarmonyPatch(typeof(LookUI), "ShowLookText")]
    internal static class LookControlsTextPatch
    {
        /// <summary>
        /// This is null when the field is missing or no longer a TextMesh; Prepare then skips the
        /// patch.
        /// </summary>
        private static readonly AccessTools.FieldRef<LookUI, TextMesh> ControlsText = FindControlsText();

        private static bool Prepare()
        {
            var supported = ControlsText != null
                && AccessTools.Method(typeof(LookUI), "ShowLookText") != null;
            if (!supported)
                Plugin.Log.LogWarning(@"Could not find the look text members - the game may have updated. The controls hint of a held or earlier looked-at item may still show on other things.");
            return supported;
        }

        /// <summary>
        /// Before the step's own writes: the controls mesh is written only while a hint is
        /// wanted, so clearing it first leaves a hint put up later in the same step on top.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        private static void Prefix(LookUI __instance)
        {
            // With the setting off, the old hint is left in place as the game would leave it.
            // Priority.First puts this ahead of other prefixes on the same step, so hints they put
            // up are not wiped.
            if (!FixGuard.IsOn(ModConfig.FixLeftoverControlsHint))
                return;
            var controls = ControlsText(__instance);
            // A LookUI without a controls mesh is skipped rather than failing the whole look step.
            if (controls != null)
                controls.text = string.Empty;
        }

        private static AccessTools.FieldRef<LookUI, TextMesh> FindControlsText()
        {
            var field = AccessTools.Field(typeof(LookUI), "controlsText");
            // FieldRefAccess takes the checked FieldInfo itself, so the reference binds to exactly
            // the field tested.
            return field != null && field.FieldType == typeof(TextMesh)
                ? AccessTools.FieldRefAccess<LookUI, TextMesh>(field)
                : null;
        }
    }
}
