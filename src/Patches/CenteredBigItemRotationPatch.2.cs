/*
 * After each GoPointer.LateUpdate, asks CenteredBigItemRotation to keep a held big item rotating
 * around its center instead of its pivot. Prepare skips the patch, with a warning, when the helper
 * reports its fields missing. Any exception stops the rotation-center fix through FixGuard rather
 * than being thrown.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    internal static class CenteredBigItemRotationPatch
    {
        private static bool Prepare()
        {
            if (!CenteredBigItemRotation.IsSupported)
            {
                Plugin.Log.LogWarning(
                    "Could not find the GoPointer fields for held big items - the game may have updated. Big items will keep rotating around their pivot."
                );
            }

            return CenteredBigItemRotation.IsSupported;
        }

        private static void Postfix(GoPointer __instance)
        {
            try
            {
                CenteredBigItemRotation.KeepHeldItemCentered(__instance);
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixRotationCenter, e);
            }
        }
    }
}
