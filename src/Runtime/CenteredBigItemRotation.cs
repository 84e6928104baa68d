/*
 * Runs each frame for a holder. When nothing big is held or the fix is off, tracking is dropped. A
 * newly held item starts tracking with its measured pivot-to-centre offset and its current
 * rotation in hand. Each later change of that rotation shifts the hold, and the offset is passed
 * to BigItemHint for the hold text. Tracking is kept in a dictionary keyed by holder, and entries
 * for destroyed holders are cleared whenever a new item starts tracking.
 */
using System.Collections.Generic;
using System.Linq;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // The container's physics pivot keeps its usual point under the hand. Rotating a held container
    // turns it around that pivot rather than around its visual centre. This fix moves the hold every
    // frame the rotation in hand changes, so the container turns around its measured centre.
    internal sealed class CenteredBigItemRotation
    {
        private static readonly Dictionary<GoPointer, CenteredBigItemRotation> TrackedByHolder =
            new Dictionary<GoPointer, CenteredBigItemRotation>();

        private readonly PickupableItem item;
        private readonly Vector3 pivotToCenter;
        private Quaternion rotationInHand;

        private CenteredBigItemRotation(PickupableItem item, Vector3 pivotToCenter, Quaternion rotationInHand)
        {
            this.item = item;
            this.pivotToCenter = pivotToCenter;
            this.rotationInHand = rotationInHand;
        }

        public static bool IsSupported
        {
            get { return GoPointerFields.AreFound; }
        }

        // Called every frame after the game has already updated the pivot. When the rotation angle
        // did not change, the container is left exactly where the game put it; this does no work.
        public static void KeepHeldItemCentered(GoPointer holder)
        {
            PickupableItem heldItem = holder.GetHeldItem();
            if (heldItem == null || !BigItemPlacement.IsPlacedAsBig(heldItem) || !FixGuard.IsOn(Configuration.ModConfig.FixRotationCenter))
            {
                TrackedByHolder.Remove(holder);
                return;
            }

            CenteredBigItemRotation tracked;
            // A different item in the same holder is measured afresh, because the stored offset
            // belongs to the previous item.
            CenteredBigItemRotation rotation = TrackedByHolder.TryGetValue(holder, out tracked) && tracked.item == heldItem
                ? tracked
                : StartTracking(holder, heldItem);
            rotation.PivotAroundCenter(holder);
            BigItemHint.PlaceHoldText(holder, heldItem, rotation.pivotToCenter);
        }

        private static CenteredBigItemRotation StartTracking(GoPointer holder, PickupableItem heldItem)
        {
            ForgetDestroyedHolders();
            CenteredBigItemRotation rotation = new CenteredBigItemRotation(
                heldItem, BigItemCenter.MeasurePivotToCenter(heldItem), ReadRotationInHand(holder, heldItem));
            TrackedByHolder[holder] = rotation;
            return rotation;
        }

        // Drops the entries whose holder has been destroyed.
        private static void ForgetDestroyedHolders()
        {
            // A destroyed Unity object compares equal to null, so its key is found here although
            // the dictionary still holds the reference. ToList copies the keys first, since
            // removing entries while enumerating the key collection would throw.
            foreach (GoPointer stale in TrackedByHolder.Keys.Where(holder => holder == null).ToList())
            {
                TrackedByHolder.Remove(stale);
            }
        }

        // When the rotation in hand has changed, moves the hold by how far the centre moved with
        // it, so the centre stays where it was.
        private void PivotAroundCenter(GoPointer holder)
        {
            Quaternion rotation = ReadRotationInHand(holder, item);
            // Equals compares the components exactly, so any change, however small, moves the
            // hold.
            if (rotation.Equals(rotationInHand))
            {
                return;
            }

            // The centre sits at pivot + R·c, and it stays fixed under a new rotation R' if the
            // pivot moves by R·c − R'·c. With c = (0, 0.5, 0) and a 180° turn about x, R'·c = (0,
            // −0.5, 0) and the shift is (0, 1, 0).
            Vector3 worldShift = rotationInHand * pivotToCenter - rotation * pivotToCenter;
            rotationInHand = rotation;
            MoveHeldItem(holder, holder.transform.rotation * worldShift);
        }

        // The hold offsets are in the holder's local space, so the shift is converted there; the
        // item itself is moved at once.
        private void MoveHeldItem(GoPointer holder, Vector3 worldShift)
        {
            Vector3 parentShift = holder.transform.InverseTransformVector(worldShift);
            // BigItemLocalPos and DecolLocalPos get the same shift, so they keep their spacing.
            GoPointerFields.BigItemLocalPos(holder) += parentShift;
            GoPointerFields.DecolLocalPos(holder) += parentShift;
            item.transform.position += worldShift;
        }

        // The item's rotation relative to the holder: its hold rotation, turned by its rotation
        // offset around the x axis.
        private static Quaternion ReadRotationInHand(GoPointer holder, PickupableItem heldItem)
        {
            return Quaternion.AngleAxis(heldItem.heldRotationOffset, Vector3.right) * GoPointerFields.BigItemLocalRot(holder);
        }
    }
}
