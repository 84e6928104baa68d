/*
 * Harmony patches keep a barrel a big item across drinking. Around each ShipItemBottle.OnAltHeld
 * call, the prefix captures state and the postfix hands that same state to BigContainerDrinking so
 * it can notice the item turning small. After ExtraLateUpdate the item is restored once drinking
 * ends, and after GoPointer.LateUpdate the returning item is eased back. Every step catches its
 * own exceptions and reports them with this fix's setting to FixGuard.Stop.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Barrels turn into small items for one game tick while you drink from them, which breaks their
    /// holding transform for the rest of the hold.
    /// </summary>
    internal static class BigContainerDrinkingPatches
    {
        /// <summary>
        /// Logged from BottlePatches.Prepare only, so HolderPatches skips silently on the same
        /// condition.
        /// </summary>
        private const string UnsupportedWarning =
            "Could not find the GoPointer fields for held big items - the game may have updated. " +
            "Barrels will stay small items after drinking until dropped.";

        /// <summary>Restores a big item when drinking from a barrel turns it small for a tick.</summary>
        [HarmonyPatch(typeof(ShipItemBottle))]
        private static class BottlePatches
        {
            /// <summary>
            /// Returning false makes Harmony skip every patch in this class, so nothing is patched
            /// when BigContainerDrinking.IsSupported is false.
            /// </summary>
            private static bool Prepare()
            {
                if (!BigContainerDrinking.IsSupported)
                {
                    Plugin.Log.LogWarning(UnsupportedWarning);
                }

                return BigContainerDrinking.IsSupported;
            }

            [HarmonyPrefix]
            [HarmonyPatch(nameof(ShipItemBottle.OnAltHeld))]
            private static void BeforeDrinkingStep(ShipItemBottle __instance,
                out BigContainerDrinking __state)
            {
                // Assigned before the try because an out parameter must be set even if capturing
                // throws; the postfix then receives null.
                __state = null;
                try
                {
                    __state = BigContainerDrinking.CaptureBeforeDrinkingStep(__instance);
                }
                catch (System.Exception e)
                {
                    FixGuard.Stop(ModConfig.FixBarrelsAfterDrinking, e);
                }
            }

            [HarmonyPostfix]
            [HarmonyPatch(nameof(ShipItemBottle.OnAltHeld))]
            private static void AfterDrinkingStep(ShipItemBottle __instance,
                BigContainerDrinking __state)
            {
                try
                {
                    // Harmony passes the object this patch's prefix produced, or null if capturing
                    // failed.
                    BigContainerDrinking.TrackIfTurnedSmall(__instance, __state);
                }
                catch (System.Exception e)
                {
                    FixGuard.Stop(ModConfig.FixBarrelsAfterDrinking, e);
                }
            }

            [HarmonyPostfix]
            [HarmonyPatch("ExtraLateUpdate")]
            private static void AfterLateUpdate(ShipItemBottle __instance)
            {
                try
                {
                    // IsDrinking is read after the game's own late update, so the restore sees the
                    // drinking state for this frame.
                    BigContainerDrinking.RestoreWhenDrinkingEnds(__instance, __instance.IsDrinking());
                }
                catch (System.Exception e)
                {
                    FixGuard.Stop(ModConfig.FixBarrelsAfterDrinking, e);
                }
            }
        }

        /// <summary>Eases a returning item after GoPointer's late update.</summary>
        [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
        private static class HolderPatches
        {
            private static bool Prepare()
            {
                return BigContainerDrinking.IsSupported;
            }

            [HarmonyPostfix]
            [HarmonyPriority(Priority.Low)]
            private static void AfterHolderLateUpdate(GoPointer __instance)
            {
                try
                {
                    BigContainerDrinking.EaseReturningItem(__instance);
                }
                catch (System.Exception e)
                {
                    FixGuard.Stop(ModConfig.FixBarrelsAfterDrinking, e);
                }
            }
        }
    }
}
