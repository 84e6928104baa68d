/*
 * Holds a hung item's yaw relative to its boat. The LateUpdate postfix keeps one HangingYaw per
 * item in a weak table. On the first frame after a new hook, a new boat or a setting change, it
 * records the item's yaw as an offset from the boat's yaw. On later frames it rewrites only the
 * yaw, to the boat's yaw plus that offset. DisconnectJoint clears the recorded hook, so the next
 * hang learns a fresh offset.
 */
using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Patches
{
    /// <summary>
    /// Re-locks a hung item's heading after the game's own hang physics: on a rocking boat
    /// the item swings on its ring and only the vertical position is held, ending
    /// backwards most hangs. The heading the item had when hung is rebuilt as an offset from
    /// the boat's heading and held from then on.
    /// </summary>
    [HarmonyPatch(typeof(HangableItem))]
    internal static class HangingYawPatches
    {
        /// <summary>
        /// This is bumped on every change of the hung-facing setting. A record whose SettingVersion
        /// differs is relearned on its next frame.
        /// </summary>
        private static int settingVersion;

        /// <summary>
        /// Skipped if the game was updated and the hang update changed shape - the rest of
        /// ZenraVo keeps working.
        /// </summary>
        private static bool Prepare()
        {
            var supported = AccessTools.Method(typeof(HangableItem), "LateUpdate") != null
                && AccessTools.Method(typeof(HangableItem), "DisconnectJoint") != null
                && HasField("currentHook", typeof(Collider))
                && HasField("lockX", typeof(bool))
                && HasField("lockZ", typeof(bool));
            if (!supported)
            {
                Plugin.Log.LogWarning(@"Could not find the hung item update - the game may have updated. Hung items may still spin on a rocking boat.");
                return false;
            }
            // The handler is subscribed only after the checks pass, so a skipped patch leaves no
            // handler on the setting.
            ModConfig.FixHungItemFacing.SettingChanged += (sender, args) => settingVersion++;
            return true;
        }

        /// <summary>
        /// After the game's hang physics: once per frame an item has a hook, holds its
        /// heading on the boat.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("LateUpdate")]
        private static void AfterLateUpdate(HangableItem __instance, Collider ___currentHook,
            bool ___lockX, bool ___lockZ)
        {
            try
            {
                // Two null tests are needed. 'is null' catches a truly empty field, and Unity's
                // overloaded bool conversion catches a collider that was destroyed but is still
                // referenced.
                if (___currentHook is null || !FixGuard.IsOn(ModConfig.FixHungItemFacing)
                    || !___currentHook) // killed while still in the hung list
                    return;

                // GetValue creates the record the first time an item is seen hung; later frames
                // reuse it.
                var heading = Headings.GetValue(__instance, hangable =>
                    new HangingYaw(hangable.GetComponent<ShipItem>()));
                var boat = heading.Item.currentActualBoat;
                if (boat is null) // not in a boat's item list
                {
                    // Clearing the hook forces a relearn the next time the item is seen in a boat.
                    heading.Hook = null;
                    return;
                }

                var tr = __instance.transform;
                if (heading.Hook != ___currentHook || heading.Boat != boat
                    || heading.SettingVersion != settingVersion)
                {
                    // Hung afresh (or back on again after a brief drop): learn the heading.
                    heading.Hook = ___currentHook;
                    heading.Boat = boat;
                    heading.SettingVersion = settingVersion;
                    heading.Upright = ___lockX || ___lockZ;
                    // DeltaAngle gives a signed offset from -180 to 180. With the boat at 350
                    // degrees and the item at 20, the offset is 30, not -330.
                    heading.YawOnBoat = Mathf.DeltaAngle(boat.eulerAngles.y, tr.eulerAngles.y);
                    return;
                }
                // Roll and pitch are left to the game's hang physics. A hung item that is
                // not held upright owns its whole heading.
                if (!heading.Upright)
                    return;
                var euler = tr.eulerAngles;
                // Continuing the example: when the boat later turns to 10 degrees, the item is set
                // to 40 and keeps its 30-degree offset. The x and z angles stay as the game left
                // them.
                euler.y = boat.eulerAngles.y + heading.YawOnBoat;
                tr.eulerAngles = euler;
            }
            catch (Exception error)
            {
                FixGuard.Stop(ModConfig.FixHungItemFacing, error);
            }
        }

        /// <summary>
        /// Lets go of the old learned heading as the item is unhung, so hanging the item
        /// again later is not held to the old angle.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPatch("DisconnectJoint")]
        private static void AfterDisconnectJoint(HangableItem __instance)
        {
            // TryGetValue creates no record, so unhanging an item that was never tracked adds
            // nothing to the table.
            if (Headings.TryGetValue(__instance, out var heading))
                heading.Hook = null;
        }

        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(HangableItem), name);
            return field != null && field.FieldType == type;
        }

        /// <summary>
        /// The keys are weak: a destroyed item's record goes away with it, and the table never
        /// keeps an item alive.
        /// </summary>
        private static readonly ConditionalWeakTable<HangableItem, HangingYaw> Headings
            = new ConditionalWeakTable<HangableItem, HangingYaw>();

        /// <summary>
        /// The heading a hung item is being held to: rebuilt whenever the item is hung afresh
        /// or its setting changes.
        /// </summary>
        private sealed class HangingYaw
        {
            public readonly ShipItem Item;
            public Collider  Hook;
            public Transform Boat;
            public int       SettingVersion;
            public bool      Upright;
            public float     YawOnBoat; // degrees, around the up axis

            public HangingYaw(ShipItem item)
            {
                Item = item;
            }
        }
    }
}
