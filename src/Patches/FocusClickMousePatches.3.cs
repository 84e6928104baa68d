/*
 * Redirects raw mouse-button calls inside MouseButtonPointer and MapTableCamera to the same-named
 * FocusClick methods that take an int button. TargetMethods scans every declared method of both
 * types and keeps each one whose original IL calls a key in Replacements. The transpiler then
 * swaps the operand of each such call in place and leaves the surrounding IL untouched. Matching
 * uses exact MethodInfo keys, so only the int overloads of the three Input methods are redirected.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    // Patches the methods of MouseButtonPointer and MapTableCamera that read the raw
    // mouse buttons through Input.GetMouseButtonDown, GetMouseButton and
    // GetMouseButtonUp, sending those reads through FocusClick instead. Only methods
    // whose IL actually makes such a read are patched.
    [HarmonyPatch]
    static class FocusClickMousePatches
    {
        /// <summary>
        /// Both keys and values are looked up once, at type initialisation. Each replacement also
        /// takes a single int, so swapping the operand reuses the argument the original call site
        /// already pushed.
        /// </summary>
        static readonly Dictionary<MethodInfo, MethodInfo> Replacements = new Dictionary<MethodInfo, MethodInfo>
        {
            { MouseRead("GetMouseButtonDown"), Replacement("GetMouseButtonDown") },
            { MouseRead("GetMouseButton"), Replacement("GetMouseButton") },
            { MouseRead("GetMouseButtonUp"), Replacement("GetMouseButtonUp") },
        };

        static IEnumerable<MethodBase> TargetMethods()
        {
            return new[] { typeof(MouseButtonPointer), typeof(MapTableCamera) }
                .SelectMany(type => AccessTools.GetDeclaredMethods(type))
                .Where(ReadsMouse)
                .Cast<MethodBase>();
        }

        static bool Prepare(MethodBase original)
        {
            // Harmony calls Prepare once with null for the class, then once per target method;
            // only the class-level call searches and logs.
            if (original != null) return true;
            var found = TargetMethods().Any();
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the inventory and map mouse reads - the game may have updated. " +
                    "The click that focuses the game may still act in the inventory, menus or map view.");
            }
            return found;
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var code in instructions)
            {
                if (code.operand is MethodInfo called && Replacements.TryGetValue(called, out var replacement))
                {
                    code.operand = replacement;
                }
                yield return code;
            }
        }

        static bool ReadsMouse(MethodInfo method)
        {
            // Methods with no IL body, such as abstract or extern ones, can't be read or patched,
            // so they are filtered out.
            if (method.GetMethodBody() == null) return false;
            return PatchProcessor.GetOriginalInstructions(method).Any(code =>
                code.operand is MethodInfo called && Replacements.ContainsKey(called));
        }

        static MethodInfo MouseRead(string name)
        {
            return AccessTools.Method(typeof(UnityEngine.Input), name, new[] { typeof(int) });
        }

        static MethodInfo Replacement(string name)
        {
            return AccessTools.Method(typeof(FocusClick), name, new[] { typeof(int) });
        }
    }
}
