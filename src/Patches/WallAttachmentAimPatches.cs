/*
 * Carries a held wall fitting's aim from the pointer's late update to the next physics step
 * through static fields. After GoPointer.LateUpdate, as the last postfix, a held, sold fitting
 * outside any inventory is checked: aboard a boat, its pose is stored relative to that boat, and
 * in range of a wall its preview is drawn. In the fixed step, the MoveRigidbodyToWalkCol postfix
 * places the same item at that stored pose in the walk collider's space. The fields hold one item
 * at a time, and aimedItem is cleared at the start of every pointer pass.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>Commits a wall fitting's placement at the spot its preview was shown at.</summary>
    /// <remarks>
    /// After the pointer's late update, a held wall fitting aboard a boat has its position and
    /// rotation recorded relative to the boat, and the preview is drawn at the attach point.
    /// When the physics step then moves the item to its walk collider, it is put back where it
    /// was recorded. A fitting that was just attached keeps its preview drawn for a couple of
    /// passes after.
    /// </remarks>
    [HarmonyPatch]
    internal static class WallAttachmentAimPatches
    {
        // The held fitting whose aim was recorded in this pointer pass.
        private static ShipItem aimedItem;

        // The fitting whose preview was last drawn, and for how many more passes it is drawn.
        private static ShipItem previewedItem;
        /// <summary>
        /// Set to FramesShownAfterAttaching whenever a held fitting's preview is drawn, and counted
        /// down in ShowAttachedPreview.
        /// </summary>
        private static int previewFramesLeft;
        /// <summary>
        /// Boat and pose stored in the boat's local space; they are read only for the item in
        /// aimedItem.
        /// </summary>
        private static Transform aimedBoat;
        private static Vector3 aimedPosition;
        private static Quaternion aimedRotation;

        private const string MoveToWalkCopy = "MoveRigidbodyToWalkCol";
        /// <summary>
        /// After a fitting stops being held, its preview is drawn on at most two more passes.
        /// </summary>
        private const int FramesShownAfterAttaching = 2;
        /// <summary>
        /// A slot index above -1 means the item sits in an inventory.
        /// </summary>
        private const int NoSlot = -1;

        // The game's private fields: the item of a rigidbody, whether the rigidbody is on its
        // boat, and the targeter's preview object.
        private static readonly AccessTools.FieldRef<ItemRigidbody, ShipItem> RigidbodyItem =
            Find<ItemRigidbody, ShipItem>("item");
        private static readonly AccessTools.FieldRef<ItemRigidbody, bool> OnBoat =
            Find<ItemRigidbody, bool>("onBoat");
        private static readonly AccessTools.FieldRef<GoPointerTargeter, GameObject> Preview =
            Find<GoPointerTargeter, GameObject>("targeter");

        /// <summary>Stops patching, with a warning, when the game has renamed or retyped what the replacement reads and writes.</summary>
        private static bool Prepare()
        {
            bool found = WallAttachment.IsSupported
                && RigidbodyItem != null && OnBoat != null && Preview != null
                && AccessTools.Method(typeof(ItemRigidbody), MoveToWalkCopy) != null
                && AccessTools.Method(typeof(GoPointer), "LateUpdate") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the wall aiming members - the game may have updated. Items that attach to walls may still land away from their preview on a moving boat.");
            }
            return found;
        }

        /// <summary>
        /// Records where a held wall fitting is aimed and draws its preview, after the game's
        /// own pointer pass.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
        [HarmonyPriority(Priority.Last)]
        private static void AfterPointerLateUpdate(GoPointer __instance)
        {
            // Cleared every pass, so an aim is only applied in the physics step after the pass
            // that recorded it.
            aimedItem = null;
            ShipItem fitting = __instance.GetHeldItem() as ShipItem;
            if (fitting == null || !fitting.wallAttachment || !fitting.sold ||
                fitting.itemRigidbodyC == null || fitting.GetCurrentInventorySlot() > NoSlot ||
                !FixGuard.IsOn(ModConfig.FixPreviewMismatch))
            {
                // No wall fitting is aimed: keep drawing the preview of one just attached.
                ShowAttachedPreview(__instance, fitting);
                return;
            }
            // Only an item aboard has its aim recorded; one not aboard still has its preview
            // drawn, at the unmapped attach point.
            bool aboard = IsAboard(fitting);
            if (aboard)
            {
                RecordAim(fitting);
            }
            // Cleared before drawing, so previewedItem names a fitting only when its preview was
            // drawn this pass.
            previewedItem = null;
            if (WallAttachment.IsInRangeOfWall(fitting) && ShowPreview(__instance, fitting, aboard))
            {
                previewedItem = fitting;
                previewFramesLeft = FramesShownAfterAttaching;
            }
        }

        /// <summary>
        /// Puts the aimed-at item back where it was recorded, after the physics step moved it
        /// to its walk collider.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemRigidbody), "MoveRigidbodyToWalkCol")]
        private static void AfterMoveToWalkCopy(ItemRigidbody __instance)
        {
            if (!Time.inFixedTimeStep)
            {
                // Only the physics step's call is corrected.
                return;
            }
            ShipItem item = RigidbodyItem(__instance);
            // Only the item aimed at this pass is corrected, and only while it is still held and
            // on the boat its aim was stored against.
            if (item == null || item != aimedItem || item.held == null ||
                item.currentActualBoat != aimedBoat || item.currentWalkCol == null ||
                !FixGuard.IsOn(ModConfig.FixPreviewMismatch))
            {
                return;
            }
            // The aim recorded against the boat is applied in the walk collider's space.
            Transform walkCol = item.currentWalkCol;
            // An aimedPosition of (0, 1, 2) in the boat's space lands at
            // walkCol.TransformPoint((0, 1, 2)), the same local spot on the walk collider.
            __instance.transform.SetPositionAndRotation(
                walkCol.TransformPoint(aimedPosition),
                walkCol.rotation * aimedRotation);
        }

        /// <summary>
        /// Keeps drawing the preview of the fitting last previewed, for a few passes, while it
        /// is attached and no longer the held item.
        /// </summary>
        private static void ShowAttachedPreview(GoPointer pointer, ShipItem held)
        {
            ShipItem item = previewedItem;
            // Cleared when nothing was previewed, when that item is still the one in hand, or once
            // the count is used up.
            if (item == null || item == held || previewFramesLeft <= 0)
            {
                previewedItem = null;
                return;
            }
            // The count drops each pass even if nothing is drawn: from 2, the two passes after
            // release may draw, and the third clears previewedItem.
            previewFramesLeft--;
            if (item.itemRigidbodyC != null && item.itemRigidbodyC.attached)
            {
                ShowPreview(pointer, item, IsAboard(item));
            }
        }

        private static bool IsAboard(ShipItem item)
        {
            // The boat, the walk collider and the rigidbody's onBoat flag must all be set;
            // itemRigidbodyC must not be null.
            return item.currentActualBoat != null && item.currentWalkCol != null
                && OnBoat(item.itemRigidbodyC);
        }

        private static void RecordAim(ShipItem item)
        {
            Transform boat = item.currentActualBoat;
            aimedItem = item;
            aimedBoat = boat;
            // Stored relative to the boat so that AfterMoveToWalkCopy can reapply it relative to
            // the walk collider.
            aimedPosition = boat.InverseTransformPoint(item.transform.position);
            aimedRotation = Quaternion.Inverse(boat.rotation) * item.transform.rotation;
        }

        // Draws the targeter's preview at the item's attach point, mapped from the walk
        // collider's space onto the boat for an item aboard. Returns whether it was drawn.
        private static bool ShowPreview(GoPointer pointer, ShipItem item, bool aboard)
        {
            GoPointerTargeter targeter = pointer.GetTargeter();
            GameObject preview = targeter != null ? Preview(targeter) : null;
            // No targeter or no preview object: nothing is drawn, and false keeps previewedItem
            // unset.
            if (preview == null)
            {
                return false;
            }
            Vector3 position = item.GetAttachPos();
            Quaternion rotation = item.GetAttachRot();
            if (aboard)
            {
                // An attach point no nearer the walk collider than the boat is not drawn.
                Transform boat = item.currentActualBoat;
                Transform walkCol = item.currentWalkCol;
                // An attach point 1 m from the walk collider and 5 m from the boat is drawn; at 5
                // m and 1 m it is not.
                if ((position - walkCol.position).sqrMagnitude >= (position - boat.position).sqrMagnitude)
                {
                    return false;
                }
                // The point goes into the walk collider's local space and out through the boat's,
                // the reverse of the mapping in AfterMoveToWalkCopy.
                position = boat.TransformPoint(walkCol.InverseTransformPoint(position));
                rotation = boat.rotation * (Quaternion.Inverse(walkCol.rotation) * rotation);
            }
            preview.transform.SetPositionAndRotation(position, rotation);
            return true;
        }

        // An absent or retyped field comes back as null.
        private static AccessTools.FieldRef<TObject, TField> Find<TObject, TField>(string name) where TObject : class
        {
            System.Reflection.FieldInfo field = AccessTools.Field(typeof(TObject), name);
            if (field == null || field.FieldType != typeof(TField))
            {
                return null;
            }
            return AccessTools.FieldRefAccess<TObject, TField>(field);
        }
    }
}
