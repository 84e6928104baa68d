/*
 * Stores kept mooring-line lengths as text under a single modData key and reads them back. Write
 * walks the current saveable objects and, for each tied line with a kept length above 0, appends a
 * "sceneIndex=length" line. Read parses those lines into a map from sceneIndex to length, which
 * MooringLineLength.AfterLoadGame uses. Both sides use the invariant culture, so a save reads back
 * the same in any locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using HarmonyLib;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Where tied lines' lengths are kept, written into GameState.modData: each
    /// line's sceneIndex with its length, one per line.
    /// </summary>
    static class MooringLineSave
    {
        private const string ModDataKey = "com.melterio.fixes.mooringLineLengths";

        /// <summary>
        /// Whether the game carries modData at all: KeptLength does not depend on this.
        /// </summary>
        public static readonly bool IsSupported = AccessTools.Field(typeof(GameState), "modData") != null
            && AccessTools.Method(typeof(SaveLoadManager), "SaveModData") != null;

        /// <summary>
        /// What is tied right now.
        /// </summary>
        public static void Write()
        {
            StringBuilder text = new StringBuilder();
            foreach (SaveableObject saveable in SaveLoadManager.instance.GetCurrentObjects())
            {
                PickupableBoatMooringRope line = saveable == null ? null : saveable.GetComponent<PickupableBoatMooringRope>();
                // Lines that are not tied are left out even if a length is kept for them.
                if (line == null || MooringLineFields.MooredSpring(line) == null)
                {
                    continue;
                }

                float length = MooringLineLength.KeptLength(line);
                // Lines with no kept length are skipped, so Read gives them no entry and they load
                // with length 0.
                if (length <= 0f)
                {
                    continue;
                }

                if (text.Length > 0)
                {
                    text.Append('\n');
                }

                // The "R" format writes the float so it parses back to the same value. For
                // example, sceneIndex 12 with length 3.25 is written as "12=3.25".
                text.Append(saveable.sceneIndex.ToString(CultureInfo.InvariantCulture)).Append('=').Append(length.ToString("R", CultureInfo.InvariantCulture));
            }

            if (GameState.modData == null)
            {
                GameState.modData = new Dictionary<string, string>();
            }

            // The entry is replaced on every call. With nothing tied, the value is an empty
            // string, which Read turns into an empty map rather than null.
            GameState.modData[ModDataKey] = text.ToString();
        }

        /// <summary>
        /// What the loaded save holds, or null when nothing was kept (an old save, or a save without this mod's modData).
        /// </summary>
        public static Dictionary<int, float> Read()
        {
            string text;
            if (GameState.modData == null || !GameState.modData.TryGetValue(ModDataKey, out text) || text == null)
            {
                return null;
            }

            Dictionary<int, float> lengths = new Dictionary<int, float>();
            // Empty lines are dropped.
            string[] lines = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                string[] parts = line.Split('=');
                int sceneIndex;
                float length;
                // A line without exactly one '=', or with a number that does not parse, is
                // skipped. If a sceneIndex repeats, the last value is kept.
                if (parts.Length == 2
                    && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out sceneIndex)
                    && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out length))
                {
                    lengths[sceneIndex] = length;
                }
            }

            return lengths;
        }
    }
}
