/*
 * Reties loaded mooring lines that were saved untied and away from their home parent. OnLoaded
 * collects such lines during loading. AfterLoadGame then searches every cleat in a valid scene and
 * ties each line to the closest free cleat within MatchDistance horizontally, or sends it back to
 * its home parent; it always empties the list afterwards. During play, OnTied hands the boat to
 * MooredBoat, PutEndOnCleat moves the rope's end onto its cleat, and AttachSprings reconnects the
 * boat's springs. Every step except OnTied does nothing while the fix for moored boats coming
 * loose is off.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Tying a line back to the cleat under it when a savefile loads, for a line that left its parent during the save.
    /// </summary>
    static class MooringRetie
    {
        /// <summary>
        /// OnLoaded fills this list and every AfterLoadGame clears it, so no line carries over into
        /// the next load.
        /// </summary>
        private static readonly List<PickupableBoatMooringRope> LoadedLines = new List<PickupableBoatMooringRope>();

        /// <summary>
        /// This is null when RopeEffect has no float field of that name, and PutEndOnCleat then
        /// skips the timer reset.
        /// </summary>
        private static readonly AccessTools.FieldRef<RopeEffect, float> RopeRangeCheckTimer = FindRopeRangeCheckTimer();

        /// <summary>
        /// The horizontal radius for matching a cleat. MooringLineLength uses it too, when it
        /// matches a tied cleat against a saved end.
        /// </summary>
        internal const float MatchDistance = 0.5f;

        /// <summary>
        /// Whether the fix for moored boats coming loose is on.
        /// </summary>
        private static bool IsEnabled
        {
            get { return FixGuard.IsOn(ModConfig.FixMooredBoatsComingLoose); }
        }

        // ---- At load ----

        /// <summary>
        /// Records a line that left its parent during the save.
        /// </summary>
        public static void OnLoaded(SaveableObject saveable, SaveObjectData data)
        {
            if (data == null || !data.extraSetting)
            {
                return;
            }

            PickupableBoatMooringRope line = saveable.GetComponent<PickupableBoatMooringRope>();
            if (line != null && IsEnabled && IsLeftLoose(line))
            {
                LoadedLines.Add(line);
            }
        }

        /// <summary>
        /// Ties each recorded line to the free cleat under it, or puts it back aboard.
        /// </summary>
        public static void AfterLoadGame()
        {
            try
            {
                if (LoadedLines.Count == 0 || !IsEnabled)
                {
                    return;
                }

                // FindObjectsOfTypeAll also returns objects that belong to no loaded scene, such
                // as assets, so the filter keeps only cleats whose scene is valid.
                GPButtonDockMooring[] cleats = Resources.FindObjectsOfTypeAll<GPButtonDockMooring>()
                    .Where(cleat => cleat != null && cleat.gameObject.scene.IsValid()).ToArray();
                int retied = 0;
                foreach (PickupableBoatMooringRope line in LoadedLines)
                {
                    if (Retie(line, cleats))
                    {
                        retied++;
                    }
                }

                // The count includes only lines actually tied; lines sent aboard or skipped are
                // not counted.
                Plugin.Log.LogInfo($"Tied {retied} of {LoadedLines.Count} loaded mooring lines back to their cleats.");
            }
            finally
            {
                // The list is cleared even when a retie or the log call throws.
                LoadedLines.Clear();
            }
        }

        // ---- At use ----

        /// <summary>
        /// Attaches the line's boat to MooredBoat.
        /// </summary>
        public static void OnTied(PickupableBoatMooringRope line)
        {
            Rigidbody boat = line.GetBoatRigidbody();
            // The pattern match also skips a boat body that has no BoatMooringRopes component.
            if (boat != null && boat.GetComponent<BoatMooringRopes>() is BoatMooringRopes boatLines)
            {
                MooredBoat.AttachTo(boatLines);
            }
        }

        /// <summary>
        /// Puts the rope's end on its cleat.
        /// </summary>
        public static void PutEndOnCleat(PickupableBoatMooringRope line, SpringJoint spring)
        {
            if (!IsEnabled)
            {
                return;
            }

            line.transform.position = spring.transform.position;
            RopeEffect effects = line.GetComponent<RopeEffect>();
            if (effects != null && RopeRangeCheckTimer != null)
            {
                // The timer is zeroed only when the field was found at startup.
                RopeRangeCheckTimer(effects) = 0f;
            }
        }

        /// <summary>
        /// Reconnects each of the boat's tied springs to its body, keeping their anchors.
        /// </summary>
        public static void AttachSprings(BoatMooringRopes boatLines)
        {
            if (boatLines.ropes == null || !IsEnabled)
            {
                return;
            }

            Rigidbody boat = boatLines.GetComponent<Rigidbody>();
            foreach (PickupableBoatMooringRope line in boatLines.ropes)
            {
                SpringJoint spring = line != null ? MooringLineFields.MooredSpring(line) : null;
                // Only springs already connected to this boat's own body are reconnected.
                if (spring == null || spring.connectedBody != boat)
                {
                    continue;
                }

                // The anchor is saved before the reconnect and written back afterwards, so the
                // attach point on the boat stays where it was.
                Vector3 anchor = spring.connectedAnchor;
                spring.connectedBody = null;
                spring.connectedBody = boat;
                spring.connectedAnchor = anchor;
            }
        }

        /// <summary>
        /// An untied line that is not under its home parent.
        /// </summary>
        private static bool IsLeftLoose(PickupableBoatMooringRope line)
        {
            // Lines that are tied, or that still sit under their home parent, are not recorded.
            return !line.IsMoored() && line.transform.parent != MooringLineFields.HomeParent(line);
        }

        /// <summary>
        /// Moors the line to the free cleat under it, or returns it aboard.
        /// </summary>
        private static bool Retie(PickupableBoatMooringRope line, GPButtonDockMooring[] cleats)
        {
            // A null or already-tied line returns false and is not counted as retied.
            if (line == null || line.IsMoored())
            {
                return false;
            }

            GPButtonDockMooring cleat = FindCleatUnder(line, cleats);
            if (cleat == null)
            {
                ReturnAboard(line);
                // A line sent back aboard also counts as not retied.
                return false;
            }

            line.MoorTo(cleat);
            return true;
        }

        private static GPButtonDockMooring FindCleatUnder(PickupableBoatMooringRope line, GPButtonDockMooring[] cleats)
        {
            Vector3 point = line.transform.position;
            Transform boat = line.GetBoatRigidbody().transform;
            GPButtonDockMooring best = null;
            // Because the search starts at MatchDistance, only cleats within 0.5 horizontally
            // qualify, and each closer one replaces the best so far. Cleats at 0.4 and 0.2 give
            // the 0.2 one; at equal distances the later cleat wins.
            float bestDistance = MatchDistance;
            foreach (GPButtonDockMooring cleat in cleats)
            {
                float distance = new Vector2(
                    cleat.transform.position.x - point.x, cleat.transform.position.z - point.z).magnitude;
                // Cleats under the line's own boat are excluded, so a line is never tied to its
                // own boat.
                if (distance <= bestDistance && !cleat.transform.IsChildOf(boat) && IsFree(cleat))
                {
                    best = cleat;
                    bestDistance = distance;
                }
            }

            return best;
        }

        private static bool IsFree(GPButtonDockMooring cleat)
        {
            // When the cleat's spring field is unset, it is filled from the cleat's SpringJoint. A
            // cleat with no spring is never free.
            if (cleat.spring == null)
            {
                cleat.spring = cleat.GetComponent<SpringJoint>();
            }

            return cleat.spring != null && cleat.spring.connectedBody == null;
        }

        private static AccessTools.FieldRef<RopeEffect, float> FindRopeRangeCheckTimer()
        {
            const string Name = "distanceCheckTimer";
            FieldInfo field = AccessTools.Field(typeof(RopeEffect), Name);
            // A field that is not a float gives null rather than a mismatched accessor.
            return field != null && field.FieldType == typeof(float) ? AccessTools.FieldRefAccess<RopeEffect, float>(field) : null;
        }

        private static void ReturnAboard(PickupableBoatMooringRope line)
        {
            line.transform.parent = MooringLineFields.HomeParent(line);
            line.ResetRopePos();
            Plugin.Log.LogWarning(
                $"Found no free cleat under the loaded mooring line {line.name} of {line.GetBoatRigidbody().name}, so it goes back aboard.");
        }
    }
}
