/*
 * Redirects the mouse button reads inside MouseButtonPointer and MapTableCamera to FocusClick.
 * Replacements maps each Input mouse button read that takes an int to the FocusClick method of the
 * same name and parameter. TargetMethods picks every method declared on the two types whose
 * instructions call one of those reads. The transpiler then swaps the operand of each such call,
 * leaving the argument and the rest of the method body as they were.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch]
    internal static class FocusClickMousePatches
    {
        /// <summary>
        /// This map is built when the class is first used, before TargetMethods and ReadsMouse
        /// consult it.
        /// </summary>
        private static readonly Dictionary<MethodInfo, MethodInfo> Replacements = new Dictionary<MethodInfo, MethodInfo>
        {
            { MouseRead(nameof(Input.GetMouseButtonDown)), Replacement(nameof(FocusClick.GetMouseButtonDown)) },
            { MouseRead(nameof(Input.GetMouseButton)), Replacement(nameof(FocusClick.GetMouseButton)) },
            { MouseRead(nameof(Input.GetMouseButtonUp)), Replacement(nameof(FocusClick.GetMouseButtonUp)) }
        };

        static IEnumerable<MethodBase> TargetMethods()
        {
            return new[] { typeof(MouseButtonPointer), typeof(MapTableCamera) }
                .SelectMany(AccessTools.GetDeclaredMethods)
                .Where(ReadsMouse)
                .Cast<MethodBase>();
        }

        /// <summary>
        /// Harmony calls this first with original set to null, and then once for each target. Only
        /// that first call checks that at least one method reads the mouse.
        /// </summary>
        private static bool Prepare(MethodBase original)
        {
            if (original != null)
                return true;

            var found = TargetMethods().Any();

            if (!found)
                Plugin.Log.LogWarning("Could not find the inventory and map mouse reads - the game may have " +
                                      "updated. The click that focuses the game may still act in the inventory, " +
                                      "menus or map view.");

            return found;
        }

        /// <summary>
        /// Every matching call in a method is replaced, not only the first. The int button index
        /// already on the stack passes straight on to the FocusClick method.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                if (instruction.operand is MethodInfo method && Replacements.TryGetValue(method, out var replacement))
                    instruction.operand = replacement;

                yield return instruction;
            }
        }

        /// <summary>
        /// Methods without a body, such as abstract or extern ones, have no instructions to scan
        /// and are skipped.
        /// </summary>
        private static bool ReadsMouse(MethodInfo method)
        {
            if (method.GetMethodBody() == null)
                return false;

            return PatchProcessor.GetOriginalInstructions(method)
                .Any(code => code.operand is MethodInfo call && Replacements.ContainsKey(call));
        }

        private static MethodInfo MouseRead(string name)
        {
            return AccessTools.Method(typeof(Input), name, new[] { typeof(int) });
        }

        private static MethodInfo Replacement(string name)
        {
            return AccessTools.Method(typeof(FocusClick), name, new[] { typeof(int) });
        }
    }
}
