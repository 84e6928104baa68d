/*
 * A prefix and a postfix run around ShipItemBottle.OnAltHeld. The prefix records in Harmony's
 * __state whether the bottle was big and not held. The postfix sets big back to true only if that
 * was so, OnAltHeld has since cleared it, and the FixBarrelsFromTheCart setting is on.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using System.Reflection;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Fixes barrels loaded into the cart being carried as small items. A big bottle that is not in
    /// anyone's hand is made big again if its right-click handler turned that off.
    /// </summary>
    [HarmonyPatch]
    internal static class UnheldBarrelPatch
    {
        /// <summary>
        /// DeclaredMethod finds only a method declared on ShipItemBottle itself, not one inherited
        /// from a base class.
        /// </summary>
        private static readonly MethodInfo Target = AccessTools.DeclaredMethod(typeof(ShipItemBottle), "OnAltHeld");

        static bool Prepare()
        {
            if (Target == null)
            {
                Plugin.Log.LogWarning("Could not find the bottle right-click handler - the game may have updated. Barrels loaded into the cart may still be held like small items.");
            }
            return Target != null;
        }

        static MethodBase TargetMethod()
        {
            return Target;
        }

        static void Prefix(ShipItemBottle __instance, out bool __state)
        {
            // Taken before OnAltHeld runs, so a bottle that was held or was already small is never
            // changed by the postfix.
            __state = __instance.big && __instance.held == null;
        }

        static void Postfix(ShipItemBottle __instance, bool __state)
        {
            if (__state && !__instance.big && FixGuard.IsOn(ModConfig.FixBarrelsFromTheCart))
            {
                __instance.big = true;
            }
        }
    }
}
