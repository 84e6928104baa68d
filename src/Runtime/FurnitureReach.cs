/*
 * AfterLook runs with the pointer's look ray, its hit and the button it settled on. When that hit
 * belongs to nailed furniture and nothing is held, it casts the whole ray, sorts the hits, looks
 * past nailed furniture and takes the first loose item it finds. If the pointer has no button, the
 * item becomes its button. If the furniture is its button and has no click method of its own, the
 * item is only outlined and remembered in the static fields. BeforeClicks, for the same pointer,
 * then turns a main-button press into a click on that item. AfterLook clears and rebuilds this
 * state every frame.
 */
using System;
using HarmonyLib;
using ZenraVo.Configuration;
using UnityEngine;

namespace ZenraVo.Runtime
{
    // Lets the pointer reach a loose item that sits behind a piece of nailed
    // furniture's collider.
    internal static class FurnitureReach
    {
        private const int LookLayers = -67713029;

        /// <summary>
        /// Hits farther than 1.8 units along the ray are not considered.
        /// </summary>
        private const float LookDistance = 1.8f;

        /// <summary>
        /// A single buffer is reused for every cast. Only the first count entries returned by the
        /// cast are valid, and only those are sorted.
        /// </summary>
        private readonly static RaycastHit[] Hits = new RaycastHit[32];

        // The argument lists of OnActivate/OnActivateHit that an override
        // has to match.
        private readonly static Type[] NoArguments = new Type[0];
        private readonly static Type[] PointerArgument = new[] { typeof(GoPointer) };
        private readonly static Type[] HitArgument = new[] { typeof(RaycastHit) };

        // Which furniture types override any of the three, read once per type.
        private readonly static System.Collections.Generic.Dictionary<Type, bool> OwnClickByType =
            new System.Collections.Generic.Dictionary<Type, bool>();

        // The pointer, item and furniture of the last frame's reach while the
        // furniture stays the pointer's button, so a click can be handed over
        // to the item.
        private static GoPointer outliningPointer;
        private static ShipItem outlinedItem;
        private static ShipItem outlinedFurniture;

        public static void AfterLook(GoPointer pointer, PickupableItem heldItem, Ray ray, RaycastHit hit,
            ref GoPointerButton pointedAtButton, ref float currentLookDistance)
        {
            // Only this pointer's outline from the last frame is dropped, and it is set again
            // below if the reach still applies.
            if (outliningPointer == pointer) outliningPointer = null;

            if (heldItem != null) return;
            if (!FixGuard.IsOn(ModConfig.FixReachingBehindFurniture)) return;
            if (!GameAims(pointer)) return;

            var furniture = NailedOwner(hit.collider);
            if (furniture == null) return;
            // A button other than the furniture means the pointer already aims at something else,
            // so it is left alone.
            if (pointedAtButton != null && pointedAtButton != furniture) return;

            RaycastHit itemHit;
            var item = FindItemBehind(ray, out itemHit);
            if (item == null) return;

            // No reaching through a wall between the eye and the item.
            RaycastHit wall;
            if (BoatWalls.IsSupported
                && FixGuard.IsOn(ModConfig.FixReachingThroughWalls)
                && BoatWalls.FindWall(ray.origin, itemHit.point, item, out wall))
            {
                return;
            }

            if (pointedAtButton == null)
            {
                // The look distance becomes the item's own hit distance, not the furniture's.
                pointedAtButton = item;
                currentLookDistance = itemHit.distance;
                item.Look(pointer);
            }
            else if (!HasOwnClick(furniture))
            {
                // The furniture stays the pointer's button; the item is
                // outlined instead and takes the click in BeforeClicks.
                item.Look(pointer);
                // IsCliked is the game's own method. The furniture stays outlined only while it is
                // being clicked.
                if (!furniture.IsCliked()) furniture.ForceUnlook();
                outliningPointer = pointer;
                outlinedItem = item;
                outlinedFurniture = furniture;
            }
        }

