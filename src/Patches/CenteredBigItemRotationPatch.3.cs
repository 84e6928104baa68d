using HarmonyLib;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    // Patches GoPointer.LateUpdate() so a held big item rotates around its centre
    // instead of around its pivot.
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    static class CenteredBigItemRotationPatch
    {
        static bool Prepare()
        {
            if (!CenteredBigItemRotation.IsSupported)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer fields for held big items - the game may have updated. " +
                    "Big items will keep rotating around their pivot.");
            }
            return CenteredBigItemRotation.IsSupported;
        }

        static void Postfix(GoPointer __instance)
        {
            CenteredBigItemRotation.KeepHeldItemCentered(__instance);
        }
    }
}
