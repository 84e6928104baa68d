/*
 * Collects what a load removed and groups it by removed boat. An item whose ParentObject matches a
 * boat already added goes into that boat's Items, so boats must be added before their items.
 * Objects are not grouped when added: OwnerOf works out the boat each time it is asked, and
 * LooseObjects is built from it. HasLosses counts removals, HasSummary adds the duplicate and
 * market counts, and IsEmpty also counts items taken out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenraVo.Runtime
{
    //What loading a save removed to keep it loadable. Items and objects that belonged to a removed
    //boat are grouped with it.
    internal sealed class SaveRepairReport
    {
        private readonly List<RemovedBoat> boats = new List<RemovedBoat>();
        private readonly List<SavedItem> items = new List<SavedItem>();
        private readonly List<RemovedObject> objects = new List<RemovedObject>();
        private readonly List<SavedItem> takenOut = new List<SavedItem>();

        public IList<RemovedBoat> Boats => boats;
        public IList<SavedItem> Items => items;
        public IList<RemovedObject> Objects => objects;
        public IList<SavedItem> TakenOut => takenOut;

        //Removed objects that belonged to no removed boat, in the order they were removed.
        public IEnumerable<RemovedObject> LooseObjects => objects.Where(removed => OwnerOf(removed) == null);

        public int Duplicates { get; set; }
        public int Markets { get; set; }

        public bool HasLosses => boats.Count > 0 || items.Count > 0 || objects.Count > 0;
        public bool HasSummary => HasLosses || Duplicates > 0 || Markets > 0;
        public bool IsEmpty => !HasSummary && takenOut.Count == 0;

        public void AddBoat(RemovedBoat boat)
        {
            boats.Add(boat);
        }

        public void AddObject(RemovedObject removed)
        {
            objects.Add(removed);
        }

        public void AddItem(SavedItem item)
        {
            // A ParentObject of zero or less, or one naming no removed boat added so far, sends
            // the item to the loose list.
            RemovedBoat owner = item.ParentObject > 0
                ? boats.FirstOrDefault(removed => removed.SaveIndex == item.ParentObject)
                : null;
            (owner != null ? owner.Items : items).Add(item);
        }

        //The removed boat a removed object belonged to: the one its origin names, else the nearest
        //boat up to PartIndexSpan save indices before it, else the closest boat within PartDistance.
        public RemovedBoat OwnerOf(RemovedObject removed)
        {
            // An explicit owner is final: if that boat was not removed the result is null, with no
            // guess from index or distance.
            if (removed.Origin != null && removed.Origin.OwnerBoat > 0)
            {
                return boats.FirstOrDefault(boat => boat.SaveIndex == removed.Origin.OwnerBoat);
            }

            // A removed boat is not grouped under another boat.
            if (removed.Origin != null && removed.Origin.IsBoat)
            {
                return null;
            }

            // For example, boats at indices 40 and 47: an object at 48 falls in both spans (41 to
            // 49 and 48 to 56), and the higher, 47, wins; one at 50 falls only in 47's.
            RemovedBoat nearestAhead =
                boats.Where(boat => removed.SaveIndex > boat.SaveIndex && removed.SaveIndex <= boat.SaveIndex + PartIndexSpan)
                    .OrderByDescending(boat => boat.SaveIndex).FirstOrDefault();
            if (nearestAhead != null)
            {
                return nearestAhead;
            }

            // Only boats within 100 units count, and the closest of them wins; null if none are
            // that close.
            return boats.Where(boat => Apart(boat.Position, removed.Position) <= PartDistance)
                .OrderBy(boat => Apart(boat.Position, removed.Position)).FirstOrDefault();
        }

        private static float Apart(Vector3 a, Vector3 b)
        {
            // Distance on the ground: x and z only, height ignored.
            return new Vector2(a.x - b.x, a.z - b.z).magnitude;
        }

        //How far a part may sit from its boat, in save indices and on the ground.
        private const int PartIndexSpan = 9;
        private const float PartDistance = 100.0f;
    }
}
