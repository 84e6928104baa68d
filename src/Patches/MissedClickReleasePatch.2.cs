/*
 * A high-priority prefix on GoPointer.LateUpdate releases a click pointer's button when it is
 * still set outside the conditions below. Harmony injects the private clickedButton field by
 * reference through the triple-underscore parameter, so assigning null clears the pointer's own
 * field before LateUpdate runs.
 */
using HarmonyLib;
using System;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Fixes an item being held as if still clicked after a menu opens while the button is still held.
    /// When a click pointer still has a clicked button while no menu is open, the boat camera is off and
    /// the right mouse button is not held or released, the button is unactivated and unclicked, and the
    /// clicked button is cleared.
    /// </summary>
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    internal static class MissedClickReleasePatch
    {
        /// <summary>
        /// The field's type is checked too, since the ref GoPointerButton parameter must match it
        /// for the injection to work.
        /// </summary>
        static bool Prepare()
        {
            var find = AccessTools.Method(typeof(GoPointer), "LateUpdate") != null &&
                       HasField("clickedButton", typeof(GoPointerButton));
            if (!find)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer click field - the game may have updated. Items clicked before a menu may stay selected after it.");
            }
            return find;
        }

        [HarmonyPriority(Priority.High)]
        static void Prefix(GoPointer __instance, ref GoPointerButton ___clickedButton)
        {
            try
            {
                // Nothing clicked is the common case, so it returns before any setting lookup.
                if (___clickedButton == null) return;

                // Any of these means the button is left alone: a menu is open, the boat camera is
                // on, or the right button is held or was released this frame.
                if (__instance.type != GoPointer.PointerType.CLICK || GameState.inCursorMenu || BoatCamera.on ||
                    GameInput.GetKey(InputName.RMB) || GameInput.GetKeyUp(InputName.RMB)) return;
                if (!Configuration.FixGuard.IsOn(Configuration.ModConfig.FixStuckClicks)) return;

                // Both OnUnactivate overloads run, then Unclick, and only then is the field
                // nulled; the local copy keeps the reference for those calls.
                var clickedButton = ___clickedButton;
                clickedButton.OnUnactivate();
                clickedButton.OnUnactivate(__instance);
                clickedButton.Unclick();
                ___clickedButton = null;
            }
            catch (Exception error)
            {
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixStuckClicks, error);
            }
        }

        /// <summary>
        /// True only if GoPointer has a field of exactly this name and exactly this type.
        /// </summary>
        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
