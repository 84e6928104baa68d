/*
 * Runs NotificationFit before every two-argument ShowNotification call, so the box is fitted
 * before the game shows the text.
 */
using HarmonyLib;
using ZenraVo.Runtime;

namespace ZenraVo.Patches
{
    /// <summary>Fits a notification's box to its text before the game shows it.</summary>
    [HarmonyPatch(typeof(NotificationUi), "ShowNotification", new System.Type[] { typeof(string), typeof(float) })]
    internal static class NotificationFitPatch
    {
        [HarmonyPrefix]
        private static void BeforeShowing(NotificationUi __instance)
        {
            try
            {
                NotificationFit.BeforeNotification(__instance);
            }
            catch (System.Exception error)
            {
                // An error switches off the FixFailedLoads setting through FixGuard, and the
                // notification is still shown.
                Configuration.FixGuard.Stop(Configuration.ModConfig.FixFailedLoads, error);
            }
        }
    }
}
