/*
 * Keeps the action text of a big container at the container's geometric centre. OnHoldTextShown
 * records the LookUI, item and frame the game used for the hold text. PlaceHoldText is called by
 * the rotation fix every frame, and moves that text only when this record matches the current
 * frame. PlaceLookText serves the look texts of big containers that have their own mesh.
 */
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // The game aims the three-dimensional action texts from the item's stored pickup pivot. The
    // pivot is the held point under the container and is correct only when its mesh has no offset.
    // Moving that same transform would therefore also move the item. Keep the hold pose intact and
    // reuse the geometric centre only when an own-mesh container's UI is drawn, so the text follows
    // the item without changing where it is held.
    internal static class BigItemHint
    {
        static LookUI holdTextUI;
        static PickupableItem holdTextItem;
        /// <summary>
        /// Starts at -1 so that no frame count can match before the first hold text is shown.
        /// </summary>
        static int holdTextFrame = -1;

        // Records which container the game set the hold text for, and the frame it did so in.
        public static void OnHoldTextShown(LookUI lookUI, PickupableItem item)
        {
            holdTextUI = lookUI;
            holdTextItem = item;
            holdTextFrame = Time.frameCount;
        }

        // Moves the hold text to the held item's centre, only if the game showed it for this item
        // in this frame.
        public static void PlaceHoldText(GoPointer holder, PickupableItem item, Vector3 pivotToCenter)
        {
            // The same-frame check keeps an old record from moving the text after the game stops
            // showing it.
            if (holder.lookUI != null && holder.lookUI == holdTextUI && item == holdTextItem && holdTextFrame == Time.frameCount)
            {
                Place(holder.lookUI, BigItemCenter.ToWorld(item, pivotToCenter));
            }
        }

        // Called before a large own-mesh target's generic three-dimensional action texts are
        // displayed. Only that container's own mesh defines its center. A container that is not in
        // a large state is left where the game aims it.
        public static void PlaceLookText(LookUI lookUI, GoPointerButton button)
        {
            PickupableItem item = button as PickupableItem;
            Vector3 center;
            if (item != null && item.big && FixGuard.IsOn(Configuration.ModConfig.FixRotationCenter)
                && BigItemCenter.TryGetOwnMeshCenter(item, out center))
            {
                Place(lookUI, center);
            }
        }

        // Puts the text at the position, facing the camera. Only the text turns; the item is not
        // touched.
        private static void Place(LookUI lookUI, Vector3 position)
        {
            Transform text = lookUI.transform;
            text.position = position;
            // LookAt turns the text's forward axis toward the main camera.
            text.LookAt(Camera.main.transform);
        }
    }
}
