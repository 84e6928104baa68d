/*
 * Routes the held item's scroll read in GoPointer.LateUpdate through HeldItemScrollGate. The
 * transpiler finds the first call to the parameterless GameInput.GetScrollAxis and turns it into a
 * call to HeldItemScrollGate.ReadScroll, with the GoPointer instance pushed as its argument.
 * Prepare skips the patch when GetScrollAxis cannot be found, and the transpiler leaves the method
 * unchanged when LateUpdate has no such call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    internal static class HeldItemScrollPatch
    {
        private static readonly MethodInfo VanillaScroll =
            AccessTools.Method(typeof(GameInput), nameof(GameInput.GetScrollAxis), Type.EmptyTypes);

        private static bool Prepare()
        {
            if (VanillaScroll == null)
                Plugin.Log.LogWarning("Could not find the scroll input - the game may have updated. " +
                                      "The item you hold may still turn when you scroll in a menu or the map view.");

            return VanillaScroll != null;
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var replacement = AccessTools.Method(typeof(HeldItemScrollGate), nameof(HeldItemScrollGate.ReadScroll));
            var code = new List<CodeInstruction>(instructions);
            // Only the first call is replaced; any later GetScrollAxis call in LateUpdate still
            // reads the game's input directly.
            var index = code.FindIndex(instruction => instruction.Calls(VanillaScroll));

            if (index < 0)
            {
                Plugin.Log.LogError("Could not find the held item's scroll input in GoPointer.LateUpdate - " +
                                    "the game may have updated. The item you hold may still turn when you " +
                                    "scroll in a menu or the map view.");
                // In that case the method comes back unchanged, and only the error is logged.
                return code;
            }

            // This ldarg.0, which pushes the GoPointer, goes before the call and takes over the
            // call's labels and exception block markers. That way, jumps to this point and block
            // boundaries still land before the pushed argument, not between it and the call.
            var loadPointer = new CodeInstruction(OpCodes.Ldarg_0);
            loadPointer.labels.AddRange(code[index].labels);
            loadPointer.blocks.AddRange(code[index].blocks);

            code[index].labels.Clear();
            code[index].blocks.Clear();
            // The original call instruction is reused in place, so it now calls ReadScroll with
            // the GoPointer on the stack.
            code[index].opcode = OpCodes.Call;
            code[index].operand = replacement;

            code.Insert(index, loadPointer);
            return code;
        }
    }
}
