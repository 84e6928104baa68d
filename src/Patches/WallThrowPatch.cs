/*
 * Keeps items that attach to walls from being hung on a wall when they are thrown near one. A
 * first-priority prefix on ShipItem.OnDrop clears the item's wall spot before the game's drop code
 * runs. Prepare skips the patch entirely when the needed members are missing.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class WallThrowPatch
    {
        private const string Part = "items that attach to walls";

        private static bool Prepare()
        {
            var ready = WallAttachment.IsSupported &&
                AccessTools.Method(typeof(ShipItem), nameof(ShipItem.OnDrop)) != null;

            if (!ready)
            {
                Plugin.Log.LogWarning("Could not find the wall attachment members - the game may have updated. " +
                    "Items that attach to walls may still be hung on a wall when you throw them near one.");
            }

            return ready;
        }

        // Higher priority than any other OnDrop patch.
        [HarmonyPrefix]
        [HarmonyPatch(typeof(ShipItem), nameof(ShipItem.OnDrop))]
        [HarmonyPriority(Priority.First)]
        private static void BeforeDrop(ShipItem __instance)
        {
            try
            {
                // Only a held wall item that is in range of a wall and dropped on the frame the
                // throw key comes up is changed, so an ordinary drop keeps its wall spot.
                if (__instance.wallAttachment && __instance.held != null && WallAttachment.IsInRangeOfWall(__instance) &&
                    GameInput.GetKeyUp(InputName.Throw) && FixGuard.IsOn(ModConfig.FixThrowing, Part))
                {
                    WallAttachment.ClearWallSpot(__instance);
                }
            }
            catch (Exception error) { FixGuard.Stop(ModConfig.FixThrowing, Part, error); }
        }
    }
}