        public static void BeforeClicks(GoPointer pointer, PickupableItem heldItem, ref GoPointerButton pointedAtButton)
        {
            // This acts only for the pointer that outlined this frame, and only while the
            // furniture is still that pointer's button.
            if (outliningPointer != pointer || heldItem != null || outlinedItem == null
                || pointedAtButton != outlinedFurniture) return;
            // The button is swapped only when the item is still unheld and the main button is
            // down, so the press lands on the item.
            if (outlinedItem.held == null
                && pointer.MainButtonDown()) pointedAtButton = outlinedItem;
        }

        private static bool GameAims(GoPointer pointer)
        {
            // The hand pointer doesn't aim into the world while a cursor
            // menu is open.
            if (pointer.type == GoPointer.PointerType.HAND && GameState.inCursorMenu) return false;

            // Sleeping, lying in bed or using the boat camera also stop the pointer from aiming
            // into the world.
            return !GameState.sleeping && !GameState.inBed && !BoatCamera.on;
        }

        private static ShipItem NailedOwner(Collider collider)
        {
            if (collider == null) return null;
            // An item subcollider answers for the collider one level up.
            if (collider.CompareTag("ItemSubcollider") && collider.transform.parent != null)
            {
                // If the parent has no collider, the check below returns null.
                collider = collider.transform.parent.GetComponent<Collider>();
            }
            if (collider == null) return null;

            var item = collider.GetComponent<ShipItem>();
            if (item == null)
            {
                // A button of its own answers for itself; otherwise the
                // nearest item up the hierarchy answers for the collider.
                if (collider.GetComponent<GoPointerButton>() != null) return null;
                if (collider.transform.parent == null) return null;
                // The search starts at the parent because the collider's own object was already
                // checked.
                item = collider.transform.parent.GetComponentInParent<ShipItem>();
            }
            return item != null && item.nailed ? item : null;
        }

        private static ShipItem FindItemBehind(Ray ray, out RaycastHit itemHit)
        {
            itemHit = default(RaycastHit);
            var count = LookRay.CastAll(ray, LookDistance, LookLayers, Hits);
            SortByDistance(count);

            for (var index = 0; index < count; index++)
            {
                var collider = Hits[index].collider;
                if (collider == null) continue;

                // Nailed furniture along the ray is looked past.
                if (NailedOwner(collider) != null) continue;

                var item = BoatWalls.ItemFrom(collider);
                // The first hit that is neither nailed furniture nor an item blocks the reach
                // entirely instead of being looked past.
                if (item == null) return null;

                // A big, nailed, unclickable or held item stops the search as well, so a usable
                // item farther along is never reached.
                if (item.big || item.nailed || item.unclickable || item.held != null) return null;

                itemHit = Hits[index];
                return item;
            }
            return null;
        }

        private static void SortByDistance(int count)
        {
            // This is an insertion sort of the first count hits by rising distance. For distances
            // 1.2, 0.4, 0.9 it yields 0.4, 0.9, 1.2.
            for (var index = 1; index < count; index++)
            {
                var hit = Hits[index];
                var slot = index - 1;
                while (slot >= 0 && Hits[slot].distance > hit.distance)
                {
                    Hits[slot + 1] = Hits[slot];
                    slot--;
                }
                Hits[slot + 1] = hit;
            }
        }

        // Whether the furniture's type overrides one of GoPointerButton's
        // click methods, looked up by exact argument lists.
        private static bool HasOwnClick(ShipItem furniture)
        {
            // Reflection runs once per furniture type, and later calls read the cache.
            var type = furniture.GetType();
            bool answer;
            if (!OwnClickByType.TryGetValue(type, out answer))
            {
                answer = Overrides(type, "OnActivate", NoArguments)
                    || Overrides(type, "OnActivate", PointerArgument)
                    || Overrides(type, "OnActivateHit", HitArgument);
                OwnClickByType[type] = answer;
            }
            return answer;
        }

        private static bool Overrides(Type type, string name, Type[] arguments)
        {
            var method = type.GetMethod(name,
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance,
                null, arguments, null);
            // With exact argument types, GetMethod finds the most derived public instance method.
            // Any declaring type other than GoPointerButton means a class below it declares the
            // method.
            return method != null && method.DeclaringType != typeof(GoPointerButton);
        }
    }
}
