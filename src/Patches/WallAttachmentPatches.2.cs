/*
 * Two patches share one test, GoesOnWall, for a held wall attachment. Before each
 * GoPointer.LateUpdate, the held item's collision checker is set to allow obstructed dropping.
 * After each PickupableItemCollisionChecker.Update, at last priority, the red outline that check
 * turned on is turned off again.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Fixes wall-attached items refusing to be put on a wall while the item in hand touches something.
    /// For a sold wall attachment held in range of a wall, obstructed dropping is allowed and the red
    /// outline the collision check sets is taken back down.
    /// </summary>
    [HarmonyPatch]
    internal static class WallAttachmentPatches
    {
        /// <summary>The collision checker this patch allowed obstructed dropping on, until it is taken back.</summary>
        private static PickupableItemCollisionChecker allowedChecker;

        static bool Prepare()
        {
            bool find = ZenraVo.Runtime.WallAttachment.IsSupported &&
                AccessTools.Method(typeof(PickupableItemCollisionChecker), "Update") != null &&
                AccessTools.Field(typeof(PickupableItemCollisionChecker), "item") != null &&
                AccessTools.Method(typeof(GoPointer), "LateUpdate") != null;
            if (!find)
            {
                Plugin.Log.LogWarning("Could not find the wall placement members - the game may have updated. Items that attach to walls may still refuse a free wall spot when the item in your hand touches something.");
            }
            return find;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupableItemCollisionChecker), "Update")]
        [HarmonyPriority(Priority.Last)]
        private static void AfterCollisionCheck(ShipItem ___item)
        {
            // Last priority puts this after other postfixes on the same Update, so the outline
            // they leave on is the one cleared.
            if (___item != null && ___item.enableRedOutline && GoesOnWall(___item))
            {
                ___item.enableRedOutline = false;
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
        private static void BeforePointerLateUpdate(GoPointer __instance)
        {
            ShipItem heldItem = __instance.GetHeldItem() as ShipItem;
            if (heldItem != null && heldItem.colChecker != null && GoesOnWall(heldItem))
            {
                // Set in the prefix, before the pointer's LateUpdate for this frame runs.
                if (!heldItem.colChecker.allowObstructedDropping)
                {
                    allowedChecker = heldItem.colChecker;
                }
                heldItem.colChecker.allowObstructedDropping = true;
            }
            else if (allowedChecker != null)
            {
                // Taken back once the fitting leaves wall range or the hand, or the fix is off.
                allowedChecker.allowObstructedDropping = false;
                allowedChecker = null;
            }
        }

        private static bool GoesOnWall(ShipItem item)
        {
            // Every test must pass: a held, sold wall attachment in range of a wall, whose outline
            // is not forced off, that has a rigidbody and no inventory slot (below 0), with the
            // FixBlockedAttachment setting on, which is checked last.
            return item.wallAttachment && item.held != null && item.sold && ZenraVo.Runtime.WallAttachment.IsInRangeOfWall(item) && !item.forceDisableRedOutline
                && item.itemRigidbodyC != null && item.GetCurrentInventorySlot() < 0
                && Configuration.FixGuard.IsOn(Configuration.ModConfig.FixBlockedAttachment);
        }
    }
}
