/*
 * Holds the data needed to remake removed boats, removed objects and the items a boat held. Every
 * property is set once in its constructor and none has a setter. The one exception is a boat's
 * Items list, which starts empty and whose contents can still be changed by whoever holds the
 * boat.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenraVo.Runtime
{
    /// <summary>
    /// What a removed boat is remembered with, for it and the items aboard it to be remade.
    /// </summary>
    internal sealed class RemovedBoat
    {
        public RemovedBoat(int saveIndex, Vector3 position, bool owned, SavedObjectOrigin origin)
        {
            SaveIndex = saveIndex;
            Position = position;
            Owned = owned;
            // A null origin leaves Name and Mod null instead of throwing.
            Name = origin != null ? origin.Name : null;
            Mod = origin != null ? origin.Mod : null;
        }

        public int SaveIndex { get; }

        public Vector3 Position { get; }

        public bool Owned { get; }

        public string Name { get; }

        public string Mod { get; }

        /// <summary>
        /// The items it held.
        /// </summary>
        public List<SavedItem> Items { get; } = new List<SavedItem>();
    }

    /// <summary>
    /// What a removed object is remembered with, for it to be made again.
    /// </summary>
    internal sealed class RemovedObject
    {
        public RemovedObject(int saveIndex, Vector3 position, SavedObjectOrigin origin)
        {
            SaveIndex = saveIndex;
            Position = position;
            // Keeps the origin object itself, whereas RemovedBoat copies only its Name and Mod.
            Origin = origin;
        }

        public int SaveIndex { get; }

        /// <summary>
        /// Its world place from the save.
        /// </summary>
        public Vector3 Position { get; }

        public SavedObjectOrigin Origin { get; }
    }

    /// <summary>
    /// An item a removed boat held, remembered with its place.
    /// </summary>
    internal sealed class SavedItem
    {
        /// <summary>
        /// Stores every value exactly as given, with no checks.
        /// </summary>
        public SavedItem(int prefabIndex, string name, string mod, SavedItemPlace place, int parentObject,
            Vector3 position, string crate, bool loadFailed)
        {
            PrefabIndex = prefabIndex;
            Name = name;
            Mod = mod;
            Place = place;
            ParentObject = parentObject;
            Position = position;
            Crate = crate;
            LoadFailed = loadFailed;
        }

        /// <summary>
        /// The prefab it loads as.
        /// </summary>
        public int PrefabIndex { get; }

        public string Name { get; }

        public string Mod { get; }

        public SavedItemPlace Place { get; }

        public int ParentObject { get; }

        public Vector3 Position { get; }

        /// <summary>
        /// Its crate, or null.
        /// </summary>
        public string Crate { get; }

        public bool LoadFailed { get; }
    }
}
