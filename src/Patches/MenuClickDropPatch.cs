/*
 * Rewrites MouseButtonPointer.LateUpdate so that the held item is dropped after a menu button
 * click only when the button's OnItemClick returned true, or when ModConfig.FixDroppingInMenus is
 * off for menu buttons. The transpiler finds the OnItemClick call, the pop that throws away its
 * result, and the DropItem call that follows.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    // Clicking a menu button with an item in hand drops the item even when the
    // button does not take it.
    [HarmonyPatch(typeof(MouseButtonPointer), nameof(MouseButtonPointer.LateUpdate))]
    internal static class MenuClickDropPatch
    {
        private const string Part = "menu buttons";

        private static readonly MethodInfo VanillaItemClick = AccessTools.Method(typeof(GoPointerButton),
            nameof(GoPointerButton.OnItemClick));
        private static readonly MethodInfo VanillaDrop = AccessTools.Method(typeof(GoPointer), nameof(GoPointer.DropItem));

        // Warns at start when a referenced member is missing.
        private static bool Prepare()
        {
            bool supported = VanillaItemClick != null && VanillaDrop != null;
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the menu click members - the game may have updated. Clicking a "
                    + "button in a menu may still drop the item you hold.");
            }
            return supported;
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions,
            ILGenerator generator)
        {
            var code = new List<CodeInstruction>(instructions);

            // DropItem is searched for only from the click onward, so a DropItem earlier in the
            // method is ignored.
            int click = code.FindIndex(c => c.Calls(VanillaItemClick));
            int drop = click < 0 ? -1 : code.FindIndex(click, c => c.Calls(VanillaDrop));
            // The pattern must be OnItemClick immediately followed by a pop, and DropItem must not
            // be the last instruction, because the skip label goes on the instruction after it.
            // Otherwise the method is left as it is.
            if (drop < 0 || code[click + 1].opcode != OpCodes.Pop || drop + 1 >= code.Count)
            {
                Plugin.Log.LogError("Could not find the held item drop in MouseButtonPointer.LateUpdate - the game may have "
                    + "updated. Clicking a button in a menu may still drop the item you hold.");
                return code;
            }

            // Takes the button's verdict and changes nothing when it took the item.
            code[click + 1].opcode = OpCodes.Call;
            code[click + 1].operand = AccessTools.Method(typeof(MenuClickDropPatch), nameof(DropsHeldItem));

            // The pop becomes a call to DropsHeldItem, which consumes OnItemClick's bool and
            // pushes its own. When that is false, the inserted brfalse jumps over everything
            // through the DropItem call. For example, a button that returns false with the setting
            // on gives false, so the drop is skipped.
            var skip = generator.DefineLabel();
            // The label is attached to the instruction object, so it still points at the right
            // instruction after the Insert shifts the indexes.
            code[drop + 1].labels.Add(skip);
            code.Insert(click + 2, new CodeInstruction(OpCodes.Brfalse, skip));
            return code;
        }

        /// <summary>
        /// Returns true, so the drop goes ahead, when the button took the item or the setting is
        /// off for menu buttons.
        /// </summary>
        private static bool DropsHeldItem(bool taken)
        {
            return taken || !FixGuard.IsOn(ModConfig.FixDroppingInMenus, Part);
        }
    }
}
