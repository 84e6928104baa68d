/*
 * Runs around ShipItemBottle's OnAltHeld, found through TargetMethod, and puts back the big flag
 * the handler may clear. The prefix stores in __state whether the bottle was big and had no
 * holder. The postfix sets big to true again when that was so, the handler left it false, and the
 * barrel fix is on.
 */
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Keeps a big bottle that nobody holds marked as big when its right-click handler runs,
    /// so a barrel taken from the cart is held like a barrel again.
    /// </summary>
    [HarmonyPatch]
    internal static class UnheldBarrelPatch
    {
        /// <summary>
        /// DeclaredMethod finds only a method declared on ShipItemBottle itself, not one it
        /// inherits.
        /// </summary>
        private static readonly MethodInfo Target = AccessTools.DeclaredMethod(typeof(ShipItemBottle), "OnAltHeld");

        /// <summary>Stops patching, with a warning, when the game has renamed or retyped the right click handler.</summary>
        private static bool Prepare()
        {
            if (Target == null)
            {
                Plugin.Log.LogWarning("Could not find the bottle right-click handler - the game may have updated. Barrels loaded into the cart may still be held like small items.");
            }
            return Target != null;
        }

        private static MethodBase TargetMethod()
        {
            return Target;
        }

        // Only a big bottle that no hand holds is looked after.
        private static void Prefix(ShipItemBottle __instance, out bool __state)
        {
            // Read before the handler runs, so the postfix knows the state from before any change.
            __state = __instance.big && __instance.held == null;
        }

        private static void Postfix(ShipItemBottle __instance, bool __state)
        {
            // A big bottle that was held, or a small one, is never changed.
            if (__state && !__instance.big && FixGuard.IsOn(ModConfig.FixBarrelsFromTheCart))
            {
                __instance.big = true;
            }
        }
    }
}
