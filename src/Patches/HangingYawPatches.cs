/*
 * Holds a hung item that has lockX or lockZ set at a fixed heading relative to its boat, so that
 * turning the boat does not spin the item on its hook. A fresh reading is taken on the first
 * LateUpdate after the item is hung, after it moves to another boat, or after the setting changes;
 * that reading stores the item's yaw relative to the boat. On later frames, the item's world yaw
 * is set to the boat's yaw plus the stored offset, and the game's pitch and roll are kept.
 * DisconnectJoint forgets the hook, so the next hang starts with a fresh reading.
 */
using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Runtime;
using UnityEngine;

namespace ZenraVo.Patches
{
    [HarmonyPatch(typeof(HangableItem))]
    internal static class HangingYawPatches
    {
        /// <summary>
        /// Memory kept for each item: the hook and boat the reading was taken on, the
        /// settingVersion at that time, whether the item is locked upright, and its yaw relative to
        /// the boat in degrees from -180 to 180.
        /// </summary>
        private sealed class HangingYaw
        {
            public readonly ShipItem Item;
            public Collider Hook;
            public Transform Boat;
            public int SettingVersion;
            public bool Upright;
            public float YawOnBoat;

            public HangingYaw(ShipItem item)
            {
                Item = item;
            }
        }

        /// <summary>
        /// ConditionalWeakTable keys each entry by its HangableItem without keeping that item
        /// alive, so an entry goes away once its item is collected.
        /// </summary>
        private static readonly ConditionalWeakTable<HangableItem, HangingYaw> Headings = new ConditionalWeakTable<HangableItem, HangingYaw>();
        /// <summary>
        /// This counter is bumped on every change to FixHungItemFacing; when it no longer matches
        /// an item's stored SettingVersion, that item takes a fresh reading.
        /// </summary>
        private static int settingVersion;

        private static bool Prepare()
        {
            var found = AccessTools.Method(typeof(HangableItem), "LateUpdate") != null &&
                        AccessTools.Method(typeof(HangableItem), "DisconnectJoint") != null &&
                        HasField("currentHook", typeof(Collider)) && HasField("lockX", typeof(bool)) &&
                        HasField("lockZ", typeof(bool));

            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the hung item update - the game may have updated. " +
                                      "Hung items may still spin on a rocking boat.");
                return false;
            }

            // Any change to the setting, including turning it off and back on, makes every item
            // take a new reading rather than snap back to its old heading.
            ModConfig.FixHungItemFacing.SettingChanged += (sender, args) => settingVersion++;
            return true;
        }

        [HarmonyPostfix, HarmonyPatch("LateUpdate")]
        private static void AfterLateUpdate(HangableItem __instance, Collider ___currentHook, bool ___lockX, bool ___lockZ)
        {
            try
            {
                if (___currentHook == null || !FixGuard.IsOn(ModConfig.FixHungItemFacing) || !___currentHook)
                    return;

                // The ShipItem on the same object is looked up only once, when the item's entry is
                // first made.
                var state = Headings.GetValue(__instance, hangable => new HangingYaw(hangable.GetComponent<ShipItem>()));
                var boat = state.Item.currentActualBoat;
                // Off a boat the stored hook is cleared, so the item takes a fresh reading once it
                // is on a boat again.
                if (boat is null)
                {
                    state.Hook = null;
                    return;
                }

                var item = __instance.transform;

                // Example: a boat yaw of 350 and an item yaw of 10 store DeltaAngle(350, 10) = 20;
                // when the boat later turns to a yaw of 30, the item is set to 50. The frame that
                // takes the reading returns without moving the item.
                if (state.Hook != ___currentHook || state.Boat != boat || state.SettingVersion != settingVersion)
                {
                    state.Hook = ___currentHook;
                    state.Boat = boat;
                    state.SettingVersion = settingVersion;
                    state.Upright = ___lockX || ___lockZ;
                    state.YawOnBoat = Mathf.DeltaAngle(boat.eulerAngles.y, item.eulerAngles.y);
                    return;
                }

                // Items with neither lockX nor lockZ set are left to the game's own rotation.
                if (!state.Upright)
                    return;

                var euler = item.eulerAngles;
                euler.y = boat.eulerAngles.y + state.YawOnBoat;
                item.eulerAngles = euler;
            }
            catch (Exception exception)
            {
                FixGuard.Stop(ModConfig.FixHungItemFacing, exception);
            }
        }

        /// <summary>
        /// Clearing the hook makes the next hang take a fresh reading, even when the item goes back
        /// on the same hook.
        /// </summary>
        [HarmonyPostfix, HarmonyPatch("DisconnectJoint")]
        private static void AfterDisconnectJoint(HangableItem __instance)
        {
            if (Headings.TryGetValue(__instance, out var state))
                state.Hook = null;
        }

        private static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(HangableItem), name);
            return field != null && field.FieldType == type;
        }
    }
}
