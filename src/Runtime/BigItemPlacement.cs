/*
 * OnPushOutRead stores the checker and the frame of the game's push-out read, and IsPlacedAsBig
 * compares both. The mark therefore lapses on the next frame without any reset, and only the
 * latest checker counts.
 */
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Tells whether a held item is placed as big: either it is big, or the game's push-out check
    // has read its collision checker in this same frame.
    internal static class BigItemPlacement
    {
        private static int placedFrame = -1;
        private static PickupableItemCollisionChecker placedChecker;

        public static void OnPushOutRead(PickupableItemCollisionChecker checker)
        {
            placedChecker = checker;
            placedFrame = Time.frameCount;
        }

        public static bool IsPlacedAsBig(PickupableItem item)
        {
            // Only a read from this frame counts.
            return item.big || (placedFrame == Time.frameCount && item.colChecker != null && item.colChecker == placedChecker);
        }
    }
}
