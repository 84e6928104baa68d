using System.Collections.Generic;
using System.Linq;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Ties mooring lines saved as moored back to the cleats under them after a saved game is
    /// loaded, and marks each tied boat so its springs are re-attached.
    /// </summary>
    internal static class MooringRetie
    {
        /// <summary>
        /// How far across a line may lie from the cleat it is tied back to.
        /// </summary>
        private const float MatchDistance = 0.5f;

        /// <summary>
        /// Lines loaded as moored, tied back once the game has loaded.
        /// </summary>
        private static readonly List<LoadedLine> LoadedLines = new();

        private static bool IsEnabled =>
            ModConfig.FixMooredBoatsComingLoose.Value && MooringFix.IsAvailable;

        public static void OnLoaded(SaveableObject saveable, SaveObjectData data)
        {
            if (data == null || !data.extraSetting || saveable.transform.parent != null)
            {
                return;
            }

            var line = saveable.GetComponent<PickupableBoatMooringRope>();
            if (line != null && !line.IsMoored() && IsEnabled)
            {
                LoadedLines.Add(new LoadedLine(line, data.extraValue));
            }
        }

        public static void AfterLoadGame()
        {
            try
            {
                if (LoadedLines.Count == 0 || !IsEnabled)
                {
                    return;
                }

                var cleats = Resources.FindObjectsOfTypeAll<GPButtonDockMooring>()
                    .Where(cleat => cleat != null && cleat.gameObject.scene.IsValid())
                    .ToArray();
                var tied = 0;
                foreach (var loaded in LoadedLines)
                {
                    if (Retie(loaded, cleats))
                    {
                        tied++;
                    }
                }

                Plugin.Log.LogInfo($"Tied {tied} of {LoadedLines.Count} loaded mooring lines back to their cleats.");
            }
            finally
            {
                LoadedLines.Clear();
            }
        }

        /// <summary>
        /// After a line is tied: marks its boat so its springs are re-attached.
        /// </summary>
        public static void OnTied(PickupableBoatMooringRope line)
        {
            var boat = line.GetBoatRigidbody();
            var boatLines = boat != null ? boat.GetComponent<BoatMooringRopes>() : null;
            if (boatLines != null && MooringFix.IsAvailable)
            {
                MooredBoat.AttachTo(boatLines);
            }
        }

        /// <summary>
        /// Points every one of a boat's mooring springs at its own rigidbody again, keeping the
        /// anchor.
        /// </summary>
        public static void AttachSprings(BoatMooringRopes boatLines)
        {
            if (boatLines.ropes == null || !IsEnabled)
            {
                return;
            }

            var boat = boatLines.GetComponent<Rigidbody>();
            foreach (var rope in boatLines.ropes)
            {
                var spring = rope != null ? MooringLineFields.MooredSpring(rope) : null;
                if (spring == null || spring.connectedBody != boat)
                {
                    continue;
                }

                var anchor = spring.connectedAnchor;
                spring.connectedBody = null;
                spring.connectedBody = boat;
                spring.connectedAnchor = anchor;
            }
        }

        private static bool Retie(LoadedLine loaded, GPButtonDockMooring[] cleats)
        {
            var line = loaded.Line;
            if (line == null || line.IsMoored())
            {
                return false;
            }

            var cleat = FindCleatUnder(line, cleats);
            if (cleat == null)
            {
                ReturnAboard(line);
                return false;
            }

            line.MoorTo(cleat);
            MooringLineLength.RestoreAfterLoading(line, loaded.SavedLength);
            return true;
        }

        /// <summary>
        /// The nearest free cleat within the match distance in the XZ plane that is not part of
        /// the line's own boat.
        /// </summary>
        private static GPButtonDockMooring FindCleatUnder(PickupableBoatMooringRope line, GPButtonDockMooring[] cleats)
        {
            var linePosition = line.transform.position;
            var boatTransform = line.GetBoatRigidbody().transform;
            GPButtonDockMooring nearest = null;
            var nearestDistance = MatchDistance;
            foreach (var cleat in cleats)
            {
                var cleatPosition = cleat.transform.position;
                var distance = new Vector2(cleatPosition.x - linePosition.x, cleatPosition.z - linePosition.z).magnitude;
                if (distance > nearestDistance ||
                    cleat.transform.IsChildOf(boatTransform) ||
                    !IsFree(cleat))
                {
                    continue;
                }

                nearest = cleat;
                nearestDistance = distance;
            }

            return nearest;
        }

        /// <summary>
        /// A cleat whose spring has no connected body is free.
        /// </summary>
        private static bool IsFree(GPButtonDockMooring cleat)
        {
            if (cleat.spring == null)
            {
                cleat.spring = cleat.GetComponent<SpringJoint>();
            }

            return cleat.spring != null && cleat.spring.connectedBody == null;
        }

        private static void ReturnAboard(PickupableBoatMooringRope line)
        {
            line.transform.parent = MooringLineFields.HomeParent(line);
            line.ResetRopePos();
            Plugin.Log.LogWarning(
                $"Found no free cleat under the loaded mooring line {line.name} of {line.GetBoatRigidbody().name}, so it goes back aboard.");
        }

        private struct LoadedLine
        {
            public readonly PickupableBoatMooringRope Line;
            public readonly float SavedLength;

            public LoadedLine(PickupableBoatMooringRope line, float savedLength)
            {
                Line = line;
                SavedLength = savedLength;
            }
        }
    }
}
