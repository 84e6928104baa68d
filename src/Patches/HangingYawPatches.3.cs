/*
 * Keeps an upright hung item's yaw fixed relative to its boat. Each HangableItem gets a HangingYaw
 * record in a ConditionalWeakTable. The first LateUpdate after a change of hook, boat or
 * settingVersion only records the item's yaw offset from the boat. Later frames set the item's
 * world yaw to the boat's yaw plus that offset and leave pitch and roll alone. DisconnectJoint,
 * and being on no boat, clear the recorded hook, so the next hang records afresh.
 */
using System;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using ZenraVo.Configuration;

namespace ZenraVo.Patches
{
    // Patches HangableItem.LateUpdate() so an upright hung item keeps the heading it
    // had on the boat when it was hung, instead of spinning as the boat rocks.
    [HarmonyPatch(typeof(HangableItem))]
    static class HangingYawPatches
    {
        /// <summary>
        /// Weak keys let a record go away with its HangableItem, so entries for destroyed items
        /// never need removing.
        /// </summary>
        static readonly ConditionalWeakTable<HangableItem, HangingYaw> Headings = new ConditionalWeakTable<HangableItem, HangingYaw>();

        // Bumped whenever the setting changes, so every hung item takes its heading again.
        static int settingVersion;

        static bool Prepare()
        {
            var found = AccessTools.Method(typeof(HangableItem), "LateUpdate") != null
                     && AccessTools.Method(typeof(HangableItem), "DisconnectJoint") != null
                     && HasField("currentHook", typeof(Collider))
                     && HasField("lockX", typeof(bool))
                     && HasField("lockZ", typeof(bool));
            if (!found)
            {
                Plugin.Log.LogWarning("Could not find the hung item update - the game may have updated. " +
                    "Hung items may still spin on a rocking boat.");
                return false;
            }
            // Subscribed only when Prepare succeeds. Incrementing the version makes every record
            // mismatch on its next LateUpdate and take its offset again, so a stale heading is
            // never reused after a toggle.
            ModConfig.FixHungItemFacing.SettingChanged += (sender, args) => settingVersion++;
            return true;
        }

        [HarmonyPostfix]
        [HarmonyPatch("LateUpdate")]
        static void AfterLateUpdate(HangableItem __instance, Collider ___currentHook, bool ___lockX, bool ___lockZ)
        {
            if (___currentHook == null) return;
            if (!ModConfig.FixHungItemFacing.Value) return;

            // The ShipItem is fetched once, when the record is created, and cached in Item.
            var heading = Headings.GetValue(__instance, hangable => new HangingYaw(hangable.GetComponent<ShipItem>()));
            var boat = heading.Item.currentActualBoat;
            if (boat is null)
            {
                // Clearing Hook forces a fresh capture once the item is on a boat again.
                heading.Hook = null;
                return;
            }

            var transform = __instance.transform;
            // On the capture frame the method returns without rotating, so the offset is measured
            // from the pose the game left the item in.
            if (!ReferenceEquals(heading.Hook, ___currentHook) || !ReferenceEquals(heading.Boat, boat)
                || heading.SettingVersion != settingVersion)
            {
                heading.Hook = ___currentHook;
                heading.Boat = boat;
                heading.SettingVersion = settingVersion;
                // Only items with lockX or lockZ set are treated as upright; other items still
                // capture but are never rotated.
                heading.Upright = ___lockX || ___lockZ;
                heading.YawOnBoat = Mathf.DeltaAngle(boat.eulerAngles.y, transform.eulerAngles.y);
                return;
            }

            if (!heading.Upright) return;
            var angles = transform.eulerAngles;
            angles.y = boat.eulerAngles.y + heading.YawOnBoat;
            transform.eulerAngles = angles;
        }

        [HarmonyPostfix]
        [HarmonyPatch("DisconnectJoint")]
        static void AfterDisconnectJoint(HangableItem __instance)
        {
            if (Headings.TryGetValue(__instance, out var heading)) heading.Hook = null;
        }

        static bool HasField(string name, Type type)
        {
            var field = AccessTools.Field(typeof(HangableItem), name);
            return field != null && field.FieldType == type;
        }

        sealed class HangingYaw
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
    }
}
