/*
 * Clears GoPointer's look target right after an item is picked up. Without this, the button
 * pointed at before pickup would stay the target. A PickUpItem postfix records the pointer when
 * the setting is on, and the next LateUpdate postfix takes it out of the set and resets its target
 * fields once. Prepare skips both patches unless the patched methods and the two fields with the
 * expected types exist.
 */
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(GoPointer))]
    internal static class PickupLookTargetPatches
    {
        /// <summary>
        /// Shared by both postfixes. A pointer stays in the set from a pickup until its next
        /// LateUpdate, and being a set, several pickups before that LateUpdate still cause only one
        /// reset.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<GoPointer> PickedUpBy =
            new System.Collections.Generic.HashSet<GoPointer>();

        private static bool Prepare()
        {
            // The field types must match exactly, because the LateUpdate postfix takes these
            // fields by ref as GoPointerButton and float.
            bool supported =
                AccessTools.Method(typeof(GoPointer), "PickUpItem") != null
                && AccessTools.Method(typeof(GoPointer), "LateUpdate") != null
                && HasField("pointedAtButton", typeof(GoPointerButton))
                && HasField("currentLookDistance", typeof(float));

            if (!supported)
            {
                Plugin.Log.LogWarning(
                    "Could not find the GoPointer pickup or look target - the game may have updated. "
                    + "Items picked up in front of others may still not drop until you look away."
                );
            }

            return supported;
        }

        [HarmonyPostfix]
        [HarmonyPatch("PickUpItem")]
        private static void AfterPickUp(GoPointer __instance)
        {
            if (ModConfig.FixDroppingAfterPickup.Value)
            {
                PickedUpBy.Add(__instance);
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch("LateUpdate")]
        private static void AfterLateUpdate(
            GoPointer __instance,
            ref GoPointerButton ___pointedAtButton,
            ref float ___currentLookDistance
        )
        {
            // The Count check exits early on the usual frame with nothing pending. Remove both
            // tests for this pointer and consumes its entry, so the reset runs once per pickup.
            // The setting is checked only at pickup, so a pickup recorded before the setting is
            // turned off is still cleared.
            if (PickedUpBy.Count == 0 || !PickedUpBy.Remove(__instance))
            {
                return;
            }

            // This runs after LateUpdate has chosen its target, so it replaces that frame's result
            // with no target and zero look distance.
            ___pointedAtButton = null;
            ___currentLookDistance = 0f;
        }

        private static bool HasField(string name, System.Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);

            return field != null && field.FieldType == type;
        }
    }
}
