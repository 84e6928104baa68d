/*
 * Harmony patches that route bottle items through Runtime.BigContainerDrinking so a big container
 * stays held as a big item after drinking. Around each OnAltHeld call, the prefix captures a
 * snapshot and the postfix passes it to TrackIfTurnedSmall. After each ExtraLateUpdate, the item's
 * current drinking state goes to RestoreWhenDrinkingEnds, and after each GoPointer.LateUpdate,
 * EaseReturningItem runs for that pointer. Both patch classes are skipped entirely when
 * IsSupported is false.
 */
using HarmonyLib;

namespace ZenraVo.Patches
{
    internal static class BigContainerDrinkingPatches
    {
        private const string UnsupportedWarning =
            "Could not find the GoPointer fields for held big items - the game may have updated. "
            + "Barrels will stay small items after drinking until dropped.";

        [HarmonyPatch(typeof(ShipItemBottle))]
        private static class BottlePatches
        {
            /// <summary>
            /// Harmony calls Prepare before applying this class's patches, and returning false
            /// skips all of them. Only this class logs the warning, so it appears once even though
            /// HolderPatches checks the same flag.
            /// </summary>
            private static bool Prepare()
            {
                if (!Runtime.BigContainerDrinking.IsSupported)
                {
                    Plugin.Log.LogWarning(UnsupportedWarning);
                }

                return Runtime.BigContainerDrinking.IsSupported;
            }

            [HarmonyPrefix]
            [HarmonyPatch("OnAltHeld")]
            private static void BeforeDrinkingStep(ShipItemBottle __instance, out Runtime.BigContainerDrinking __state)
            {
                __state = Runtime.BigContainerDrinking.CaptureBeforeDrinkingStep(__instance);
            }

            [HarmonyPostfix]
            [HarmonyPatch("OnAltHeld")]
            private static void AfterDrinkingStep(ShipItemBottle __instance, Runtime.BigContainerDrinking __state)
            {
                Runtime.BigContainerDrinking.TrackIfTurnedSmall(__instance, __state);
            }

            [HarmonyPostfix]
            [HarmonyPatch("ExtraLateUpdate")]
            private static void AfterLateUpdate(ShipItemBottle __instance)
            {
                Runtime.BigContainerDrinking.RestoreWhenDrinkingEnds(__instance, __instance.IsDrinking());
            }
        }

        [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
        private static class HolderPatches
        {
            private static bool Prepare()
            {
                return Runtime.BigContainerDrinking.IsSupported;
            }

            /// <summary>
            /// Low priority makes this postfix run after normal-priority postfixes on
            /// GoPointer.LateUpdate, so its adjustment is applied last.
            /// </summary>
            [HarmonyPostfix]
            [HarmonyPriority(Priority.Low)]
            private static void AfterHolderLateUpdate(GoPointer __instance)
            {
                Runtime.BigContainerDrinking.EaseReturningItem(__instance);
            }
        }
    }
}
