using System;
using HarmonyLib;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    // Patches GoPointer.LateUpdate(). When the mouse pointer still holds a clicked
    // button while no menu or boat camera is up and the use button is neither held
    // nor just released, that button is put through the release a normal release
    // performs and then cleared, so items clicked before a menu don't stay selected
    // after it.
    [HarmonyPatch(typeof(GoPointer), "LateUpdate")]
    static class MissedClickReleasePatch
    {
        static bool Prepare()
        {
            var found = AccessTools.Method(typeof(GoPointer), "LateUpdate") != null
                     && HasField("clickedButton", typeof(GoPointerButton));
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the GoPointer click field - the game may have updated. " +
                    "Items clicked before a menu may stay selected after it.");
            }
            return found;
        }

        [HarmonyPriority(Priority.High)]
        static void Prefix(GoPointer __instance, ref GoPointerButton ___clickedButton)
        {
            if (___clickedButton == null) return;

            if (__instance.type != GoPointer.PointerType.Mouse) return;

            if (GameState.inCursorMenu) return;
            if (BoatCamera.on) return;
            if (GameInput.GetKey(InputName.Use)) return;
            if (GameInput.GetKeyUp(InputName.Use)) return;

            if (!ModConfig.FixStuckClicks.Value) return;

            var lastClicked = ___clickedButton;
            lastClicked.OnUnactivate();
            lastClicked.OnUnactivate(__instance);
            lastClicked.Unclick();
            ___clickedButton = null;
        }

        static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(GoPointer), name);
            return field != null && field.FieldType == type;
        }
    }
}
