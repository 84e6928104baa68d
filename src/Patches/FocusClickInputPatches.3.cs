/*
 * Answers the game's GameInput button reads from FocusClick while FocusClick.IsSwallowing is set.
 * Each prefix then writes FocusClick's answer into the result and returns false, so the game's
 * read is skipped. Otherwise every prefix returns true and the game's own method runs unchanged.
 * Prepare requires GetKeyDown, GetKey, GetKeyUp and GetKeyCode to exist before any of the three
 * prefixes is applied.
 */
using HarmonyLib;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    // Patches GameInput.GetKeyDown(), GetKey() and GetKeyUp(), the game's own way of
    // asking about its buttons. While the click that focuses the game is being
    // swallowed, FocusClick answers these reads instead of the game.
    [HarmonyPatch(typeof(GameInput))]
    static class FocusClickInputPatches
    {
        static bool Prepare()
        {
            var found = AccessTools.Method(typeof(GameInput), "GetKeyDown") != null
                     && AccessTools.Method(typeof(GameInput), "GetKey") != null
                     && AccessTools.Method(typeof(GameInput), "GetKeyUp") != null
                     && AccessTools.Method(typeof(GameInput), "GetKeyCode") != null;
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the game's button reads - the game may have updated. " +
                    "The click that focuses the game may still act in it.");
            }
            return found;
        }

        [HarmonyPrefix]
        [HarmonyPatch("GetKeyDown")]
        static bool BeforeGetKeyDown(InputName inputName, ref bool __result)
        {
            // A Harmony prefix that returns false skips the original, so __result has to be set
            // first; GetKey and GetKeyUp follow the same pattern.
            if (!FocusClick.IsSwallowing) return true;
            __result = FocusClick.GetKeyDown(inputName);
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch("GetKey")]
        static bool BeforeGetKey(InputName inputName, ref bool __result)
        {
            if (!FocusClick.IsSwallowing) return true;
            __result = FocusClick.GetKey(inputName);
            return false;
        }

        [HarmonyPrefix]
        [HarmonyPatch("GetKeyUp")]
        static bool BeforeGetKeyUp(InputName inputName, ref bool __result)
        {
            if (!FocusClick.IsSwallowing) return true;
            __result = FocusClick.GetKeyUp(inputName);
            return false;
        }
    }
}
