/*
 * Two prefixes that return false to keep the game's method from running: StartMenu's LateUpdate
 * while SaveRepairDialog is open, and SaveGame while SaveSuppression is on. No FixGuard switch is
 * consulted in either.
 */
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>Holds back the start menu while the save repair dialog is open, and skips saves while saving is suppressed.</summary>
    [HarmonyPatch]
    internal static class SaveRepairDialogPatches
    {
        /// <summary>
        /// Skips the start menu's own update while the dialog is open, so a key pressed to
        /// answer it does not also act on the menu.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(StartMenu), "LateUpdate")]
        private static bool BeforePauseKeys()
        {
            // False skips the menu's whole update for that frame, not only its key handling.
            return !SaveRepairDialog.IsOpen;
        }

        /// <summary>Refuses a save while saving is suppressed, and says that it was skipped.</summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(SaveLoadManager), "SaveGame")]
        private static bool BeforeSave()
        {
            if (!SaveSuppression.IsOn)
            {
                return true;
            }
            // The skipped save is reported first; returning false then keeps the game's SaveGame
            // from running.
            SaveSuppression.NotifySkippedSave();
            return false;
        }
    }
}
