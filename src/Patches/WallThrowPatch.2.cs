/*
 * A first-priority prefix on ShipItem.OnDrop calls WallAttachment.ClearWallSpot for a held wall
 * attachment in range of a wall. It does so only when the left mouse button was released this
 * frame and the FixThrowing setting is on. The spot is cleared before OnDrop and before prefixes
 * of lower priority, so the drop goes ahead with no wall spot.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Keeps wall-attached items from being hung on a wall when they are thrown near one: when a held
    /// wall attachment in range of a wall is let go with the left button, its wall spot is cleared
    /// before the drop.
    /// </summary>
    [HarmonyPatch]
    internal static class WallThrowPatch
    {
        static bool Prepare()
        {
            bool find = ZenraVo.Runtime.WallAttachment.IsSupported &&
                AccessTools.Method(typeof(ShipItem), "OnDrop") != null;
            if (!find)
            {
                Plugin.Log.LogWarning("Could not find the wall attachment members - the game may have updated. Items that attach to walls may still be hung on a wall when you throw them near one.");
            }
            return find;
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(ShipItem), "OnDrop")]
        [HarmonyPriority(Priority.First)]
        private static void BeforeDrop(ShipItem __instance)
        {
            // GetKeyUp is true only on the frame the left button is released, so drops started by
            // other input keep their wall spot.
            if (__instance.wallAttachment && __instance.held != null && ZenraVo.Runtime.WallAttachment.IsInRangeOfWall(__instance)
                && GameInput.GetKeyUp(InputName.LMB)
                && Configuration.FixGuard.IsOn(Configuration.ModConfig.FixThrowing))
            {
                ZenraVo.Runtime.WallAttachment.ClearWallSpot(__instance);
            }
        }
    }
}
