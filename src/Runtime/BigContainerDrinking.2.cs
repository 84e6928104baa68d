/*
 * Keeps a big container's hold pose across drinking through a fixed call order.
 * CaptureBeforeDrinkingStep runs before the game's drinking step and TrackIfTurnedSmall runs after
 * it. RestoreWhenDrinkingEnds runs when the drinking state is reported, and EaseReturningItem runs
 * after the holder has placed the item. Two static slots carry the state between these calls:
 * current holds the captured pose until drinking stops, and returning holds the pose being eased
 * back. Each slot holds one item, so a later capture replaces an earlier one.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Drinking from a held big container turns it into a small item and drops its big
    // hold pose. The pose is captured before the drinking step, put back once drinking
    // ends, and the item eases from where it was into the restored hold.
    internal sealed class BigContainerDrinking
    {
        /// <summary>
        /// Seconds the ease back into the hold lasts; EaseReturningItem ends the ease once the
        /// elapsed time reaches this.
        /// </summary>
        private const float ReturnDuration = 0.35f;

        private static BigContainerDrinking current;
        private static BigContainerDrinking returning;

        private readonly PickupableItem item;
        private readonly GoPointer holder;
        /// <summary>
        /// These are read from the holder and item at capture time, before the drinking step can
        /// change them, and Restore writes them back unchanged.
        /// </summary>
        private readonly Vector3 bigItemLocalPos;
        private readonly Vector3 decolLocalPos;
        private readonly Quaternion bigItemLocalRot;
        private readonly float heldRotationOffset;

        // Where the item was, in the holder's frame, when the hold pose was restored.
        private Vector3 returnStartPos;
        private Quaternion returnStartRot;
        private float returnElapsed;

        private BigContainerDrinking(PickupableItem item, GoPointer holder)
        {
            this.item = item;
            this.holder = holder;
            bigItemLocalPos = GoPointerFields.BigItemLocalPos(holder);
            decolLocalPos = GoPointerFields.DecolLocalPos(holder);
            bigItemLocalRot = GoPointerFields.BigItemLocalRot(holder);
            heldRotationOffset = item.heldRotationOffset;
        }

        public static bool IsSupported => GoPointerFields.AreFound;

        // The hold pose of a held big item, taken before the drinking step may shrink it.
        public static BigContainerDrinking CaptureBeforeDrinkingStep(PickupableItem item)
        {
            // Null means there is nothing to track; TrackIfTurnedSmall then does nothing with it.
            if (!item.big || item.held == null
                || !FixGuard.IsOn(ModConfig.FixBarrelsAfterDrinking))
            {
                return null;
            }
            return new BigContainerDrinking(item, item.held);
        }

        public static void TrackIfTurnedSmall(PickupableItem item, BigContainerDrinking holdBefore)
        {
            // Only a capture whose item actually lost its big flag is kept, so drinking from a
            // container that stays big leaves current untouched.
            if (holdBefore != null && !item.big)
            {
                current = holdBefore;
            }
        }

        public static void RestoreWhenDrinkingEnds(PickupableItem item, bool isDrinking)
        {
            // current is cleared on the first call for this item once drinking is over, whether or
            // not the restore happens, so a pose is never restored twice.
            if (current != null && ReferenceEquals(current.item, item) && (!isDrinking))
            {
                BigContainerDrinking hold = current;
                current = null;
                // If the item was dropped or changed hands in the meantime, the old holder's pose
                // is not written back.
                if (item.held == hold.holder && FixGuard.IsOn(ModConfig.FixBarrelsAfterDrinking))
                {
                    hold.Restore();
                }
            }
        }

        public static void EaseReturningItem(GoPointer holder)
        {
            if (returning == null || returning.holder != holder)
            {
                return;
            }
            // Letting go of the item, or the item turning small again, cancels the ease, so it
            // never pulls a different or small item.
            if (holder.GetHeldItem() != returning.item || !returning.item.big)
            {
                returning = null;
                return;
            }

            returning.returnElapsed += Time.deltaTime;
            // The drinking pose weight is (1 - t)^3, so most of the return happens early. At 0.1
            // s, t is about 0.29 and the weight about 0.36. At 0.175 s, t is 0.5 and the weight
            // 0.125.
            float t = returning.returnElapsed / ReturnDuration;
            if (t >= 1f)
            {
                returning = null;
                return;
            }
            returning.DrawBetweenDrinkingPoseAndHold(holder.transform, Mathf.Pow(1f - t, 3f));
        }

        private void Restore()
        {
            Transform holderTransform = holder.transform;
            // The start pose is taken before the fields are written back, so it records where
            // drinking left the item. It is kept in the holder's frame, so the ease follows a
            // moving holder.
            returnStartPos = holderTransform.InverseTransformPoint(item.transform.position);
            returnStartRot = Quaternion.Inverse(holderTransform.rotation) * item.transform.rotation;
            returnElapsed = 0f;
            returning = this;

            // Setting big back to true makes the item count as big again, which EaseReturningItem
            // checks on every call.
            GoPointerFields.BigItemLocalPos(holder) = bigItemLocalPos;
            GoPointerFields.DecolLocalPos(holder) = decolLocalPos;
            GoPointerFields.BigItemLocalRot(holder) = bigItemLocalRot;
            item.heldRotationOffset = heldRotationOffset;
            item.big = true;
        }

        // Slides the already drawn item from its drinking pose into the hold pose
        // on the holder, using whichever hold pose is in force this frame.
        private void DrawBetweenDrinkingPoseAndHold(Transform holderTransform, float drinkingPoseWeight)
        {
            Transform barrel = item.transform;
            // The item's current pose is read as the hold pose, because the holder has already
            // placed it this frame. Blending from it toward the start pose by the weight gives the
            // eased pose.
            Vector3 holdPos = holderTransform.InverseTransformPoint(barrel.position);
            Quaternion holdRot = Quaternion.Inverse(holderTransform.rotation) * barrel.rotation;

            barrel.position = holderTransform.TransformPoint(Vector3.Lerp(holdPos, returnStartPos, drinkingPoseWeight));
            barrel.rotation = holderTransform.rotation *
                Quaternion.Slerp(holdRot, returnStartRot, drinkingPoseWeight);
        }
    }
}
