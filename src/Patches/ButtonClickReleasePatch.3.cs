/*
 * Patches the pointer's late update so that, while the use key is held or was just released with
 * an item in hand, a button clicked during that press stays the pointed-at button even after the
 * game looks away from it. The prefix runs before the game's own LateUpdate each frame and only
 * writes the pointer's private pointedAtButton, while releasedClick carries the button that was
 * clicked before the press across frames.
 */
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Keeps the mouse pointer on a button clicked while an item is held, for as long as the
    /// use key is held and when it is released, so climbing a ladder does not drop the held item.
    /// </summary>
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    internal static class ButtonClickReleasePatch
    {
        /// <summary>
        /// The clicked button seen while the use key was up; a press that continues that click is
        /// left to the game.
        /// </summary>
        private static GoPointerButton releasedClick;

        private static bool Prepare()
        {
            var found = AccessTools.Method(typeof(GoPointer), "LateUpdate") != null &&
                        HasField("heldItem", typeof(PickupableItem)) && HasField("clickedButton", typeof(GoPointerButton)) &&
                        HasField("pointedAtButton", typeof(GoPointerButton));
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the GoPointer click fields - the game may have updated. " +
                    "Climbing a ladder may still drop the held item.");
            }

            return found;
        }

        private static void Prefix(
            GoPointer __instance, PickupableItem ___heldItem, GoPointerButton ___clickedButton,
            ref GoPointerButton ___pointedAtButton)
        {
            if (__instance.type != GoPointer.PointerType.Mouse)
            {
                return;
            }

            // While the key is neither held nor just released, remember the clicked button, so
            // only a button clicked during this press is kept.
            if (!GameInput.GetKey(InputName.UsePickup) && !GameInput.GetKeyUp(InputName.UsePickup))
            {
                releasedClick = ___clickedButton;
                return;
            }

            if (___clickedButton == null || ___clickedButton == releasedClick || ___pointedAtButton != null ||
                ___heldItem == null || ___clickedButton == ___heldItem || !ModConfig.FixDroppingWhileInteracting.Value)
            {
                return;
            }

            // Writing through the ref makes the game's update treat the clicked button as still
            // pointed at.
            ___pointedAtButton = ___clickedButton;
        }

        private static bool HasField(string name, System.Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
