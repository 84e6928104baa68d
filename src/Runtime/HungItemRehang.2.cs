using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Hangs items back on their hooks when a saved game is loaded.
    /// Items and hooks loaded in one batch are matched by where a hook would carry the item,
    /// and the item is connected to its hook before its first physics step.
    /// HooksHangMore's hanging offsets are looked up by name.
    /// </summary>
    internal static class HungItemRehang
    {
        private static readonly AccessTools.FieldRef<ShipItemLampHook, bool> Occupied =
            Find<ShipItemLampHook, bool>("occupied");

        private static readonly List<HangableItem> LoadedItems = new();
        private static readonly List<ShipItemLampHook> LoadedHooks = new();
        private static readonly Dictionary<HangableItem, PendingHang> Pending = new();

        /// <summary>
        /// How close a loaded item must stand to where a hook carries it to count as hanging there.
        /// </summary>
        private const float MatchDistance = 0.01f;

        /// <summary>
        /// How far in front of a hook a hanging item is carried, along the hook's forward axis.
        /// </summary>
        private const float HangingDistance = 0.128f;

        private static bool hooksHangMoreResolved;
        private static IDictionary hooksHangMoreOffsets;
        private static MethodInfo hooksHangMorePosition;

        public static bool IsSupported => Occupied != null;

        public static void OnLoaded(SaveablePrefab prefab, SavePrefabData data)
        {
            if (data == null || data.crateId > 0 || data.inventorySlot > -1 || !ModConfig.FixHungItemsFalling.Value)
            {
                return;
            }

            var hook = prefab.GetComponent<ShipItemLampHook>();
            if (hook != null)
            {
                LoadedHooks.Add(hook);
                return;
            }

            var item = prefab.GetComponent<HangableItem>();
            if (item != null)
            {
                LoadedItems.Add(item);
            }
        }

        public static void AfterBatch()
        {
            try
            {
                if (LoadedItems.Count == 0 || LoadedHooks.Count == 0 || !ModConfig.FixHungItemsFalling.Value)
                {
                    return;
                }

                ForgetDestroyedItems();
                foreach (var item in LoadedItems)
                {
                    FindHook(item);
                }
            }
            finally
            {
                LoadedItems.Clear();
                LoadedHooks.Clear();
            }
        }

        /// <summary>
        /// Before the item's first physics step: connects it to the hook found for it, unless the
        /// hook is taken or the item is already hanging or held.
        /// </summary>
        public static void BeforeFirstPhysicsStep(HangableItem item)
        {
            if (Pending.Count == 0 || !Pending.TryGetValue(item, out var pending))
            {
                return;
            }

            Pending.Remove(item);

            var shipItem = item.GetComponent<ShipItem>();
            if (pending.Hook == null || Occupied(pending.Hook) || item.IsHanging() ||
                shipItem == null || shipItem.held != null || !ModConfig.FixHungItemsFalling.Value)
            {
                return;
            }

            var connector = pending.Hook.GetComponent<Collider>();
            if (connector == null)
            {
                return;
            }

            item.ConnectJoint(connector);
            item.transform.rotation = pending.Rotation;
            if (item.IsHanging())
            {
                Plugin.Log.LogInfo($"Hung {item.name} back on its hook after loading.");
            }
        }

        /// <summary>
        /// Finds the free loaded hook nearest to where the item would hang from it, within the
        /// match distance, and remembers it with the item's rotation.
        /// </summary>
        /// <remarks>
        /// Nothing is remembered when no hook is close enough.
        /// </remarks>
        private static void FindHook(HangableItem item)
        {
            if (item == null || item.IsHanging())
            {
                return;
            }

            var offset = HangingOffset(item);
            var point = item.transform.position;
            ShipItemLampHook nearest = null;
            var nearestDistance = MatchDistance;
            foreach (var hook in LoadedHooks)
            {
                if (hook == null || IsClaimed(hook))
                {
                    continue;
                }

                var distance = Vector3.Distance(point, HangingPoint(hook.transform, offset));
                if (distance <= nearestDistance)
                {
                    nearest = hook;
                    nearestDistance = distance;
                }
            }

            if (nearest != null)
            {
                Pending[item] = new PendingHang(nearest, item.transform.rotation);
            }
        }

        /// <summary>
        /// One hook only ever carries one item.
        /// </summary>
        private static bool IsClaimed(ShipItemLampHook hook)
        {
            foreach (var pending in Pending.Values)
            {
                if (pending.Hook == hook)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Drops the pending hangs of items destroyed since they were found.
        /// </summary>
        private static void ForgetDestroyedItems()
        {
            if (Pending.Count == 0)
            {
                return;
            }

            var destroyed = new List<HangableItem>();
            foreach (var item in Pending.Keys)
            {
                if (item == null)
                {
                    destroyed.Add(item);
                }
            }

            foreach (var item in destroyed)
            {
                Pending.Remove(item);
            }
        }

        /// <summary>
        /// Where an item at that hanging offset hangs from that hook.
        /// </summary>
        private static Vector3 HangingPoint(Transform hook, Vector3 offset)
        {
            var point = hook.position + hook.forward * (offset.z - HangingDistance) + hook.right * offset.x;
            point.y += offset.y;
            return point;
        }

        /// <summary>
        /// A hanging item's own offset set by HooksHangMore, or none.
        /// </summary>
        private static Vector3 HangingOffset(HangableItem item)
        {
            ResolveHooksHangMore();
            if (hooksHangMoreOffsets == null || !hooksHangMoreOffsets.Contains(item.name))
            {
                return Vector3.zero;
            }

            var offset = hooksHangMoreOffsets[item.name];
            return offset == null ? Vector3.zero : (Vector3)hooksHangMorePosition.Invoke(offset, null);
        }

        /// <summary>
        /// Looks up HooksHangMore's hanging offsets once, by name.
        /// </summary>
        private static void ResolveHooksHangMore()
        {
            if (hooksHangMoreResolved)
            {
                return;
            }

            hooksHangMoreResolved = true;

            var offsets = AccessTools.TypeByName("HooksHangMore.Offsets");
            if (offsets == null)
            {
                return;
            }

            var field = AccessTools.Field(offsets, "HangingItems");
            var position = AccessTools.Property(offsets, "Position");
            var table = field != null && field.IsStatic ? field.GetValue(null) as IDictionary : null;
            if (table == null || position == null || position.PropertyType != typeof(Vector3))
            {
                Plugin.Log.LogWarning(
                    "Could not read the HooksHangMore hanging offsets - that mod may have updated. Its pots, mugs and other items may still fall from hooks after loading.");
                return;
            }

            hooksHangMoreOffsets = table;
            hooksHangMorePosition = position.GetGetMethod();
        }

        private static AccessTools.FieldRef<TObject, TField> Find<TObject, TField>(string name)
        {
            var field = AccessTools.Field(typeof(TObject), name);
            return field != null && field.FieldType == typeof(TField)
                ? AccessTools.FieldRefAccess<TObject, TField>(field)
                : null;
        }

        private struct PendingHang
        {
            public readonly ShipItemLampHook Hook;
            public readonly Quaternion Rotation;

            public PendingHang(ShipItemLampHook hook, Quaternion rotation)
            {
                Hook = hook;
                Rotation = rotation;
            }
        }
    }
}
