/*
 * OnLoaded sorts each loaded prefab into the hook list or the hangable item list. AfterBatch
 * matches the batch's items to its hooks into Pending, then always empties both lists.
 * BeforeFirstPhysicsStep takes an item's entry out of Pending and connects its joint. Pending
 * outlives the batch, so the calls must come in that order: loads, then the batch end, then each
 * item's first physics step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Items that were hanging on a hook when the game was saved load without
    // their joint and fall. This collects the hooks and hangable items of
    // each load batch, matches every item to the nearest free hook whose
    // hanging point it sits at, and hangs it back on its first physics step.
    internal static class HungItemRehang
    {
        // How far an item may be from a hook's hanging point to match it.
        private const float MatchDistance = 0.01f;

        // The distance along the hook's forward axis that the hanging point
        // is moved back by.
        private const float HangingDistance = 0.128f;

        /// <summary>
        /// If the hook's "occupied" field can't be bound, IsSupported is false.
        /// </summary>
        private readonly static AccessTools.FieldRef<ShipItemLampHook, bool> Occupied = Find<ShipItemLampHook, bool>("occupied");

        private readonly static List<HangableItem> LoadedItems = new List<HangableItem>();
        private readonly static List<ShipItemLampHook> LoadedHooks = new List<ShipItemLampHook>();

        private struct PendingHang
        {
            public readonly ShipItemLampHook Hook;

            // The rotation the item had when it was matched.
            public readonly Quaternion Rotation;

            public PendingHang(ShipItemLampHook hook, Quaternion rotation)
            {
                Hook = hook;
                Rotation = rotation;
            }
        }

        // The items waiting to be hung, each with the hook it matched.
        private readonly static Dictionary<HangableItem, PendingHang> Pending =
            new Dictionary<HangableItem, PendingHang>();

        private static bool hooksHangMoreResolved;
        private static IDictionary hooksHangMoreOffsets;
        private static System.Reflection.MethodInfo hooksHangMorePosition;

        public static bool IsSupported => Occupied != null;

        /// <summary>
        /// Called for each prefab as it is loaded from its saved record.
        /// </summary>
        public static void OnLoaded(SaveablePrefab prefab, SavePrefabData data)
        {
            // Items in crates or inventory slots aren't hanging anywhere.
            if (data == null || data.crateId > 0 || data.inventorySlot > -1
                || !FixGuard.IsOn(ModConfig.FixHungItemsFalling)) return;

            // A prefab that has a hook is counted only as a hook, even if it is also hangable.
            var hook = prefab.GetComponent<ShipItemLampHook>();
            if (hook != null)
            {
                LoadedHooks.Add(hook);
                return;
            }
            var item = prefab.GetComponent<HangableItem>();
            if (item != null) LoadedItems.Add(item);
        }

        /// <summary>
        /// Called once the load batch is complete.
        /// </summary>
        public static void AfterBatch()
        {
            try
            {
            // Both lists are needed for a match. The finally block clears them even after this
            // early return or an exception, so one batch's objects never carry into the next.
            if (LoadedItems.Count == 0 || LoadedHooks.Count == 0
                || !FixGuard.IsOn(ModConfig.FixHungItemsFalling)) return;

            // Destroyed entries are dropped first, because IsClaimed reads every pending hook.
            ForgetDestroyedItems();
            // Items are matched in load order, and an earlier item claims a hook before a later
            // one can.
            foreach (var item in LoadedItems) FindHook(item);
            }
            finally
            {
                LoadedItems.Clear();
                LoadedHooks.Clear();
            }
        }

        /// <summary>
        /// Called before a hangable item's first physics step.
        /// </summary>
        public static void BeforeFirstPhysicsStep(HangableItem item)
        {
            // This is the common case, with nothing pending.
            if (Pending.Count == 0) return;

            PendingHang pending;
            if (!Pending.TryGetValue(item, out pending)) return;
            // The entry is removed before any check, so each item gets exactly one attempt.
            Pending.Remove(item);

            var shipItem = item.GetComponent<ShipItem>();
            // The item is skipped if the hook is gone or occupied, the item already hangs or is
            // held, or the option is now off.
            if (pending.Hook == null || Occupied(pending.Hook) || item.IsHanging()
                || shipItem == null || shipItem.held != null
                || !FixGuard.IsOn(ModConfig.FixHungItemsFalling)) return;

            var collider = pending.Hook.GetComponent<Collider>();
            if (collider == null) return;

            item.ConnectJoint(collider);
            // The rotation recorded at match time is put back after the joint is connected.
            item.transform.rotation = pending.Rotation;

            // The message is logged only when IsHanging confirms the joint took.
            if (item.IsHanging()) Plugin.Log.LogInfo(
                "Hung " + item.name + " back on its hook after loading.");
        }

        /// <summary>
        /// Matches the item to the nearest unclaimed hook of this batch whose
        /// hanging point lies within reach of the item's position.
        /// </summary>
        private static void FindHook(HangableItem item)
        {
            if (item == null || item.IsHanging()) return;

            var offset = HangingOffset(item);
            var position = item.transform.position;
            ShipItemLampHook best = null;
            // Starting the best distance at MatchDistance admits only hooks within 0.01 units.
            // Because ties don't continue, a later hook at the same distance replaces the earlier
            // one.
            var bestDistance = MatchDistance;
            foreach (var hook in LoadedHooks)
            {
                if (hook == null || IsClaimed(hook)) continue;

                var distance = Vector3.Distance(position,
                    HangingPoint(hook.transform, offset));
                if (distance > bestDistance) continue;

                best = hook;
                bestDistance = distance;
            }
            // The rotation is captured now, at load time, for use at the first physics step.
            if (best != null) Pending[item] = new PendingHang(best, item.transform.rotation);
        }

        /// <summary>
        /// Whether another pending item has already claimed the hook.
        /// </summary>
        private static bool IsClaimed(ShipItemLampHook hook)
        {
            // This is a linear scan over all pending entries.
            foreach (var pending in Pending.Values)
            {
                if (pending.Hook == hook) return true;
            }
            return false;
        }

        // Drops pending entries whose items have been destroyed since.
        private static void ForgetDestroyedItems()
        {
            if (Pending.Count == 0) return;

            var destroyed = new List<HangableItem>();
            foreach (var item in Pending.Keys)
            {
                // A destroyed Unity object compares equal to null while its key is still in the
                // dictionary. The keys are gathered first because a dictionary can't be changed
                // while it is being enumerated.
                if (item == null) destroyed.Add(item);
            }
            foreach (var item in destroyed) Pending.Remove(item);
        }

        // Where an item with the given offset hangs from the hook.
        private static Vector3 HangingPoint(Transform hook, Vector3 offset)
        {
            // With a zero offset, the point lies 0.128 units behind the hook along its forward
            // axis. The x offset follows the hook's right axis, and y is added along world up
            // rather than the hook's up.
            var point = hook.position
                + hook.forward * (offset.z - HangingDistance)
                + hook.right * offset.x;
            point.y += offset.y;
            return point;
        }

        // The item's hanging offset from the HooksHangMore mod, or zero if
        // that mod has none for it.
        private static Vector3 HangingOffset(HangableItem item)
        {
            ResolveHooksHangMore();
            if (hooksHangMoreOffsets == null || !hooksHangMoreOffsets.Contains(item.name)) return Vector3.zero;

            var model = hooksHangMoreOffsets[item.name];
            // The property getter is invoked on the stored model, and the result is unboxed to a
            // Vector3.
            return model == null ? Vector3.zero : (Vector3)hooksHangMorePosition.Invoke(model, null);
        }

        private static void ResolveHooksHangMore()
        {
            // The lookup is flagged as done before it is tried, so a failure is neither retried
            // nor logged more than once.
            if (hooksHangMoreResolved) return;
            hooksHangMoreResolved = true;

            var type = AccessTools.TypeByName("HooksHangMore.Offsets");
            if (type == null) return;

            var dictionary = AccessTools.Field(type, "HangingItems");
            var position = AccessTools.Property(type, "Position");
            // Only a static field can be read without an instance, so any other field counts as
            // missing.
            var offsets = dictionary != null && dictionary.IsStatic
                ? dictionary.GetValue(null) as IDictionary : null;
            if (offsets == null || position == null || position.PropertyType != typeof(Vector3))
            {
                Plugin.Log.LogWarning("Could not read the HooksHangMore hanging offsets - "
                    + "that mod may have updated. Its pots, mugs and other items may still "
                    + "fall from hooks after loading.");
                return;
            }
            hooksHangMoreOffsets = offsets;
            hooksHangMorePosition = position.GetGetMethod();
        }

        /// <summary>
        /// This returns null rather than throwing when the field is missing or has a different
        /// type.
        /// </summary>
        private static AccessTools.FieldRef<TObject, TField> Find<TObject, TField>(string name)
        {
            var field = AccessTools.Field(typeof(TObject), name);
            return field != null && field.FieldType == typeof(TField)
                ? AccessTools.FieldRefAccess<TObject, TField>(field) : null;
        }
    }
}
