/*
 * Lifts two placement blocks for a held wall fitting that passes GoesOnWall. After the collision
 * checker's Update, as the last postfix, its red outline is switched off; before the pointer's
 * LateUpdate, the fitting's collision checker is set to allow obstructed dropping. Both rest on
 * the same test, which includes the blocked attachment switch, so turning that fix off stops both.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>Lets a wall fitting be placed while the item in your hand touches something.</summary>
    /// <remarks>
    /// For a held, bought wall fitting in range of a wall, the red outline from the collision
    /// check is turned off, and obstructed dropping is allowed before the pointer's pass.
    /// </remarks>
    [HarmonyPatch]
    internal static class WallAttachmentPatches
    {
        /// <summary>The collision checker this patch allowed obstructed dropping on, until it is taken back.</summary>
        private static PickupableItemCollisionChecker allowedChecker;

        /// <summary>Stops patching, with a warning, when the game has renamed or retyped what the fix reads.</summary>
        private static bool Prepare()
        {
            bool found = WallAttachment.IsSupported &&
                AccessTools.Method(typeof(PickupableItemCollisionChecker), "Update") != null &&
                AccessTools.Field(typeof(PickupableItemCollisionChecker), "item") != null &&
                AccessTools.Method(typeof(GoPointer), "LateUpdate") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the wall placement members - the game may have updated. Items that attach to walls may still refuse a free wall spot when the item in your hand touches something.");
            }
            return found;
        }

        /// <summary>Turns off the red outline of a wall fitting after the collision check has set it.</summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(PickupableItemCollisionChecker), "Update")]
        [HarmonyPriority(Priority.Last)]
        private static void AfterCollisionCheck(ShipItem ___item)
        {
            // The outline flag is tested first, so the wall range check runs only for an item
            // whose outline is on.
            if (___item != null && ((GoPointerButton)___item).enableRedOutline && GoesOnWall(___item))
            {
                ((GoPointerButton)___item).enableRedOutline = false;
            }
        }

        /// <summary>Allows a held wall fitting to be dropped where it is obstructed.</summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
        private static void BeforePointerLateUpdate(GoPointer __instance)
        {
            ShipItem fitting = __instance.GetHeldItem() as ShipItem;
            if (fitting != null && fitting.colChecker != null && GoesOnWall(fitting))
            {
                // Set before the pointer's pass, so that pass already sees the allowance.
                if (!fitting.colChecker.allowObstructedDropping)
                {
                    allowedChecker = fitting.colChecker;
                }
                fitting.colChecker.allowObstructedDropping = true;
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
            // Items with forceDisableRedOutline are passed over, and a slot below 0 means the item
            // is in no inventory.
            return item.wallAttachment && item.held != null && item.sold
                && WallAttachment.IsInRangeOfWall(item)
                && !item.forceDisableRedOutline && item.itemRigidbodyC != null
                && item.GetCurrentInventorySlot() < 0
                && FixGuard.IsOn(ModConfig.FixBlockedAttachment);
        }
    }
}
