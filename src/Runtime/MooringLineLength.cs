/*
 * Remembers a length for each tied mooring line and later puts the line's spring back to it. While
 * a save loads, OnLoaded records each untied line's sceneIndex, its position relative to the
 * shifting world and its ExtraValue. AfterLoadGame then gives each record a length, taken from
 * modData or from the ExtraValue. When a recorded line is tied, OnTied keeps the saved length only
 * if the cleat's spring is within MatchDistance horizontally of the saved end; otherwise it keeps
 * the spring's maxDistance. OnBoatWoken and TakeInSlack later apply the kept length, never shorter
 * than the measured distance, so the saved length is used only when OnLoaded and AfterLoadGame
 * both run before OnTied.
 */
using System.Collections.Generic;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// How tied lines remember their length.
    /// </summary>
    static class MooringLineLength
    {
        /// <summary>
        /// A line's record from load time. Its length starts at 0 and is filled by WithLength,
        /// because modData is read only after every object has loaded.
        /// </summary>
        private struct LoadedLine
        {
            public readonly int SceneIndex;
            public readonly Vector3 SavedEnd;
            public readonly float ExtraValueLength;
            public readonly float SavedLength;

            public LoadedLine(int sceneIndex, Vector3 savedEnd, float extraValueLength)
                : this(sceneIndex, savedEnd, extraValueLength, 0f)
            {
            }

            private LoadedLine(int sceneIndex, Vector3 savedEnd, float extraValueLength, float savedLength)
            {
                SceneIndex = sceneIndex;
                SavedEnd = savedEnd;
                ExtraValueLength = extraValueLength;
                SavedLength = savedLength;
            }

            /// <summary>
            /// The fields are readonly, so this returns a changed copy that the caller must store
            /// back into the dictionary.
            /// </summary>
            public LoadedLine WithLength(float savedLength)
            {
                return new LoadedLine(SceneIndex, SavedEnd, ExtraValueLength, savedLength);
            }

            /// <summary>
            /// Only x and z are compared, so a cleat at another height still matches. For example,
            /// a saved end at (0,0,0) and a cleat at (0.3,2,0.4) are 0.5 apart, which equals
            /// MatchDistance, so the cleat counts as under the line.
            /// </summary>
            public bool IsUnder(Vector3 cleat)
            {
                return new Vector2(cleat.x - SavedEnd.x, cleat.z - SavedEnd.z).magnitude <= MooringRetie.MatchDistance;
            }
        }

        /// <summary>
        /// The kept length for each line, read through KeptLength. Entries are overwritten here but
        /// never removed.
        /// </summary>
        private static readonly Dictionary<PickupableBoatMooringRope, float> KeptLengths =
            new Dictionary<PickupableBoatMooringRope, float>();

        /// <summary>
        /// What LoadObject read, to pair with the line's spring when it is tied.
        /// </summary>
        private static readonly Dictionary<PickupableBoatMooringRope, LoadedLine> LoadedLines =
            new Dictionary<PickupableBoatMooringRope, LoadedLine>();

        /// <summary>
        /// Slack no larger than this above the kept length is ignored, so rounding differences do
        /// not reset the spring.
        /// </summary>
        private const float Tolerance = 0.01f;

        /// <summary>
        /// A saved length above this is not read back as a length.
        /// </summary>
        private const float LongestSavedLength = 50f;

        /// <summary>
        /// Only lines saved with extraSetting and untied at load are recorded. Loading the same
        /// line again overwrites its record.
        /// </summary>
        public static void OnLoaded(SaveableObject saveable, SaveObjectData data)
        {
            if (data == null || !data.extraSetting)
            {
                return;
            }

            PickupableBoatMooringRope line = saveable.GetComponent<PickupableBoatMooringRope>();
            if (line != null && !line.IsMoored())
            {
                LoadedLines[line] = new LoadedLine(
                    saveable.sceneIndex, ToShiftingWorld(line.transform.position), data.extraValue);
            }
        }

        /// <summary>
        /// After modData is loaded, every loaded line has either its own length or its ExtraValue.
        /// </summary>
        public static void AfterLoadGame()
        {
            Dictionary<int, float> savedLengths = MooringLineSave.IsSupported ? MooringLineSave.Read() : null;
            // The loop iterates over a copy of the keys, because assigning into LoadedLines during
            // enumeration of the live keys would invalidate the enumerator.
            foreach (PickupableBoatMooringRope line in new List<PickupableBoatMooringRope>(LoadedLines.Keys))
            {
                LoadedLine loaded = LoadedLines[line];
                LoadedLines[line] = loaded.WithLength(SavedLength(loaded, savedLengths));
            }
        }

        /// <summary>
        /// Without saved lengths, the line's ExtraValue is its length.
        /// </summary>
        private static float SavedLength(LoadedLine loaded, Dictionary<int, float> savedLengths)
        {
            // When modData exists, a line missing from it gets 0 rather than its ExtraValue. A
            // kept length of 0 later makes OnBoatWoken take the measured distance instead.
            float length = savedLengths == null ? loaded.ExtraValueLength : (savedLengths.TryGetValue(loaded.SceneIndex, out length) ? length : 0f);
            // For example, a saved 60 becomes 0 and is treated as no length.
            return length <= LongestSavedLength ? length : 0f;
        }

        /// <summary>
        /// A line tied where it was saved keeps its saved length; any other keeps its spring's.
        /// </summary>
        public static void OnTied(PickupableBoatMooringRope line)
        {
            SpringJoint spring = MooringLineFields.MooredSpring(line);
            if (spring == null)
            {
                return;
            }

            // The record is removed on the first tie, so any later tie of the same line keeps its
            // spring's length.
            if (LoadedLines.TryGetValue(line, out LoadedLine loaded))
            {
                LoadedLines.Remove(line);
                if (loaded.IsUnder(ToShiftingWorld(spring.transform.position)))
                {
                    SetKeptLength(line, loaded.SavedLength);
                    // The flag is set here and cleared again by OnBoatWoken once the length has
                    // been applied.
                    MooringLineFields.IsLengthDue(line) = true;
                    return;
                }
            }

            SetKeptLength(line, spring.maxDistance);
        }

        /// <summary>
        /// Keeps the spring's current length.
        /// </summary>
        public static void Remember(PickupableBoatMooringRope line)
        {
            SpringJoint spring = MooringLineFields.MooredSpring(line);
            if (spring != null)
            {
                SetKeptLength(line, spring.maxDistance);
            }
        }

        /// <summary>
        /// When the fix is off or no length was kept, the measured distance becomes the kept
        /// length. Otherwise the spring is set to the longer of the two: a kept 3 and a measured
        /// 4.2 give 4.2.
        /// </summary>
        public static void OnBoatWoken(PickupableBoatMooringRope line, SpringJoint spring)
        {
            float current = MooringLineFields.MeasureDistance(line);
            float remembered = KeptLength(line);
            if (!FixGuard.IsOn(ModConfig.FixMooringLineLength) || remembered <= 0f)
            {
                SetKeptLength(line, current);
                return;
            }

            MooringLineFields.IsLengthDue(line) = false;
            MooringLineFields.SetLength(line, spring, Mathf.Max(remembered, current));
        }

        /// <summary>
        /// Shortens a line back toward its kept length, but never below the current distance.
        /// </summary>
        public static void TakeInSlack(PickupableBoatMooringRope line, SpringJoint spring)
        {
            float remembered = KeptLength(line);
            // A spring already within kept + 0.01 is left alone. For example, with a kept length
            // of 3, a maxDistance of 3.005 is not changed.
            if (!FixGuard.IsOn(ModConfig.FixMooringLineLength) || remembered <= 0f || spring.maxDistance <= remembered + Tolerance)
            {
                return;
            }

            float current = MooringLineFields.MeasureDistance(line);
            // This step only shortens the spring. With a kept 3 and a maxDistance of 5, a measured
            // 4 gives 4; a measured 6, above maxDistance, changes nothing.
            if (current < spring.maxDistance)
            {
                MooringLineFields.SetLength(line, spring, Mathf.Max(remembered, current));
            }
        }

        /// <summary>
        /// The length a line keeps when its boat wakes, for it to be fixed back to.
        /// </summary>
        public static float KeptLength(PickupableBoatMooringRope line)
        {
            float remembered;
            return KeptLengths.TryGetValue(line, out remembered) ? remembered : 0f;
        }

        private static void SetKeptLength(PickupableBoatMooringRope line, float length)
        {
            KeptLengths[line] = length;
        }

        /// <summary>
        /// A world point relative to the shifting world, when there is one.
        /// </summary>
        private static Vector3 ToShiftingWorld(Vector3 worldPoint)
        {
            // OnLoaded and OnTied both compare points in this space, so a move of the shifting
            // world between the save and the tie does not change the match.
            return Refs.shiftingWorld != null ? Refs.shiftingWorld.InverseTransformPoint(worldPoint) : worldPoint;
        }
    }
}
