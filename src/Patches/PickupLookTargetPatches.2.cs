/*
 * Two GoPointer patches share a set of pointers. A PickUpItem postfix adds the pointer when the
 * FixDroppingAfterPickup setting is on, and that pointer's next LateUpdate postfix removes it and
 * clears pointedAtButton and currentLookDistance. Because the clearing runs after LateUpdate, the
 * values the game just worked out for that frame are overwritten once, and later frames work them
 * out afresh.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Fixes an item still being selected to drop after being picked up in front of other items.
    /// After a pointer picks an item up, its pointed-at button and look distance are cleared at the end
    /// of its next LateUpdate, so the item behind is not kept as the target.
    /// </summary>
    [HarmonyPatch(typeof(GoPointer))]
    internal static class PickupLookTargetPatches
    {
        /// <summary>
        /// Holds pointers waiting for one clear; a pointer added twice before its LateUpdate is
        /// still cleared only once, since a HashSet keeps no duplicates.
        /// </summary>
        private static readonly HashSet<GoPointer> PickedUpBy = new HashSet<GoPointer>();

        static bool Prepare()
        {
            var find = AccessTools.Method(typeof(GoPointer), "PickUpItem") != null &&
                       AccessTools.Method(typeof(GoPointer), "LateUpdate") != null &&
                       HasField("pointedAtButton", typeof(GoPointerButton)) &&
                       HasField("currentLookDistance", typeof(float));
            if (!find)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer pickup or look target - the game may have updated. Items picked up in front of others may still not drop until you look away.");
            }
            return find;
        }

        [HarmonyPostfix, HarmonyPatch("PickUpItem")]
        private static void AfterPickUp(GoPointer __instance)
        {
            if (Configuration.FixGuard.IsOn(Configuration.ModConfig.FixDroppingAfterPickup))
            {
                PickedUpBy.Add(__instance);
            }
        }

        [HarmonyPostfix, HarmonyPatch("LateUpdate")]
        private static void AfterLateUpdate(GoPointer __instance, ref GoPointerButton ___pointedAtButton,
                                            ref float ___currentLookDistance)
        {
            // The Count test skips the lookup on most frames, and Remove both tests membership and
            // drops the entry, so each pickup clears exactly one LateUpdate. The setting is
            // checked only when adding, so a pointer already queued is still cleared.
            if (PickedUpBy.Count == 0 || !PickedUpBy.Remove(__instance)) return;

            ___pointedAtButton = null;
            ___currentLookDistance = 0f;
        }

        /// <summary>
        /// True only if GoPointer has a field of exactly this name and exactly this type.
        /// </summary>
        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
