/*
 * Wraps the game's drinking step in a pair of calls. CaptureBeforeDrinkingStep snapshots the
 * holder's hold fields and the item's rotation offset, and TrackIfTurnedSmall keeps that snapshot
 * in current only when the item became small. RestoreWhenDrinkingEnds writes the snapshot back
 * once drinking stops. Restore then hands the instance to returning, which EaseReturningItem
 * blends each frame. At most one snapshot waits and one item returns at a time, each in a static
 * field.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // A big container turns small while the player drinks from it. When drinking ends, the big hold
    // it had before the sip is put back, and the item glides from where drinking left it into that
    // hold.
    internal sealed class BigContainerDrinking
    {
        // Long enough to be seen gliding back under the eye, short enough not to hide the move out
        // of drinking.
        const float ReturnDuration = 0.35f;

        /// <summary>
        /// The snapshot waiting for drinking to end. A later snapshot from any item replaces it.
        /// </summary>
        static BigContainerDrinking current;
        // The container gliding back into its hold after drinking.
        static BigContainerDrinking returning;

        private readonly PickupableItem item;
        private readonly GoPointer holder;
        /// <summary>
        /// Copies taken at capture and written back unchanged by Restore.
        /// </summary>
        private readonly Vector3 bigItemLocalPos;
        private readonly Vector3 decolLocalPos;
        private readonly Quaternion bigItemLocalRot;
        private readonly float heldRotationOffset;
        // Where the item was, in the holder's frame, when its hold was restored.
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

        public static bool IsSupported
        {
            get { return GoPointerFields.AreFound; }
        }

        // Run before the game's drinking step, while a held big item still has its big hold.
        public static BigContainerDrinking CaptureBeforeDrinkingStep(PickupableItem item)
        {
            // Null means nothing to remember; TrackIfTurnedSmall ignores it, so current stays as
            // it was.
            if (!item.big || item.held == null || !FixGuard.IsOn(ModConfig.FixBarrelsAfterDrinking))
            {
                return null;
            }
            return new BigContainerDrinking(item, item.held);
        }

        // Run after the drinking step: the hold is remembered only when the item turned small.
        public static void TrackIfTurnedSmall(PickupableItem item, BigContainerDrinking holdBefore)
        {
            if (holdBefore != null && !item.big)
            {
                current = holdBefore;
            }
        }

        // Puts the remembered big hold back once drinking has stopped, if the item is still in the
        // same holder. A call for a different item leaves the remembered hold alone.
        public static void RestoreWhenDrinkingEnds(PickupableItem item, bool isDrinking)
        {
            if (current == null || (object)current.item != item || isDrinking)
            {
                return;
            }
            BigContainerDrinking drinking = current;
            // Cleared before the holder check so a snapshot is used once, even when it is dropped
            // because the holder changed.
            current = null;
            if (item.held == drinking.holder && FixGuard.IsOn(ModConfig.FixBarrelsAfterDrinking))
            {
                drinking.Restore();
            }
        }

        // Run after the game has placed the held item for this frame: moves it from where drinking
        // left it toward its hold, easing out over ReturnDuration.
        public static void EaseReturningItem(GoPointer holder)
        {
            if (returning == null || returning.holder != holder)
            {
                return;
            }
            // Ends the glide if the item was let go, swapped or turned small again, leaving the
            // game's pose.
            if (holder.GetHeldItem() != returning.item || !returning.item.big)
            {
                returning = null;
                return;
            }
            returning.returnElapsed += Time.deltaTime;
            float progress = returning.returnElapsed / ReturnDuration;
            // At 1 the glide ends with the item exactly where the game placed it, so no final snap
            // is needed.
            if (progress >= 1f)
            {
                returning = null;
                return;
            }
            // The weight (1 - progress)^3 eases out. Halfway through, at 0.175 seconds, the weight
            // is 0.125, so the item is already seven eighths of the way to its hold.
            returning.DrawBetweenDrinkingPoseAndHold(holder.transform, Mathf.Pow(1f - progress, 3f));
        }

        // Records where the item is now, in the holder's frame, as the start of the glide back, and
        // writes the remembered hold fields, rotation offset and big state back.
        private void Restore()
        {
            Transform holderTransform = holder.transform;
            // Kept in the holder's frame so the start point moves with the holder if the player
            // turns or walks during the glide.
            returnStartPos = holderTransform.InverseTransformPoint(item.transform.position);
            returnStartRot = Quaternion.Inverse(holderTransform.rotation) * item.transform.rotation;
            returnElapsed = 0f;
            returning = this;
            GoPointerFields.BigItemLocalPos(holder) = bigItemLocalPos;
            GoPointerFields.DecolLocalPos(holder) = decolLocalPos;
            GoPointerFields.BigItemLocalRot(holder) = bigItemLocalRot;
            item.heldRotationOffset = heldRotationOffset;
            item.big = true;
        }

        // Draws the item between where the game puts it now and where the return started, weighted
        // toward the start by drinkingPoseWeight.
        private void DrawBetweenDrinkingPoseAndHold(Transform holderTransform, float drinkingPoseWeight)
        {
            Transform target = item.transform;
            // Read after the game has set this frame's pose, so the blend always leans toward the
            // current hold.
            Vector3 drawnPos = holderTransform.InverseTransformPoint(target.position);
            Quaternion drawnRot = Quaternion.Inverse(holderTransform.rotation) * target.rotation;
            target.position = holderTransform.TransformPoint(
                Vector3.Lerp(drawnPos, returnStartPos, drinkingPoseWeight));
            target.rotation = holderTransform.rotation
                * Quaternion.Slerp(drawnRot, returnStartRot, drinkingPoseWeight);
        }
    }
}
