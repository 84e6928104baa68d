/*
 * Turns a save repair report into an in-game notification. The report holds counts of removed
 * items, boats and duplicates and of repaired markets. Show displays its text for six seconds
 * unless nothing was repaired or no notification UI exists, and logs any UI error instead of
 * throwing.
 */
using System;

namespace ZenraVo.Runtime
{
    internal static class SaveRepairNotice
    {
        private const float ShownSeconds = 6f;

        public static void Show(SaveRepairReport report)
        {
            if (report.IsEmpty || NotificationUi.instance == null)
            {
                return;
            }

            try
            {
                NotificationUi.instance.ShowNotification(report.ToNotice(), ShownSeconds);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Could not show what was repaired in the save: " + e);
            }
        }
    }

    internal sealed class SaveRepairReport
    {
        public int Items { get; set; }

        public int Boats { get; set; }

        public int Duplicates { get; set; }

        public int Markets { get; set; }

        public bool IsEmpty
        {
            get { return Items == 0 && Boats == 0 && Duplicates == 0 && Markets == 0; }
        }

        /// <summary>
        /// A title line, then one line for each non-zero count. Items 1 and Markets 2 give
        /// "ZenraVo", "Removed 1 item", "Repaired 2 markets".
        /// </summary>
        public string ToNotice()
        {
            var lines = new System.Collections.Generic.List<string>();
            lines.Add("ZenraVo");
            AddLine(lines, "Removed", Items, "item");
            AddLine(lines, "Removed", Boats, "boat");
            AddLine(lines, "Removed", Duplicates, "duplicated item");
            AddLine(lines, "Repaired", Markets, "market");
            return string.Join("\n", lines.ToArray());
        }

        private static void AddLine(System.Collections.Generic.List<string> lines, string verb, int count, string noun)
        {
            if (count > 0)
            {
                lines.Add(string.Format("{0} {1} {2}{3}", verb, count, noun, count == 1 ? string.Empty : "s"));
            }
        }
    }
}
