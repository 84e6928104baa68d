/*
 * Remembers, for each sold good whose collider entered a warehouse yard's trigger, which yard that
 * was, and forgets it when that same yard reports the collider leaving. When such a good enters a
 * cart with its collider already disabled, OnEnteredCart drops the entry and calls the yard's own
 * private OnTriggerExit with that collider. The yard then handles the departure as if physics had
 * reported it. The map is static and shared by all yards, and destroyed goods and yards are pruned
 * each time a good is recorded. IsInYard separately tests overlap by geometry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Sold goods seen inside a warehouse yard's trigger. A good that enters a cart with its collider
    // turned off never leaves the trigger on its own, so its departure is handed to the yard.
    internal static class WarehouseYardGoods
    {
        /// <summary>
        /// Looked up once, with the exact Collider parameter. It is null when the method is absent,
        /// which IsSupported reports.
        /// </summary>
        private static readonly MethodInfo TriggerExit = AccessTools.Method(
            typeof(IslandMarketWarehouseArea), "OnTriggerExit", new[] { typeof(Collider) });

        // The yard in which each seen sold good is still on the inside.
        private static readonly Dictionary<Good, IslandMarketWarehouseArea> YardOf =
            new Dictionary<Good, IslandMarketWarehouseArea>();
        /// <summary>
        /// A reused buffer for ForgetDestroyed, as entries cannot be removed from the dictionary
        /// while it is being enumerated.
        /// </summary>
        private static readonly List<Good> Forgotten = new List<Good>();

        // Built on first use.
        private static Action<IslandMarketWarehouseArea, Collider> leaveTrigger;

        // Absent where the yard has no trigger exit method.
        public static bool IsSupported
        {
            get { return TriggerExit != null; }
        }

        private static Action<IslandMarketWarehouseArea, Collider> LeaveTrigger
        {
            get
            {
                // Built on the first call. The final true asks Harmony for a virtual call, so an
                // override of OnTriggerExit would run.
                return leaveTrigger ?? (leaveTrigger =
                    AccessTools.MethodDelegate<Action<IslandMarketWarehouseArea, Collider>>(TriggerExit, null, true));
            }
        }

        public static void OnEnteredYard(IslandMarketWarehouseArea yard, Collider other)
        {
            // While FixWarehouseYard is off, nothing new is recorded, but OnLeftYard and
            // OnEnteredCart still drop the entries already held.
            if (!FixGuard.IsOn(ModConfig.FixWarehouseYard))
            {
                return;
            }

            Good good = GoodOf(other);
            if (good == null || !IsSold(good))
            {
                return;
            }

            // Pruning happens only here, when an entry is added.
            ForgetDestroyed();
            // Overwrites any earlier yard, so a good seen in two yards is tied to the last one it
            // entered.
            YardOf[good] = yard;
        }

        public static void OnLeftYard(IslandMarketWarehouseArea yard, Collider other)
        {
            Good good = GoodOf(other);
            IslandMarketWarehouseArea seenIn;
            // Only the yard the good was recorded in may remove it, so leaving an overlapping yard
            // keeps the entry.
            if (good != null && YardOf.TryGetValue(good, out seenIn) && seenIn == yard)
            {
                YardOf.Remove(good);
            }
        }

        // A good in a yard that entered a cart with its collider off is taken out of the yard.
        public static void OnEnteredCart(ShipItem item)
        {
            Good good = item.GetComponent<Good>();
            IslandMarketWarehouseArea yard;
            if (good == null || !YardOf.TryGetValue(good, out yard))
            {
                return;
            }

            Collider collider = good.GetComponent<Collider>();
            // An enabled collider still gets its own trigger exit from physics, so the entry is
            // kept and nothing is called.
            if (collider == null || collider.enabled)
            {
                return;
            }

            // The entry is dropped even when FixWarehouseYard is off or the yard is destroyed; in
            // those cases only the call to the yard is skipped.
            YardOf.Remove(good);
            if (yard != null && FixGuard.IsOn(ModConfig.FixWarehouseYard))
            {
                Leave(yard, good, collider);
            }
        }

        // Whether the good's collider overlaps the yard's trigger.
        public static bool IsInYard(IslandMarketWarehouseArea yard, Good good)
        {
            // Uses the yard's first trigger collider. Without one, or without a collider on the
            // good, the answer is false.
            Collider trigger = TriggerOf(yard);
            Collider collider = good.GetComponent<Collider>();
            if (trigger == null || collider == null)
            {
                return false;
            }

            Vector3 pull;
            float distance;
            // ComputePenetration returns true when the two colliders overlap, each placed at its
            // transform's current position and rotation.
            return Physics.ComputePenetration(
                trigger, trigger.transform.position, trigger.transform.rotation,
                collider, collider.transform.position, collider.transform.rotation, out pull, out distance);
        }

        private static Collider TriggerOf(IslandMarketWarehouseArea yard)
        {
            foreach (Collider collider in yard.GetComponents<Collider>())
            {
                if (collider.isTrigger)
                {
                    return collider;
                }
            }
            return null;
        }

        private static Good GoodOf(Collider collider)
        {
            return collider != null ? collider.GetComponent<Good>() : null;
        }

        private static bool IsSold(Good good)
        {
            ShipItem item = good.GetComponent<ShipItem>();
            return item != null && item.sold;
        }

        // Drops the entries whose good or yard has been destroyed.
        private static void ForgetDestroyed()
        {
            foreach (var entry in YardOf)
            {
                // Unity's == reports a destroyed object as null, which is how such entries are
                // caught here.
                if (entry.Key == null || entry.Value == null)
                {
                    Forgotten.Add(entry.Key);
                }
            }
            foreach (Good good in Forgotten)
            {
                YardOf.Remove(good);
            }
            Forgotten.Clear();
        }

        // Routed through the game's own trigger exit.
        private static void Leave(IslandMarketWarehouseArea yard, Good good, Collider collider)
        {
            // The names are read before the call so the warning can still give them. An exception
            // from the game's method is logged and goes no further up to the cart code.
            string goodName = good.name;
            string yardName = yard.name;
            try
            {
                LeaveTrigger(yard, collider);
            }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning(string.Format(
                    "Taking {0} out of the warehouse yard of {1} failed: {2}", goodName, yardName, exception));
            }
        }
    }
}
