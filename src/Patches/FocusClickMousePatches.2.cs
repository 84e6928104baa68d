/*
 * Rewrites every method declared on MouseButtonPointer and MapTableCamera whose code calls
 * Input.GetMouseButtonDown, GetMouseButton or GetMouseButtonUp with an int. Each such call is
 * redirected to the FocusClick method of the same name. The Replacements table drives both steps:
 * ReadsMouse uses it to pick the targets, and the transpiler uses it to swap the calls.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Unlike the key reads, which all go through one helper, each of these handlers reads the
    /// mouse buttons directly, so every one needs its own patch.
    /// </summary>
    [HarmonyPatch]
    internal static class FocusClickMousePatches
    {
        /// <summary>
        /// Keys are the Input methods and values are the FocusClick helpers. Both are looked up
        /// with a single int parameter, so the button number already on the stack feeds the helper
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<MethodInfo, MethodInfo> Replacements =
            new Dictionary<MethodInfo, MethodInfo>
            {
                { MouseRead(nameof(Input.GetMouseButtonDown)), Replacement(nameof(FocusClick.GetMouseButtonDown)) },
                { MouseRead(nameof(Input.GetMouseButton)), Replacement(nameof(FocusClick.GetMouseButton)) },
                { MouseRead(nameof(Input.GetMouseButtonUp)), Replacement(nameof(FocusClick.GetMouseButtonUp)) },
            };

        private static IEnumerable<MethodBase> TargetMethods()
        {
            // Only methods the two types declare themselves are scanned; inherited methods are not
            // patched.
            return new[] { typeof(MouseButtonPointer), typeof(MapTableCamera) }
                .SelectMany(AccessTools.GetDeclaredMethods)
                .Where(ReadsMouse)
                .Cast<MethodBase>();
        }

        private static bool Prepare(MethodBase original)
        {
            // Harmony calls Prepare once for the class with null and then once per target.
            // Per-target calls always pass, so only the first check can disable the class.
            if (original != null)
            {
                return true;
            }

            bool exists = TargetMethods().Any();
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the inventory and map mouse reads - the game may " +
                                      "have updated. The click that focuses the game may still act in " +
                                      "the inventory, menus or map view.");
            }

            return exists;
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction instruction in instructions)
            {
                // Only the operand changes, so each call keeps its position and any labels on the
                // instruction.
                if (instruction.operand is MethodInfo method && Replacements.TryGetValue(method, out var helper))
                {
                    instruction.operand = helper;
                }

                yield return instruction;
            }
        }

        private static bool ReadsMouse(MethodInfo method)
        {
            // Methods with no body, such as abstract or extern ones, have no instructions to scan.
            if (method.GetMethodBody() == null)
            {
                return false;
            }

            // Reads the unpatched instructions, so the choice of targets does not depend on any
            // patching already applied.
            return PatchProcessor.GetOriginalInstructions(method).Any(code =>
                code.operand is MethodInfo read && Replacements.ContainsKey(read));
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
