/*
 * After the held item's collision checker computes its decollision push, the checker is passed to
 * BigItemPlacement.OnPushOutRead so the held item's placement can follow that push. Prepare leaves
 * the postfix out with a warning when GetDecollision is missing, and a failure in the postfix goes
 * to FixGuard.Stop under the rotation center setting.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// THE ITEM YOU ARE HOLDING - After the held item's decollision push has been read, the
    /// placement of the held item is updated so it does not keep rotating around its pivot.
    /// </summary>
    [HarmonyPatch(typeof(PickupableItemCollisionChecker), "GetDecollision")]
    internal static class BigItemPlacementPatch
    {
        /// <summary>
        /// Checked when the game patches it - a rename HIDES it rather than breaking since they
        /// are private names the game never compiles against.
        /// </summary>
        private static bool Prepare()
        {
            bool found = AccessTools.Method(typeof(PickupableItemCollisionChecker), "GetDecollision") != null;
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the held item push - the game may have updated. Small items "
                    + "other mods hold like big items will keep rotating around their pivot.");
            }
            return found;
        }

        /// <summary>
        /// AFTER the check has run.
        /// </summary>
        private static void Postfix(PickupableItemCollisionChecker __instance)
        {
            try
            {
                // Harmony picks up the method as the postfix by its name, so this call runs after
                // every GetDecollision call, whatever the setting.
                BigItemPlacement.OnPushOutRead(__instance);
            }
            catch (System.Exception failure)
            {
                FixGuard.Stop(ModConfig.FixRotationCenter, failure);
            }
        }
    }
}
