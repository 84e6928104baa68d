/*
 * A prefix on the pointer's LateUpdate, for move pointers only, copies the clicked button into
 * pointedAtButton while the InputName.A key is held or just released and something other than the
 * held item is clicked, so the game's update still sees that button as pointed at. A static field
 * remembers which button was clicked while the key was neither held nor released, so that button
 * does not count as a new click. Prepare checks the three fields by name and by type.
 */
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    /// <summary>
    /// BUTTON CLICK RELEASE - While the move pointer holds an item and a click is held, the
    /// clicked button stays the pointed-at button, so climbing a ladder does not drop the held item.
    /// Only while the fix is on
    /// </summary>
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    internal static class ButtonClickReleasePatch
    {
        /// <summary>
        /// The clicked button as it was while no click was held
        /// </summary>
        private static GoPointerButton releasedClick;

        // heldItem, clickedButton and pointedAtButton must be found, with the types the answer needs:
        // a rename means the game's code calls something the patch no longer matches
        private static bool Prepare()
        {
            bool found =
                AccessTools.Method(typeof(GoPointer), "LateUpdate") != null &&
                HasField("heldItem", typeof(PickupableItem)) &&
                HasField("clickedButton", typeof(GoPointerButton)) &&
                HasField("pointedAtButton", typeof(GoPointerButton));
            if (!found)
            {
                Plugin.Log.LogWarning(
                    "Could not find the GoPointer click fields - the game may have updated. "
                    + "Climbing a ladder may still drop the held item.");
            }
            return found;
        }

        private static void Prefix(
            GoPointer __instance,
            PickupableItem ___heldItem,
            GoPointerButton ___clickedButton,
            ref GoPointerButton ___pointedAtButton)
        {
            if (__instance.type != GoPointer.PointerType.Move)
            {
                return;
            }

            // While the key is neither held nor just released, the current click counts as released
            if (!GameInput.GetKey(InputName.A) && !GameInput.GetKeyUp(InputName.A))
            {
                releasedClick = ___clickedButton;
                return;
            }

            // Any one of these leaves the frame alone: no clicked button, the same button as
            // before the press, a button already pointed at, nothing held, or the held item itself
            // being the clicked button; the setting is read last.
            if (___clickedButton == null || ___clickedButton == releasedClick || ___pointedAtButton != null
                || ___heldItem == null || ___clickedButton == ___heldItem
                || !FixGuard.IsOn(ModConfig.FixDroppingWhileInteracting))
            {
                return;
            }

            // Writing through the ref parameter changes the pointer's private field before the
            // game's LateUpdate reads it.
            ___pointedAtButton = ___clickedButton;
        }

        private static bool HasField(string name, System.Type type)
        {
            // The field type is compared as well as the name, since the prefix binds these fields
            // to typed parameters.
            FieldInfo field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
