/*
 * Runs before GoPointer.LateUpdate on the free hand. While the click input is held, it makes the
 * pointer keep pointing at the button it clicked, if the pointer has lost it while an item is
 * held. releasedClick keeps the button that was stored as clicked on frames without click input.
 * This way only a button clicked during the current press is kept.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    internal static class ButtonClickReleasePatch
    {
        private static GoPointerButton releasedClick;

        private static bool Prepare()
        {
            var found =
                AccessTools.Method(typeof(GoPointer), "LateUpdate") != null
                && HasField("heldItem", typeof(PickupableItem))
                && HasField("clickedButton", typeof(GoPointerButton))
                && HasField("pointedAtButton", typeof(GoPointerButton));
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the GoPointer click fields - the game may have updated."
                    + " Climbing a ladder may still drop the held item."
                );
            }

            return found;
        }

        private static void Prefix(
            GoPointer __instance,
            PickupableItem ___heldItem,
            GoPointerButton ___clickedButton,
            ref GoPointerButton ___pointedAtButton
        )
        {
            if (__instance.type != GoPointer.PointerType.HandFree)
            {
                return;
            }

            // On frames with no click input, this records any button still stored as clicked, so
            // that stale button is not re-pointed during the next press.
            if (!GameInput.GetKey(InputName.buttonclick) && !GameInput.GetKeyUp(InputName.buttonclick))
            {
                releasedClick = ___clickedButton;
                return;
            }

            // Skips when nothing is clicked, the click is that stale button, the pointer already
            // points at something, no item is held, the clicked button is the held item itself, or
            // the fix is off.
            if (
                ___clickedButton == null
                || ___clickedButton == releasedClick
                || ___pointedAtButton != null
                || ___heldItem == null
                || ___clickedButton == ___heldItem
                || !FixGuard.IsOn(ModConfig.FixDroppingWhileInteracting)
            )
            {
                return;
            }

            // The ref parameter writes GoPointer's own field, so the game's LateUpdate sees the
            // clicked button as pointed at.
            ___pointedAtButton = ___clickedButton;
        }

        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
