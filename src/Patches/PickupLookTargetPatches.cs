/*
 * Forgets the pointer's look target in the late update after it picks an item up. PickUpItem's
 * postfix marks the pointer in a shared set, and that pointer's next LateUpdate postfix takes the
 * mark away and blanks pointedAtButton and currentLookDistance. Marks are only added while the fix
 * is on, and each mark is used by exactly one LateUpdate.
 */
using HarmonyLib;
using System.Collections.Generic;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Lets go of what an item has been picked up in front of, the same frame the pick up
    /// happens.
    /// </summary>
    [HarmonyPatch(typeof(GoPointer))]
    internal static class PickupLookTargetPatches
    {
        // One entry for the pointer taking something up, until its own update forgets it.
        private static readonly HashSet<GoPointer> PickedUpBy = new HashSet<GoPointer>();

        /// <summary>Stops patching, with a log entry, when the game has renamed or retyped what the check reads or writes.</summary>
        private static bool Prepare()
        {
            // Both fields are checked by name and type because the postfix writes them through
            // Harmony's injected ___ arguments.
            bool found = AccessTools.Method(typeof(GoPointer), "PickUpItem") != null &&
                AccessTools.Method(typeof(GoPointer), "LateUpdate") != null &&
                HasField("pointedAtButton", typeof(GoPointerButton)) &&
                HasField("currentLookDistance", typeof(float));
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer pickup or look target - the game may have updated. Items picked up in front of others may still not drop until you look away.");
            }
            return found;
        }

        /// <summary>Remembers that the pointer's update being run is one that just took something up.</summary>
        [HarmonyPostfix]
        [HarmonyPatch("PickUpItem")]
        private static void AfterPickUp(GoPointer __instance)
        {
            if (Configuration.FixGuard.IsOn(Configuration.ModConfig.FixDroppingAfterPickup))
            {
                // A set, so picking up twice before an update still clears the target only once.
                PickedUpBy.Add(__instance);
            }
        }

        /// <summary>Forgets what was being looked at, if this is the pick up's own update.</summary>
        [HarmonyPostfix]
        [HarmonyPatch("LateUpdate")]
        private static void AfterLateUpdate(GoPointer __instance, ref GoPointerButton ___pointedAtButton, ref float ___currentLookDistance)
        {
            // The Count test skips the lookup on the usual frame with no pick up; Remove both
            // tests for the mark and spends it.
            if (PickedUpBy.Count == 0 || !PickedUpBy.Remove(__instance))
            {
                return;
            }
            ___pointedAtButton = null;
            ___currentLookDistance = 0f;
        }

        private static bool HasField(string name, System.Type type)
        {
            System.Reflection.FieldInfo field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
