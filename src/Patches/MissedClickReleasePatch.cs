/*
 * Before each GoPointer.LateUpdate, releases a mouse pointer's clicked button when the tool mouse
 * button is neither held nor just released, outside cursor menus and the boat camera. Harmony
 * injects the clickedButton field by reference, so clearing it here changes the pointer's own
 * state before LateUpdate runs.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    // Releases a clicked button whose mouse-up was missed, for example during a menu,
    // so it does not stay selected afterwards.
    [HarmonyPatch(typeof(GoPointer), nameof(GoPointer.LateUpdate))]
    internal static class MissedClickReleasePatch
    {
        // Disabled when the mechanic this fix depends on is missing.
        private static bool Prepare()
        {
            bool supported = AccessTools.Method(typeof(GoPointer), nameof(GoPointer.LateUpdate)) != null
                && HasField("clickedButton", typeof(GoPointerButton));
            if (!supported)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer click field - the game may have updated. Items "
                    + "clicked before a menu may stay selected after it.");
            }
            return supported;
        }

        /// <summary>
        /// High priority runs this ahead of lower-priority prefixes on LateUpdate, so they already
        /// see the released state.
        /// </summary>
        [HarmonyPriority(Priority.High)]
        private static void Prefix(GoPointer __instance, ref GoPointerButton ___clickedButton)
        {
            try
            {
                // Nothing is done when there is no clicked button, for a pointer other than the
                // mouse, while a cursor menu or the boat camera is on, or while the tool button is
                // held or was released this frame.
                if (___clickedButton == null || __instance.type != GoPointer.PointerType.Mouse
                    || GameState.inCursorMenu || BoatCamera.on
                    || GameInput.GetKey(InputName.ToolMouseButton) || GameInput.GetKeyUp(InputName.ToolMouseButton)
                    || !FixGuard.IsOn(ModConfig.FixStuckClicks))
                {
                    return;
                }

                // The button is copied to a local first, and the field is cleared only after
                // OnUnactivate, the pointer-taking OnUnactivate and Unclick have all run. If one
                // of them throws, the field keeps its button.
                var button = ___clickedButton;
                button.OnUnactivate();
                button.OnUnactivate(__instance);
                button.Unclick();
                ___clickedButton = null;
            }
            catch (Exception e)
            {
                FixGuard.Stop(ModConfig.FixStuckClicks, e);
            }
        }

        // Checks that a GoPointer field exists with the given type.
        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
