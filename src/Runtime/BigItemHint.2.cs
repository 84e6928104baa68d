/*
 * Moves the value label of a big item onto the item's centre and turns the label to face the main
 * camera. OnHoldTextShown records which label showed which item and in which frame. PlaceHoldText
 * acts only on a match in that same frame, so a label from an earlier frame or for another item
 * stays where the game put it.
 */
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // The pointer sits where the item was grabbed, so the value display has to
    // follow the item's centre instead.
    internal static class BigItemHint
    {
        private static LookUI holdTextUI;
        private static PickupableItem holdTextItem;
        private static int holdTextFrame = -1;

        public static void OnHoldTextShown(LookUI lookUI, PickupableItem item)
        {
            holdTextUI = lookUI;
            holdTextItem = item;
            holdTextFrame = Time.frameCount;
        }

        public static void PlaceHoldText(GoPointer holder, PickupableItem item, Vector3 pivotToCenter)
        {
            if (holder.lookUI != null && holder.lookUI == holdTextUI
                && item == holdTextItem && holdTextFrame == Time.frameCount)
            {
                Place(holder.lookUI, BigItemCenter.ToWorld(item, pivotToCenter));
            }
        }

        /// <summary>
        /// For a looked-at item, only the item's own mesh is used; an item without one keeps the
        /// game's label position.
        /// </summary>
        public static void PlaceLookText(LookUI lookUI, GoPointerButton button)
        {
            PickupableItem item = button as PickupableItem;
            if (item != null && item.big && FixGuard.IsOn(ModConfig.FixRotationCenter)
                && BigItemCenter.TryGetOwnMeshCenter(item, out Vector3 center))
            {
                Place(lookUI, center);
            }
        }

        private static void Place(LookUI lookUI, Vector3 position)
        {
            Transform transform = lookUI.transform;
            transform.position = position;
            transform.LookAt(Camera.main.transform);
        }
    }
}
