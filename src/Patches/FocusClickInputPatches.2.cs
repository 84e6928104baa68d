/*
 * While FocusClick.IsSwallowing is true, GameInput's three key reads are answered by FocusClick's
 * matching methods and the game's read is skipped. Otherwise the game's own read runs unchanged.
 * If any prefix throws, the focus-click fix is stopped and that call falls back to the game's
 * read.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(GameInput))]
    internal static class FocusClickInputPatches
    {
        private static bool Prepare()
        {
            // GetKeyCode is only checked and not patched; if it is missing, all three prefixes are
            // still disabled.
            bool exists = AccessTools.Method(typeof(GameInput), "GetKeyDown") != null
                && AccessTools.Method(typeof(GameInput), "GetKey") != null
                && AccessTools.Method(typeof(GameInput), "GetKeyUp") != null
                && AccessTools.Method(typeof(GameInput), "GetKeyCode") != null;
            if (!exists)
            {
                Plugin.Log.LogWarning("Could not find the game's button reads - the game may have " +
                                      "updated. The click that focuses the game may still act in it.");
            }

            return exists;
        }

        [HarmonyPrefix]
        [HarmonyPatch("GetKeyDown")]
        private static bool BeforeGetKeyDown(InputName inputName, ref bool __result)
        {
            try
            {
                if (!FocusClick.IsSwallowing)
                {
                    // Returning true lets the game's own read run and supply the result.
                    return true;
                }

                __result = FocusClick.GetKeyDown(inputName);
                // Returning false skips the game's method, so the value set on __result is what
                // the caller receives.
                return false;
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFocusClick, e);
                // After a failure, returning true makes this call behave as if the patch were
                // absent.
                return true;
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch("GetKey")]
        private static bool BeforeGetKey(InputName inputName, ref bool __result)
        {
            try
            {
                if (!FocusClick.IsSwallowing)
                {
                    return true;
                }

                __result = FocusClick.GetKey(inputName);
                return false;
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFocusClick, e);
                return true;
            }
        }

        [HarmonyPrefix]
        [HarmonyPatch("GetKeyUp")]
        private static bool BeforeGetKeyUp(InputName inputName, ref bool __result)
        {
            try
            {
                if (!FocusClick.IsSwallowing)
                {
                    return true;
                }

                __result = FocusClick.GetKeyUp(inputName);
                return false;
            }
            catch (System.Exception e)
            {
                FixGuard.Stop(ModConfig.FixFocusClick, e);
                return true;
            }
        }
    }
}
