/*
 * Lets the pointer reach a loose item standing behind nailed-down furniture. After the game has
 * cast its look ray, AfterLook checks whether the hit belongs to nailed furniture and casts again
 * to find the first loose item behind it. If the game pointed at nothing, the item takes the
 * pointer outright. If the game pointed at furniture that has no click handling of its own, the
 * item is outlined instead and remembered in the three outline fields. On a later main button
 * press, BeforeClicks reads those fields to swap the clicked target to that item.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using ZenraVo.Configuration;
using ZenraVo.Patches;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// Lets the pointer reach loose items standing behind nailed-down furniture while nothing
    /// is held.
    /// </summary>
    internal static class FurnitureReach
    {
        /// <summary>
        /// A shared buffer for the cast's hits: a ray crossing more than 32 colliders loses the
        /// rest, and the hits are read before the next cast reuses the buffer.
        /// </summary>
        private static readonly RaycastHit[] Hits = new RaycastHit[32];
        private static readonly Type[] NoArguments = new Type[0];
        private static readonly Type[] PointerArgument = new[] { typeof(GoPointer) };
        private static readonly Type[] HitArgument = new[] { typeof(RaycastHit) };

        // Whether a furniture type handles clicks itself, cached per type.
        private static readonly Dictionary<Type, bool> OwnClickByType = new();

        private const int LookLayers = -604165;
        /// <summary>
        /// The reach of the cast behind the furniture, in world units; items further along the ray
        /// are not found.
        /// </summary>
        private const float LookDistance = 1.8f;

        /// <summary>
        /// Set by AfterLook only when an item is outlined over furniture that stays pointed at, and
        /// cleared at the start of that pointer's next AfterLook; BeforeClicks acts only for this
        /// pointer.
        /// </summary>
        private static GoPointer outliningPointer;
        private static ShipItem outlinedItem;
        private static ShipItem outlinedFurniture;

        /// <summary>
        /// After the game has looked: keep the ray past nailed furniture for the item behind it.
        /// </summary>
        public static void AfterLook(
            GoPointer pointer, PickupableItem heldItem, Ray ray, RaycastHit hit,
            ref GoPointerButton pointedAtButton, ref float currentLookDistance)
        {
            // Clearing first means an outline from an earlier look never redirects a click.
            if (outliningPointer == pointer)
            {
                outliningPointer = null;
            }

            if (heldItem != null || !ModConfig.FixReachingBehindFurniture.Value || !GameAims(pointer))
            {
                return;
            }

            var furniture = NailedOwner(hit.collider);
            // Act only when the game pointed at nothing or at this same furniture.
            if (furniture == null || (pointedAtButton != null && pointedAtButton != furniture))
            {
                return;
            }

            var item = FindItemBehind(ray, out var itemHit);
            if (item == null)
            {
                return;
            }

            // With wall checking on, an item that has a boat wall between it and the ray's origin
            // stays out of reach.
            if (BoatWalls.IsSupported && ModConfig.FixReachingThroughWalls.Value &&
                BoatWalls.FindWall(ray.origin, itemHit.point, item, out _))
            {
                return;
            }

            // Nothing is pointed at, so the item takes the pointer, and the look distance is set
            // to the distance of the item's hit.
            if (pointedAtButton == null)
            {
                pointedAtButton = item;
                currentLookDistance = itemHit.distance;
                item.Look(pointer);
            }
            else if (!HasOwnClick(furniture))
            {
                // Outline the item instead of the furniture, and remember it for the click.
                item.Look(pointer);
                // Furniture that is still being clicked keeps its outline.
                if (!furniture.IsCliked())
                {
                    furniture.ForceUnlook();
                }

                outliningPointer = pointer;
                outlinedItem = item;
                outlinedFurniture = furniture;
            }
        }

        /// <summary>
        /// Before the game's click checks: a main button press on the furniture clicks the
        /// outlined item behind it instead.
        /// </summary>
        public static void BeforeClicks(GoPointer pointer, PickupableItem heldItem, ref GoPointerButton pointedAtButton)
        {
            // Every condition from AfterLook must still hold, and the target is swapped only on
            // the frame the main button goes down.
            if (outliningPointer != pointer || heldItem != null || outlinedItem == null ||
                pointedAtButton != outlinedFurniture || outlinedItem.held != null ||
                !pointer.MainButtonDown())
            {
                return;
            }

            pointedAtButton = outlinedItem;
        }

        /// <summary>
        /// Returns false whenever the game is not aiming the pointer: a mouse pointer in a cursor
        /// menu, sleeping, lying in bed, or using the boat camera.
        /// </summary>
        private static bool GameAims(GoPointer pointer)
        {
            if (pointer.type == GoPointer.PointerType.Mouse && GameState.inCursorMenu)
            {
                return false;
            }

            return !GameState.sleeping && GameState.inBed == null && !BoatCamera.on;
        }

        /// <summary>
        /// The furniture a collider belongs to, if it is already nailed down.
        /// </summary>
        private static ShipItem NailedOwner(Collider collider)
        {
            if (collider == null)
            {
                return null;
            }

            // A subcollider stands for its parent's collider.
            if (collider.CompareTag("ItemSubcollider") && collider.transform.parent != null)
            {
                collider = collider.transform.parent.GetComponent<Collider>();
            }

            if (collider == null)
            {
                return null;
            }

            // A collider without a button of its own may be part of the furniture above it.
            var furniture = collider.GetComponent<ShipItem>();
            if (furniture == null)
            {
                // A collider with its own button, or with no parent, belongs to no furniture.
                if (collider.GetComponent<GoPointerButton>() != null || collider.transform.parent == null)
                {
                    return null;
                }

                furniture = collider.transform.parent.GetComponentInParent<ShipItem>();
            }

            return furniture != null && furniture.nailed ? furniture : null;
        }

        private static ShipItem FindItemBehind(Ray ray, out RaycastHit itemHit)
        {
            itemHit = default;
            // The cast's hits come back in no set order, so they are sorted nearest first before
            // they are walked.
            var count = Physics.RaycastNonAlloc(ray, Hits, LookDistance, LookRayPatch.ReachableLayers(LookLayers));
            SortByDistance(count);
            for (var i = 0; i < count; i++)
            {
                var collider = Hits[i].collider;
                if (collider == null)
                {
                    continue;
                }

                // Nailed furniture along the ray is looked through.
                if (NailedOwner(collider) != null)
                {
                    continue;
                }

                // The first collider that is not nailed furniture decides: anything other than a
                // loose, clickable item that nobody holds blocks the reach.
                var item = BoatWalls.ItemFrom(collider);
                if (item == null)
                {
                    return null;
                }

                if (item.big || item.nailed || item.unclickable || item.held != null)
                {
                    return null;
                }

                itemHit = Hits[i];
                return item;
            }

            return null;
        }

        private static void SortByDistance(int count)
        {
            // An insertion sort of the first count hits by distance; for distances 1.2, 0.4 and
            // 0.9 it gives 0.4, 0.9 and 1.2.
            for (var i = 1; i < count; i++)
            {
                var hit = Hits[i];
                var j = i - 1;
                while (j >= 0 && Hits[j].distance > hit.distance)
                {
                    Hits[j + 1] = Hits[j];
                    j--;
                }

                Hits[j + 1] = hit;
            }
        }

        /// <summary>
        /// The result is cached per runtime type, so reflection runs only the first time a type is
        /// seen.
        /// </summary>
        private static bool HasOwnClick(ShipItem furniture)
        {
            var type = furniture.GetType();
            if (!OwnClickByType.TryGetValue(type, out var own))
            {
                own = Overrides(type, "OnActivate", NoArguments) ||
                      Overrides(type, "OnActivate", PointerArgument) ||
                      Overrides(type, "OnActivateHit", HitArgument);
                OwnClickByType[type] = own;
            }

            return own;
        }

        private static bool Overrides(Type type, string name, Type[] arguments)
        {
            var method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public, null, arguments, null);
            // A public instance method with exactly these arguments whose declaring type is not
            // GoPointerButton counts as the type handling the click itself.
            return method != null && method.DeclaringType != typeof(GoPointerButton);
        }
    }
}
