/*
 * Makes a held big item turn around its visual centre instead of its pivot by moving the hold
 * offsets whenever the item's rotation in hand changes. KeepHeldItemCentered handles one holder
 * per call. For a newly held big item it starts tracking and measures the centre offset once;
 * afterwards it compares the rotation in hand with the last one seen. Tracks are kept per holder
 * in a static dictionary and dropped when the holder holds nothing big or the setting is off. The
 * same call places the value label on the measured centre.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenraVo.Runtime
{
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

        public static bool IsSupported => GoPointerFields.AreFound;

        public static void KeepHeldItemCentered(GoPointer holder)
        {
            PickupableItem heldItem = holder.GetHeldItem();
            if (heldItem == null || !heldItem.big || !FixGuard.IsOn(ModConfig.FixRotationCenter))
            {
                TrackedByHolder.Remove(holder);
                return;
            }

            CenteredBigItemRotation hold;
            // A different item under the same holder starts a fresh track with its own centre
            // offset.
            bool tracking = TrackedByHolder.TryGetValue(holder, out hold) && hold.item == heldItem;
            if (tracking)
            {
                hold.PivotAroundCenter(holder);
            }
            else
            {
                hold = StartTracking(holder, heldItem);
            }
            BigItemHint.PlaceHoldText(holder, heldItem, hold.pivotToCenter);
        }

        private static CenteredBigItemRotation StartTracking(GoPointer holder, PickupableItem heldItem)
        {
            ForgetDestroyedHolders();
            var hold = new CenteredBigItemRotation(heldItem,
                BigItemCenter.MeasurePivotToCenter(heldItem),
                ReadRotationInHand(holder, heldItem));
            TrackedByHolder[holder] = hold;
            return hold;
        }

        // A destroyed pointer compares equal to null through Unity's equality, which finds it.
        private static void ForgetDestroyedHolders()
        {
            foreach (GoPointer holder in TrackedByHolder.Keys.Where(h => h == null).ToList())
            {
                TrackedByHolder.Remove(holder);
            }
        }

        private void PivotAroundCenter(GoPointer holder)
        {
            Quaternion newRotationInHand = ReadRotationInHand(holder, item);
            // An unchanged rotation needs no shift.
            if (newRotationInHand.Equals(rotationInHand))
            {
                return;
            }

            // The centre sits at rotation * pivotToCenter from the pivot, so shifting by the old
            // value minus the new one keeps the centre still. With pivotToCenter (0, 1, 0) turned
            // 90 degrees about x, the centre moves to (0, 0, 1) and the shift is (0, 1, -1).
            Vector3 worldShift = rotationInHand * pivotToCenter - newRotationInHand * pivotToCenter;
            rotationInHand = newRotationInHand;
            MoveHeldItem(holder, holder.transform.rotation * worldShift);
        }

        // The shift is added to the hold offsets in the holder's frame, so the hold
        // keeps the item where it was moved.
        private void MoveHeldItem(GoPointer holder, Vector3 worldShift)
        {
            Vector3 shiftInHolder = holder.transform.InverseTransformVector(worldShift);
            GoPointerFields.BigItemLocalPos(holder) += shiftInHolder;
            GoPointerFields.DecolLocalPos(holder) += shiftInHolder;
            // The item is moved right away as well, so it is already at the shifted place this
            // frame.
            item.transform.position += worldShift;
        }

        private static Quaternion ReadRotationInHand(GoPointer holder, PickupableItem heldItem)
        {
            // The rotation in hand combines the item's held rotation offset, in degrees about the
            // x axis, with the holder's big item rotation.
            return Quaternion.AngleAxis(heldItem.heldRotationOffset, Vector3.right)
                * GoPointerFields.BigItemLocalRot(holder);
        }
    }
}
