/*
 * A postfix on the pointer's LateUpdate passes the pointer to
 * CenteredBigItemRotation.KeepHeldItemCentered each frame, after the game's own update for that
 * frame. Whether the patch is applied depends on CenteredBigItemRotation.IsSupported, read in
 * Prepare; a failure in the postfix is handed to FixGuard.Stop under the rotation center setting.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// THE ITEM YOU ARE EXAMINING - After the pointer's own update, a held big item is kept
    /// centered, so it does not rotate around its pivot.
    /// </summary>
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    internal static class CenteredBigItemRotationPatch
    {
        /// Checked when the game patches it - a rename leaves this answering to nothing rather than
        /// breaking, since the fields are private names the game never compiles against
        private static bool Prepare()
        {
            if (!CenteredBigItemRotation.IsSupported)
            {
                Plugin.Log.LogWarning(
                    "Could not find the GoPointer fields for held big items - the game may have updated. "
                    + "Big items will keep rotating around their pivot.");
            }
            return CenteredBigItemRotation.IsSupported;
        }

        /// <summary>
        /// After the pointer's own update for the frame.
        /// </summary>
        private static void Postfix(GoPointer __instance)
        {
            try
            {
                // Running after LateUpdate means the game's own placement for the frame is already
                // done when this call runs.
                CenteredBigItemRotation.KeepHeldItemCentered(__instance);
            }
            catch (System.Exception failure)
            {
                FixGuard.Stop(ModConfig.FixRotationCenter, failure);
            }
        }
    }
}
