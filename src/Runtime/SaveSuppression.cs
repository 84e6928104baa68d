/*
 * Keeps a process-wide flag that TurnOn sets and that nothing here clears, so it lasts as long as
 * the game runs. Each skipped save is logged and shown to the player in a notice of five seconds.
 */
using System.Collections.Generic;

namespace ZenraVo.Runtime
{
    // Saving, turned off until the game restarts.
    internal static class SaveSuppression
    {
        private const float NoticeSeconds = 5f;

        public static bool IsOn { get; private set; }

        public static void TurnOn()
        {
            IsOn = true;
            Plugin.Log.LogWarning("Saving is suppressed until the game restarts.");
        }

        public static void NotifySkippedSave()
        {
            Plugin.Log.LogInfo("Skipped a save: saving is suppressed until the game restarts.");
            ShowSuppression();
        }

        private static void ShowSuppression()
        {
            // A single layout, made of the heading and one line.
            var notice = new List<IList<string>>
            {
                new[] { "ZenraVo", "Saving is suppressed until you restart the game" },
            };
            NotificationFit.Show(notice, NoticeSeconds);
        }
    }
}
