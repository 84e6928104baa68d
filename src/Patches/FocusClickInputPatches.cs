/*
 * Lets FocusClick answer the game's button reads while it is swallowing input. Each prefix, on
 * GameInput.GetKeyDown, GetKey and GetKeyUp, first checks FocusClick.IsSwallowing. When that is
 * false, the game's own method runs unchanged. When it is true, FocusClick's answer for the same
 * InputName becomes the result and the game's method is skipped. An exception from FocusClick goes
 * to FixGuard.Stop, and the game's method then runs as normal.
 */
using System;
using System.Reflection.Emit;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(GameInput))]
    internal static class FocusClickInputPatches
    {
        private static bool Prepare()
        {
            // All four reads must exist, GetKeyCode included even though no prefix below patches
            // it; a false result skips every prefix in the class.
            var found = AccessTools.Method(typeof(GameInput), nameof(GameInput.GetKeyDown)) != null &&
                        AccessTools.Method(typeof(GameInput), nameof(GameInput.GetKey)) != null &&
                        AccessTools.Method(typeof(GameInput), nameof(GameInput.GetKeyUp)) != null &&
                        AccessTools.Method(typeof(GameInput), nameof(GameInput.GetKeyCode)) != null;

            if (!found)
                Plugin.Log.LogWarning("Could not find the game's button reads - the game may have updated. " +
                                      "The click that focuses the game may still act in it.");

            return found;
        }

        [HarmonyPrefix, HarmonyPatch(nameof(GameInput.GetKeyDown))]
        private static bool BeforeGetKeyDown(InputName inputName, ref bool __result)
        {
            try
            {
                if (!FocusClick.IsSwallowing)
                    return true;

                __result = FocusClick.GetKeyDown(inputName);
                // Returning false skips GameInput.GetKeyDown and keeps the __result set here;
                // returning true lets the game's method run and set its own result.
                return false;
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFocusClick, exception);
                return true;
            }
        }

        [HarmonyPrefix, HarmonyPatch(nameof(GameInput.GetKey))]
        private static bool BeforeGetKey(InputName inputName, ref bool __result)
        {
            try
            {
                if (!FocusClick.IsSwallowing)
                    return true;

                // Works the same way as the GetKeyDown prefix, with FocusClick.GetKey answering
                // for a held input.
                __result = FocusClick.GetKey(inputName);
                return false;
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFocusClick, exception);
                return true;
            }
        }

        [HarmonyPrefix, HarmonyPatch(nameof(GameInput.GetKeyUp))]
        private static bool BeforeGetKeyUp(InputName inputName, ref bool __result)
        {
            try
            {
                if (!FocusClick.IsSwallowing)
                    return true;

                // Works the same way as the GetKeyDown prefix, with FocusClick.GetKeyUp answering
                // for a released input.
                __result = FocusClick.GetKeyUp(inputName);
                return false;
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixFocusClick, exception);
                return true;
            }
        }
    }
}
