/*
 * Reads the game's scroll axis and returns zero instead while the hand pointer's cursor menu is
 * open and the option is on.
 */
using System;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Keeps the mouse wheel from turning a held item while the hand
    // pointer's cursor menu is open.
    internal static class HeldItemScrollGate
    {
        public static float ReadScroll(GoPointer holder)
        {
            var scroll = GameInput.GetScrollAxis();
            // Without a scroll there's nothing to gate.
            if (scroll == 0f) return scroll;
            // If the check throws, FixGuard.Stop is told about it and the raw scroll is returned,
            // so the wheel keeps working.
            try
            {
                return IsInMenu(holder)
                    && FixGuard.IsOn(ModConfig.FixHeldItemTurningInMenus)
                        ? 0f
                        : scroll;
            }
            catch (Exception ex)
            {
                FixGuard.Stop(ModConfig.FixHeldItemTurningInMenus, ex);
                return scroll;
            }
        }

        private static bool IsInMenu(GoPointer holder)
        {
            return holder.type == GoPointer.PointerType.HAND && GameState.inCursorMenu;
        }
    }
}
