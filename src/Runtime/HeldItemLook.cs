/*
 * Returns the held item's transform when the holder holds something and the option is on, so its
 * caller can skip the pointer's own pass on it. Otherwise it returns null.
 */
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    internal static class HeldItemLook
    {
        /// <summary>
        /// The transform of the item the pointer holds, when the pointer's
        /// own pass on it should be skipped this frame; otherwise null.
        /// </summary>
        public static Transform SkippedItem(GoPointer holder)
        {
            var heldItem = holder != null ? holder.GetHeldItem() : null;
            if (heldItem == null || !FixGuard.IsOn(ModConfig.FixPlacementJitter)) return null;

            return heldItem.transform;
        }
    }
}
