/*
 * Works in two phases. After every GoPointer.LateUpdate, at last priority, a held and sold wall
 * attachment on a boat has its pose recorded relative to the boat; when it is also in range of a
 * wall, the pointer's preview object is moved to the item's attach pose. Later, when the game
 * moves an item's rigidbody to the walking copy during a fixed step, the recorded local pose is
 * applied again against the walking copy's transform. Static fields carry the aim and the preview
 * from the pointer patch to the rigidbody patch and across frames, so only one item is tracked at
 * a time.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Fixes the wall aiming preview putting the item somewhere it will never go on a moving boat.
    /// The preview is placed from the item's attach position and rotation, carried from the walking
    /// copy of the boat onto the boat itself, and the held item's aim is recorded relative to the boat
    /// so that it is put back in the same spot when the rigidbody is moved to the walking copy.
    /// The preview is kept up for a few frames after the item attaches.
    /// </summary>
    [HarmonyPatch]
    internal static class WallAttachmentAimPatches
    {
        /// <summary>
        /// The ItemRigidbody method patched by AfterMoveToWalkCopy; both the attribute and Prepare
        /// use this name.
        /// </summary>
        private const string MoveToWalkCopy = "MoveRigidbodyToWalkCol";
        /// <summary>
        /// How many pointer updates still show the preview after the item leaves the hand: with 2,
        /// the preview is placed on the next two updates and dropped on the third.
        /// </summary>
        private const int FramesShownAfterAttaching = 2;

        /// <summary>
        /// Accessors are built once; Find gives null for a missing or differently typed field, and
        /// Prepare then skips all of these patches.
        /// </summary>
        private static readonly AccessTools.FieldRef<ItemRigidbody, ShipItem> RigidbodyItem =
            Find<ItemRigidbody, ShipItem>("item");
        private static readonly AccessTools.FieldRef<ItemRigidbody, bool> OnBoat =
            Find<ItemRigidbody, bool>("onBoat");
        private static readonly AccessTools.FieldRef<GoPointerTargeter, GameObject> Preview =
            Find<GoPointerTargeter, GameObject>("targeter");

        /// <summary>
        /// The held item whose aim was recorded this frame, relative to its boat.
        /// </summary>
        private static ShipItem aimedItem;
        /// <summary>
        /// The item whose preview was last shown, kept for a few frames once it attaches.
        /// </summary>
        private static ShipItem previewedItem;
        /// <summary>
        /// Counts down in ShowAttachedPreview and is reset to FramesShownAfterAttaching each time
        /// the held item's preview is shown.
        /// </summary>
        private static int previewFramesLeft;
        /// <summary>
        /// aimedBoat, aimedPosition and aimedRotation are written together by RecordAim and read
        /// only when aimedItem matches.
        /// </summary>
        private static Transform aimedBoat;
        private static Vector3 aimedPosition;
        private static Quaternion aimedRotation;

        static bool Prepare()
        {
            bool find = ZenraVo.Runtime.WallAttachment.IsSupported && RigidbodyItem != null && OnBoat != null && Preview != null &&
                AccessTools.Method(typeof(ItemRigidbody), MoveToWalkCopy) != null &&
                AccessTools.Method(typeof(GoPointer), "LateUpdate") != null;
            if (!find)
            {
                Plugin.Log.LogWarning("Could not find the wall aiming members - the game may have updated. Items that attach to walls may still land away from their preview on a moving boat.");
            }
            return find;
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
        [HarmonyPriority(Priority.Last)]
        private static void AfterPointerLateUpdate(GoPointer __instance)
        {
            // Reset on every call, so a recorded aim lasts only until the next pointer update and
            // is set again only if the held item still qualifies.
            aimedItem = null;

            ShipItem heldItem = __instance.GetHeldItem() as ShipItem;
            // If any test fails, including an item in an inventory slot (slot above -1) or the
            // setting being off, the short after-attach display runs instead.
            if (heldItem == null || !heldItem.wallAttachment || !heldItem.sold ||
                heldItem.itemRigidbodyC == null || heldItem.GetCurrentInventorySlot() > -1 ||
                !Configuration.FixGuard.IsOn(Configuration.ModConfig.FixPreviewMismatch))
            {
                ShowAttachedPreview(__instance, heldItem);
                return;
            }

            // The aim is recorded only aboard, because AfterMoveToWalkCopy measures it against a
            // boat; when not aboard, the preview is still placed.
            bool aboard = IsAboard(heldItem);
            if (aboard) RecordAim(heldItem);

            // Cleared before the range test, so an item that leaves wall range is not shown by the
            // after-attach countdown.
            previewedItem = null;
            if (ZenraVo.Runtime.WallAttachment.IsInRangeOfWall(heldItem) && ShowPreview(__instance, heldItem, aboard))
            {
                previewedItem = heldItem;
                previewFramesLeft = FramesShownAfterAttaching;
            }
        }

        /// <summary>
        /// During a fixed step, puts the held item's rigidbody back on the recorded aim, measured from the
        /// walking copy of the same boat.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch(typeof(ItemRigidbody), MoveToWalkCopy)]
        private static void AfterMoveToWalkCopy(ItemRigidbody __instance)
        {
            // Moves made outside a fixed step are left as the game made them.
            if (!Time.inFixedTimeStep) return;

            ShipItem item = RigidbodyItem(__instance);
            // The item must be the one recorded, still held, on the same boat it was recorded on,
            // and must have a walking copy; otherwise the recorded local pose would be measured
            // from the wrong transform.
            if (item == null || item != aimedItem || item.held == null || item.currentActualBoat != aimedBoat ||
                item.currentWalkCol == null || !Configuration.FixGuard.IsOn(Configuration.ModConfig.FixPreviewMismatch)) return;

            Transform walking = item.currentWalkCol;
            // Applies the boat-local pose to the walking copy: an aim recorded 1 unit ahead of the
            // boat's origin lands 1 unit ahead of the walking copy's origin, turned the same way
            // relative to it.
            __instance.transform.SetPositionAndRotation(
                walking.TransformPoint(aimedPosition), walking.rotation * aimedRotation);
        }

        private static void ShowAttachedPreview(GoPointer pointer, ShipItem held)
        {
            ShipItem item = previewedItem;
            // Stops when nothing was previewed, the same item is back in hand, or the countdown
            // has run out, and forgets the item in each case.
            if (item == null || item == held || previewFramesLeft <= 0)
            {
                previewedItem = null;
                return;
            }
            // Counted down before the attached test, so frames where the item is not attached
            // still use up the count.
            previewFramesLeft--;

            // Only while the item is still attached.
            if (item.itemRigidbodyC != null && item.itemRigidbodyC.attached)
            {
                ShowPreview(pointer, item, IsAboard(item));
            }
        }

        private static bool IsAboard(ShipItem item)
        {
            // Needs the real boat, its walking copy and the rigidbody's onBoat flag; every caller
            // has already checked that itemRigidbodyC is set.
            return item.currentActualBoat != null && item.currentWalkCol != null &&
                OnBoat(item.itemRigidbodyC);
        }

        private static void RecordAim(ShipItem item)
        {
            Transform boat = item.currentActualBoat;
            aimedItem = item;
            aimedBoat = boat;
            // Stores the item's world pose as a position and rotation local to the boat, the
            // inverse of the transform AfterMoveToWalkCopy applies.
            aimedPosition = boat.InverseTransformPoint(item.transform.position);
            aimedRotation = Quaternion.Inverse(boat.rotation) * item.transform.rotation;
        }

        /// <summary>
        /// Places the pointer's preview at the item's attach position and rotation. Aboard, a spot that
        /// is not nearer the walking copy than the boat is left alone; otherwise it is carried onto the boat.
        /// </summary>
        private static bool ShowPreview(GoPointer pointer, ShipItem item, bool aboard)
        {
            GoPointerTargeter targeter = pointer.GetTargeter();
            // With no targeter or no preview object, nothing is placed and false is returned, so
            // the caller keeps no previewed item.
            GameObject preview = targeter != null ? Preview(targeter) : null;
            if (preview == null) return false;

            Vector3 position = item.GetAttachPos();
            Quaternion rotation = item.GetAttachRot();
            if (aboard)
            {
                Transform boat = item.currentActualBoat;
                Transform walking = item.currentWalkCol;
                // Squared distances give the same ordering as distances without square roots; an
                // attach point at least as far from the walking copy as from the boat gets no
                // preview.
                if ((position - walking.position).sqrMagnitude >= (position - boat.position).sqrMagnitude)
                {
                    return false;
                }

                // The same spot, in the frame the boat and the item occupy now.
                position = boat.TransformPoint(walking.InverseTransformPoint(position));
                // The rotation is mapped the same way: taken out of the walking copy's frame, then
                // put into the boat's.
                rotation = boat.rotation * (Quaternion.Inverse(walking.rotation) * rotation);
            }

            preview.transform.SetPositionAndRotation(position, rotation);
            return true;
        }

        /// <summary>
        /// Gives a FieldRef only when the field exists with exactly type TField, and null
        /// otherwise.
        /// </summary>
        private static AccessTools.FieldRef<TObject, TField> Find<TObject, TField>(string name) where TObject : class
        {
            var field = AccessTools.Field(typeof(TObject), name);
            return field != null && field.FieldType == typeof(TField)
                ? AccessTools.FieldRefAccess<TObject, TField>(field) : null;
        }
    }
}
